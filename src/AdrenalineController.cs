using UnityEngine;
using UnityEngine.UI;
using SweetMeat;

/// <summary>
/// The adrenaline-shot offer after a death: a countdown the player can beat by accepting (its
/// button goes to PlaySceneController.GoToAdrenalineShotAd). When it runs out the run goes on
/// dying. Counts in unscaled time.
/// </summary>
public class AdrenalineController : MonoBehaviour
{
    public float seconds = 5f;
    public Text counterText;

    private float remaining;
    private bool running;

    public void Show()
    {
        remaining = seconds;
        running = true;
        Refresh();
    }

    public void Stop()
    {
        running = false;
    }

    void Update()
    {
        if (!running)
        {
            return;
        }
        remaining -= Time.unscaledDeltaTime;
        Refresh();
        if (remaining <= 0)
        {
            running = false;
            PlaySceneController controller = Scenes.CurrentController as PlaySceneController;
            if (controller != null)
            {
                controller.GoToDead();
            }
        }
    }

    private void Refresh()
    {
        if (counterText != null)
        {
            counterText.text = Mathf.CeilToInt(Mathf.Max(remaining, 0)).ToString();
        }
    }
}
