/*
 * Tweets a localized achievement message that includes the unlocked achievement name from
 * Session.info.
 */
using SweetMeat;
using UnityEngine;
using UnityEngine.UI;

class CTAAchievementUnlocked : CTAAction
{
	public CTAAchievementUnlocked() {
	}
	
	public void Activate (string data) {
		SweetMeat.Sharer.ShareTextOnTwitter(SweetMeat.I18N.Tweets.Format("achievementUnlocked", SweetMeat.Session.info[Session.ACHIEVEMENT_UNLOCKED_NAME]));
	}
}
