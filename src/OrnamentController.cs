using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scenery on a chunk. Shows the skin named after the run's environment.
/// </summary>
public class OrnamentController : MonoBehaviour
{
    public List<GameObject> skins = new List<GameObject>();

    public void Setup(string environment)
    {
        ShowSkin(skins, environment);
    }

    /// <summary>
    /// Activates the skin whose lower-cased name is the environment and hides the others; the first
    /// skin stands in when none matches.
    /// </summary>
    public static void ShowSkin(List<GameObject> skins, string environment)
    {
        int shown = 0;
        for (int i = 0, l = skins.Count; i < l; ++i)
        {
            if (skins[i].name.ToLower() == environment)
            {
                shown = i;
            }
        }
        for (int i = 0, l = skins.Count; i < l; ++i)
        {
            skins[i].SetActive(i == shown);
        }
    }
}
