/*
 * At Awake, uses the Android sprite on the image when one is set, then sizes the image to its
 * sprite's native size.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlatformDependentImage : MonoBehaviour
{
    [SerializeField]
    private Sprite androidSprite = null;
    [SerializeField]
    private Sprite iOSSprite = null;

    private void Awake()
    {
        Image image = GetComponent<Image>();

            if (androidSprite != null)
            {
                image.sprite = androidSprite;
            }

        image.SetNativeSize();
    }
}
