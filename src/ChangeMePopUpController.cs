using UnityEngine;
using SweetMeat;

/// <summary>
/// The "change me" bubble by the character button: it appears when a character is unlocked,
/// inviting the player to pick it, and goes away when pressed (Hide).
/// </summary>
public class ChangeMePopUpController : MonoBehaviour
{
    public GameObject popUp;

    void OnEnable()
    {
        Player.unlockedCharacterListeners += CharacterUnlocked;
    }

    void OnDisable()
    {
        Player.unlockedCharacterListeners -= CharacterUnlocked;
    }

    private void CharacterUnlocked(string handler)
    {
        if (popUp != null)
        {
            popUp.SetActive(true);
        }
    }

    public void Hide()
    {
        if (popUp != null)
        {
            popUp.SetActive(false);
        }
    }
}
