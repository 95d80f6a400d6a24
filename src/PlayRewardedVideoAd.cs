/*
 * Asks the backend to show its adrenaline shot video ad when PlayVideo is called.
 */
using UnityEngine;

public class PlayRewardedVideoAd : MonoBehaviour 
{
	public void PlayVideo()
    {
        SweetMeat.Backend.ShowAdrenalineShotVideoAd();
    }
}
