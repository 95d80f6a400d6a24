/*
 * Buys the locked character whose handler is stored in Session.info; the data argument is ignored.
 */
using SweetMeat;
using UnityEngine;

class CTABuyRandomCharacter : CTAAction
{
	public CTABuyRandomCharacter() {
	}
	
	public void Activate (string data) {
		SweetMeat.Backend.BuyCharacter((string)Session.info[Session.RANDOM_LOCKED_CHARACTER_HANDLER]);
	}
}
