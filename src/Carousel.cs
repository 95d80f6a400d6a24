using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SweetMeat;

/// <summary>
/// The character selector: steps through Game.Characters with the arrows (Next, Previous), showing
/// name, kind, price and stats. An unlocked character becomes the session's character at once; a
/// locked one shows the lock, its price and the buy button (Buy).
/// </summary>
public class Carousel : MonoBehaviour
{
    public Text nameText;
    public Text kindText;
    public Text priceText;
    public Text statsText;
    public GameObject lockedMark;
    public GameObject buyButton;
    public CharacterRagdollUI preview;

    /// <summary>
    /// Empty until SetCurrent runs, so Next, Previous and Buy do nothing before then.
    /// </summary>
    private List<string> handlers = new List<string>();
    private int current;

    void OnEnable()
    {
        // The event is static. The handler must be removed in OnDisable, or the event keeps
        // calling a disabled or destroyed carousel.
        Player.unlockedCharacterListeners += CharacterUnlocked;
    }

    void OnDisable()
    {
        Player.unlockedCharacterListeners -= CharacterUnlocked;
    }

    /// <summary>
    /// Shows the session's character.
    /// </summary>
    public void SetCurrent()
    {
        handlers = new List<string>(Game.Characters.Keys);
        // A session character missing from Game.Characters gives IndexOf -1, which is clamped to
        // the first entry.
        current = Session.Character != null ? Mathf.Max(handlers.IndexOf(Session.Character.Handler), 0) : 0;
        Show();
    }

    public void Next()
    {
        Move(1);
    }

    public void Previous()
    {
        Move(-1);
    }

    public void Buy()
    {
        if (handlers.Count > 0 && !IsUnlocked(handlers[current]))
        {
            Backend.BuyCharacter(handlers[current]);
        }
    }

    private void Move(int step)
    {
        if (handlers.Count == 0)
        {
            return;
        }
        // Adding Count keeps the index non-negative for steps down to -Count. With 5 handlers at
        // 0, a step of -1 gives (0 - 1 + 5) % 5 = 4.
        current = (current + step + handlers.Count) % handlers.Count;
        Show();
    }

    private void CharacterUnlocked(string handler)
    {
        // Redraws only when the unlocked character is the one on screen. Show then also makes it
        // the session character.
        if (handlers.Count > 0 && handlers[current] == handler)
        {
            Show();
        }
    }

    private bool IsUnlocked(string handler)
    {
        return Player.UnlockedCharactersHandlers.Contains(handler);
    }

    private void Show()
    {
        if (handlers.Count == 0)
        {
            return;
        }
        Character character = Game.Characters[handlers[current]];
        bool unlocked = IsUnlocked(character.Handler);
        // Browsing changes the session character. A locked one leaves the last unlocked character
        // selected.
        if (unlocked)
        {
            Session.Character = character;
        }
        if (nameText != null)
        {
            nameText.text = character.Name;
        }
        if (kindText != null)
        {
            kindText.text = Game.GetKindName(character.Kind);
        }
        if (priceText != null)
        {
            priceText.text = unlocked ? string.Empty : character.Price.ToString();
        }
        if (statsText != null)
        {
            statsText.text = I18N.UI.Get("speed") + " x" + character.SpeedMultiplier + "\n" + I18N.UI.Get("strength") + " x" + character.StrengthMultiplier;
        }
        if (lockedMark != null)
        {
            lockedMark.SetActive(!unlocked);
        }
        if (buyButton != null)
        {
            buyButton.SetActive(!unlocked);
        }
        if (preview != null)
        {
            preview.SetSkeleton(character.Handler);
        }
    }
}
