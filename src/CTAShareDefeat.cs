/*
 * Tweets a localized defeat message that includes the defeated handler from Session.info.
 */
using SweetMeat;
using UnityEngine;

class CTAShareDefeat : CTAAction
{
	public CTAShareDefeat() {
	}
	
	public void Activate (string data) {
		SweetMeat.Sharer.ShareTextOnTwitter(SweetMeat.I18N.Tweets.Format("defeated", SweetMeat.Session.info[Session.DEFEATED_HANDLER]));		
	}
}
