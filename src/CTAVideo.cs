/*
 * Switches the current play scene controller to the rewarded ad screen.
 */
using UnityEngine;

class CTAVideo : CTAAction
{
	public CTAVideo() {
	}
	
	public void Activate (string data) {
		(SweetMeat.Scenes.CurrentController as PlaySceneController).GoToRewardedAd();
	}
}
