using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Puts text with emoji on a UI Text.
/// </summary>
public class UITextToEmoji : MonoBehaviour
{
    public void SetText(Text textRenderer, string text)
    {
        textRenderer.text = text;
    }
}
