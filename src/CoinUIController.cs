/*
 * Flies a coin UI element toward a named container with a speed-based DOTween move, resizes it
 * every frame from the camera's view height, and on arrival adds one to the player's coin count
 * and destroys itself. Awake must cache the RectTransform before StartTween or Update run.
 */
using DG.Tweening;
using SweetMeat;
using UnityEngine;

public class CoinUIController : MonoBehaviour
{
    public Vector2 objectivePosition;
    private RectTransform rectTransform;
    public string objectiveName = "Coins Container";
    public Vector2 objectiveOffset;
    public float speed;

    public CoinUIController()
    {
        objectiveOffset = new Vector2(85f, 0f);
        speed = 100f;
    }

    public void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
    }

    public void StartTween()
    {
        rectTransform.SetAsFirstSibling();
        rectTransform.localScale = Vector3.one;
        // The target is looked up by name on each call and shifted 85 units right by the default
        // offset.
        objectivePosition = GameObject.Find(objectiveName).GetComponent<RectTransform>().anchoredPosition + objectiveOffset;
        // With SetSpeedBased, speed is units per second rather than a duration.
        rectTransform.DOAnchorPos(objectivePosition, speed, false).SetDelay(0.1f).SetSpeedBased(true).SetEase(Ease.InQuad).OnComplete(TweenComplete);
    }

    private void Update()
    {
        float cameraDistance = -Camera.main.transform.position.z;
        float viewHeight = Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 1f, cameraDistance)).y - Camera.main.ViewportToWorldPoint(new Vector3(0.5f, 0f, cameraDistance)).y;
        float heightRatio = 1.13f / viewHeight;
        // Example: viewHeight 10 gives ratio 0.113; with sizeDelta.y 100, scale is 1.2204.
        float scale = 1080f * heightRatio / rectTransform.sizeDelta.y;
        float distance = Vector2.Distance(rectTransform.anchoredPosition, objectivePosition);
        // Within 350 units, distance/350 lies in [0,1) and drives the shrink factor.
        if (distance < 350f)
        {
            scale *= Interpolation.Linear(0.3f, 1f, distance / 350f);
        }
        rectTransform.localScale = new Vector3(scale, scale, 1f);
    }

    private void TweenComplete()
    {
        Player.SetTweetCoins(Player.TweetCoins + 1);
        Destroy(gameObject);
    }
}
