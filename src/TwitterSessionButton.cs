/*
 * Shows the localized logIn or logOut text on a button and toggles the Twitter session on click,
 * treating a stored "customID" player preference as logged in. The text is refreshed on wake, on
 * enable and on culture change. While enabled, it also follows the backend's connection, failure
 * and disconnection events. A click only starts the backend call, and the text changes when those
 * events arrive.
 */
using UnityEngine;
using UnityEngine.UI;
using SweetMeat;

public class TwitterSessionButton : MonoBehaviour {

    [SerializeField]
    private Text buttonText;

    void Awake() {
        SetText();
    }

    void OnEnable() {
        // The key may have changed while the button was disabled.
        SetText();
        Backend.twitterSuccessfulConnectionListeners += LogOutText;
        Backend.twitterFailedConnectionListeners += LogInText;
        Backend.twitterDisconnectionListeners += LogInText;
        I18N.cultureChangeListeners += CultureInfoChanged;
    }

    void OnDisable() {
        Backend.twitterSuccessfulConnectionListeners -= LogOutText;
        Backend.twitterFailedConnectionListeners -= LogInText;
        Backend.twitterDisconnectionListeners -= LogInText;
        I18N.cultureChangeListeners -= CultureInfoChanged;
    }

    public void Click() {
        // The same key decides both the click and the label, so they agree until a backend event
        // updates the text.
        if (PlayerPrefs.HasKey("customID")) {
            LogOut();
        } else {
            LogIn();
        }
    }

    void LogIn() {
        Backend.LoginWithTwitter();
    }

    void LogOut() {
        Backend.DisconnectFromTwitter();
    }

    void CultureInfoChanged(string cultureInfoName) {
        SetText();
    }

    void SetText() {
        if (PlayerPrefs.HasKey("customID")) {
            LogOutText();
        } else {
            LogInText();
        }
    }
    void LogInText() {
        buttonText.text = I18N.UI.Get("logIn", I18NBundle.CaseType.FIRST_LETTER_UPPER);
    }
    void LogOutText() {
        buttonText.text = I18N.UI.Get("logOut", I18NBundle.CaseType.FIRST_LETTER_UPPER);
    }
}
