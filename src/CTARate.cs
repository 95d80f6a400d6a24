/*
 * Calls Player.RateGame, then opens the game's store page through a market URL.
 */
using UnityEngine;

class CTARate : CTAAction
{
	public CTARate() {
	}
	
	public void Activate (string data) {
		SweetMeat.Player.RateGame();
		Application.OpenURL("market://details?id=com.pridevel.sweetmeat");		
	}
}
