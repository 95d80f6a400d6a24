/*
 * Activate only logs a warning and takes no other action.
 */
using UnityEngine;

class CTADailyMissionCompleted : CTAAction
{

	public CTADailyMissionCompleted() {
	}
	
	public void Activate (string data) {
		Debug.LogWarning("CTADailyMissionCompleted not implemented");
	}
}
