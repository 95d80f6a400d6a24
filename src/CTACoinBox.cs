/*
 * Switches the current play scene controller to the coin box screen.
 */
using UnityEngine;

class CTACoinBox : CTAAction
{
	public CTACoinBox() {
	}
	
	public void Activate (string data) {
		(SweetMeat.Scenes.CurrentController as PlaySceneController).GoToCoinBox();
	}
}
