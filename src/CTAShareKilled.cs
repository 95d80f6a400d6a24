/*
 * Tweets a localized "killed by" message that includes the handler from Session.info.
 */
using SweetMeat;
using UnityEngine;

class CTAShareKilled : CTAAction
{
	public CTAShareKilled() {
	}
	
	public void Activate (string data) {
		SweetMeat.Sharer.ShareTextOnTwitter(SweetMeat.I18N.Tweets.Format("killedBy", SweetMeat.Session.info[Session.KILLED_BY_HANDLER]));
	}
}
