/*
 * Shows the player's distance as a zero-padded number, updated through the status object's
 * distance callback.
 */
using UnityEngine;
using UnityEngine.UI;

public class DistanceCounter : MonoBehaviour
{
    public PlayerGameplayStatus playerStatus;
    public Text counter;

	// Use this for initialization
	void Start ()
    {
        playerStatus.intDistanceListeners += UpdateCounter;
	}

    public void UpdateCounter(int distance)
    {
        // The "000" format pads to at least three digits, so 7 becomes 007 and 1234 stays whole.
        counter.text = distance.ToString("000");
    }
}
