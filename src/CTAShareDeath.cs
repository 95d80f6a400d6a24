/*
 * Opens the share-death screen for a Twitter share. If PlayerPrefs already holds a customID, the
 * card is composed at once. Otherwise a Twitter login starts, and the card is composed only if the
 * login succeeds. Composing sets Session.mustGiveShareReward before the play scene switches to the
 * share screen.
 */
using UnityEngine;

class CTAShareDeath : CTAAction
{
	public CTAShareDeath() {
	}
	
	public void Activate (string data) {
		if (PlayerPrefs.HasKey("customID")) {
			ComposeAppCard();
		} else {
			SweetMeat.Backend.twitterSuccessfulConnectionListeners += SuccessfulTwitterLogin;
			SweetMeat.Backend.twitterFailedConnectionListeners += FailedTwitterLogin;
			SweetMeat.Backend.LoginWithTwitter();			
		}		
	}
	
	private void ComposeAppCard() {	
		SweetMeat.Session.mustGiveShareReward = true;
		(SweetMeat.Scenes.CurrentController as PlaySceneController).GoToShareDeath();
	}
	
	private void SuccessfulTwitterLogin() {
		// Each handler removes both listeners, so one login attempt composes the card at most
		// once.
		SweetMeat.Backend.twitterSuccessfulConnectionListeners -= SuccessfulTwitterLogin;
		SweetMeat.Backend.twitterFailedConnectionListeners -= FailedTwitterLogin;
		ComposeAppCard();
	}

	private void FailedTwitterLogin() {
		SweetMeat.Backend.twitterSuccessfulConnectionListeners -= SuccessfulTwitterLogin;
		SweetMeat.Backend.twitterFailedConnectionListeners -= FailedTwitterLogin;
	}
}
