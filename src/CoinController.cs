using UnityEngine;
using SweetMeat;

/// <summary>
/// A coin on a chunk. When the runner touches it, it is counted for the run, disappears, and a UI
/// coin starts at its place on screen and flies to the coin counter, which adds it on arrival.
/// </summary>
public class CoinController : MonoBehaviour
{
    public GameObject uiCoinPrefab;
    public string counterName = "Coins Container";

    private bool collected;

    public void Setup()
    {
        collected = false;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Taken by the living runner or one of its parts still on it, not by a lost limb.
        CollisionsDetector detector = other.GetComponent<CollisionsDetector>();
        CharacterController runner = detector != null ? detector.controller : other.GetComponent<CharacterController>();
        if (collected || runner == null || runner.IsDead || (detector != null && !runner.BodyPartsActive[detector.bodyPartIndex]))
        {
            return;
        }
        collected = true;

        PlayerGameplayStatus status = FindObjectOfType<PlayerGameplayStatus>();
        if (status != null)
        {
            status.AddCoin();
        }

        GameObject counter = GameObject.Find(counterName);
        if (uiCoinPrefab != null && counter != null)
        {
            RectTransform canvas = counter.transform.parent as RectTransform;
            GameObject uiCoin = (GameObject)Instantiate(uiCoinPrefab);
            uiCoin.transform.SetParent(canvas, false);
            // The canvas is taken as centred on the screen.
            Vector3 viewport = Camera.main.WorldToViewportPoint(transform.position);
            uiCoin.GetComponent<RectTransform>().anchoredPosition = new Vector2((viewport.x - 0.5f) * canvas.sizeDelta.x, (viewport.y - 0.5f) * canvas.sizeDelta.y);
            uiCoin.GetComponent<CoinUIController>().StartTween();
        }
        else
        {
            Player.SetTweetCoins(Player.TweetCoins + 1);
        }

        // The pool still holds the hidden coin; the chunk frees it when it scrolls off.
        gameObject.SetActive(false);
    }
}
