/*
 * Shows the player's coin total as a counter that counts toward the real value. UpdateCounter sets
 * a per-second rate, and Update advances a float accumulator each frame until the shown value
 * reaches Player.TweetCoins. A successful backend connection snaps the value to the total.
 */
using UnityEngine;
using UnityEngine.UI;
using SweetMeat;

public class CoinCounter : MonoBehaviour
{
	public Text counter;
	public float tweenTimeInSeconds;
	bool updating;
	int currentValue;
	float currentFloatValue;
	float amountPerSecond;

	void Start()
	{
		currentValue = Player.TweetCoins;

		UpdateCounter();
	}

	void OnEnable()
	{
		Backend.successfulConnectionListeners += Updated;
	}

	void OnDisable()
	{
		Backend.successfulConnectionListeners -= Updated;
	}

	void Updated()
	{
		currentValue = Player.TweetCoins;

		UpdateCounter();
	}

	void Update()
	{
		if (Session.isRunning)
		{
			if (Player.TweetCoins != currentValue)
			{
				// While a session runs, any change is shown at once instead of counting.
				UpdateCounter(0);
			}
		}

		if (updating)
		{
			// The text is written before the value advances, so the final frame still shows the
			// exact total, for example 42 shows as "0042".
			counter.text = currentValue.ToString("0000");

			if (Player.TweetCoins != currentValue)
			{
				currentFloatValue += amountPerSecond * Time.deltaTime;
				currentValue = Mathf.Clamp((int)currentFloatValue, 0, Player.TweetCoins);
			}
			else
			{
				updating = false;
			}
		}
	}

	public void UpdateCounter()
	{
		UpdateCounter(tweenTimeInSeconds);
	}

	public void UpdateCounter(float tweenTime)
	{
		if (tweenTime > 0)
		{
			int diff = Player.TweetCoins - currentValue;
			// For example, 100 coins against a shown 40 with a 2 s tween gives 30 coins per
			// second.
			amountPerSecond = diff / tweenTime;
		}
		else
		{
			currentValue = Player.TweetCoins;
		}

		currentFloatValue = currentValue;
		updating = true;
	}
}
