/*
 * Tweets a localized new-highscore message that includes the player's current high score.
 */
using UnityEngine;

class CTAShareHighscore : CTAAction
{
	public CTAShareHighscore() {
	}
	
	public void Activate (string data) {
		SweetMeat.Sharer.ShareTextOnTwitter(SweetMeat.I18N.Tweets.Format("newHighscore", SweetMeat.Player.HighScore.ToString()));
	}
}
