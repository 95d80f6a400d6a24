using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SweetMeat;

/// <summary>
/// The language flags in the settings. Each flag is named after its culture (as in
/// I18N.Languages); pressing it switches I18N to that language. The current one is fully opaque,
/// the others are faded.
/// </summary>
public class LanguagesSelectorController : MonoBehaviour
{
    public List<Button> flags = new List<Button>();
    public float unselectedAlpha = 0.4f;

    void Awake()
    {
        for (int i = 0, l = flags.Count; i < l; ++i)
        {
            string culture = flags[i].name;
            flags[i].onClick.AddListener(() => Select(culture));
        }
    }

    void OnEnable()
    {
        I18N.cultureChangeListeners += CultureChanged;
    }

    void OnDisable()
    {
        I18N.cultureChangeListeners -= CultureChanged;
    }

    public void Select(string cultureInfoName)
    {
        if (cultureInfoName != I18N.CultureInfoName)
        {
            I18N.SetCulture(cultureInfoName);
        }
    }

    public void CultureChanged(string cultureInfoName)
    {
        for (int i = 0, l = flags.Count; i < l; ++i)
        {
            Image image = flags[i].GetComponent<Image>();
            if (image != null)
            {
                Color color = image.color;
                color.a = flags[i].name == cultureInfoName ? 1f : unselectedAlpha;
                image.color = color;
            }
        }
    }
}
