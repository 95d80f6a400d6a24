/*
 * At Awake, uses the Android sprites for the image and the pressed state when each is set, then
 * sizes the image to its sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlatformDependentButton : MonoBehaviour
{
    [SerializeField]
    private Sprite androidSprite = null;
    [SerializeField]
    private Sprite androidPressedSprite = null;
    [SerializeField]
    private Sprite iOSSprite = null;
    [SerializeField]
    private Sprite iOSPressedSprite = null;

    private void Awake()
    {
        Image image = GetComponent<Image>();
        Button button = GetComponent<Button>();

            if (androidSprite != null)
            {
                image.sprite = androidSprite;
            }

            if (androidPressedSprite != null)
            {
                // SpriteState is a struct, so this copy is edited and then assigned back to take
                // effect.
                SpriteState spriteState = button.spriteState;

                spriteState.pressedSprite = androidPressedSprite;

                button.spriteState = spriteState;
            }

        // Runs even when no sprite was swapped, so the image always matches its current sprite's
        // size.
        image.SetNativeSize();
    }
}
