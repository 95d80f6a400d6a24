/*
 * Animates a label counting from its shown value toward the player's high score, and restarts the
 * count whenever the backend reports a successful connection. UpdateCounter picks a per-second
 * rate so the gap closes in about tweenTimeInSeconds. Update then advances a float accumulator
 * each frame until the shown value equals the high score.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class HighScoreCounter : MonoBehaviour
{
    public Text counter;
    public float tweenTimeInSeconds;

    private bool updating;
    private int currentValue;
    private float currentFloatValue;
    private float amountPerSecond;

    private void Start()
    {
        currentValue = SweetMeat.Player.HighScore;
        UpdateCounter();
    }

    private void OnEnable()
    {
        SweetMeat.Backend.successfulConnectionListeners += Updated;
    }

    private void OnDisable()
    {
        SweetMeat.Backend.successfulConnectionListeners -= Updated;
    }

    private void Updated()
    {
        UpdateCounter();
    }

    private void Update()
    {
        if (updating)
        {
            // The text is written before advancing, so the frame that ends the count still shows
            // the final value.
            counter.text = currentValue.ToString("000");

            if (SweetMeat.Player.HighScore != currentValue)
            {
                currentFloatValue += amountPerSecond * Time.deltaTime;
                // Truncating to int and clamping stops overshoot. A gap of 100 over 2 seconds
                // gives 50 per second, about 0.83 per frame at 60 fps.
                currentValue = Mathf.Clamp((int)currentFloatValue, 0, SweetMeat.Player.HighScore);
            }
            else
            {
                updating = false;
            }
        }
    }
        

    public void UpdateCounter()
    {
        int amount = SweetMeat.Player.HighScore - currentValue;

        // With zero or negative time, the whole gap is used as the per-second rate, so the count
        // takes about one second.
        if (tweenTimeInSeconds > 0)
            amountPerSecond = amount / tweenTimeInSeconds;
        else
            amountPerSecond = amount;

        currentFloatValue = currentValue;
        updating = true;
    }
}
