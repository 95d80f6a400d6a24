using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts text with emoji on a UI Text. The font has no emoji glyphs and there is no emoji art, so
/// the text is set as it is.
/// </summary>
public class UITextToEmoji : MonoBehaviour
{
    public void SetText(Text textRenderer, string text)
    {
        textRenderer.text = text;
    }
}
