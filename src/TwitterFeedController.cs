/*
 * Keeps a newest-first list of tweet entries in a vertical layout, capped at capacity. Awake
 * replays the backend feed from last element to first through TweetPushed, so the feed's first
 * element ends on top. While enabled, the backend's push events add entries and its update events
 * refresh a picture. After each push the content height is recomputed from the entry count.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TwitterFeedController : MonoBehaviour {
    [SerializeField]
    private GameObject tweetPrefab;

    //Objects
    [SerializeField]
    private GameObject contentObj;
    private RectTransform contentTransform;
    private VerticalLayoutGroup contentLayoutGroup;

    [SerializeField]
    private int capacity;
    /// <summary>
    /// Newest first, matching the sibling order under contentObj.
    /// </summary>
    List<TweetFeed> tweets = new List<TweetFeed>();

    void Awake() {
        contentTransform = contentObj.transform as RectTransform;
        contentLayoutGroup = contentObj.GetComponent<VerticalLayoutGroup>();
        for (int i = SweetMeat.Backend.GetTweetsFeed().Count - 1; i >= 0; i--) {
            TweetPushed(SweetMeat.Backend.GetTweetsFeed()[i]);
        }
    }

    void OnEnable() {
        SweetMeat.Backend.pushedTweetsListeners += TweetPushed;
        SweetMeat.Backend.updatedTweetsListeners += TweetUpdated;
    }

    void OnDisable() {
        SweetMeat.Backend.pushedTweetsListeners -= TweetPushed;
        SweetMeat.Backend.updatedTweetsListeners -= TweetUpdated;
    }

    //Methods
    public void TweetPushed(Tweet tweet) {
        GameObject tweetGO = Instantiate(tweetPrefab);
        RectTransform tweetTransform = tweetGO.transform as RectTransform;
        tweetTransform.SetParent(contentTransform);
        tweetTransform.SetAsFirstSibling();
        // SetParent keeps the world transform by default, so z and scale are reset here to sit
        // flat in the content at unit scale.
        tweetTransform.anchoredPosition3D = new Vector3(tweetTransform.anchoredPosition3D.x, tweetTransform.anchoredPosition3D.y, 0);
        tweetTransform.localScale = Vector3.one;
        TweetFeed tweetFeed = tweetGO.GetComponent<TweetFeed>();
        tweetFeed.Set(tweet);
        tweets.Insert(0, tweetFeed);
        int tweetCount = tweets.Count;
        // Each push adds one entry, so dropping the last, oldest entry once brings the count back
        // to capacity.
        if (tweetCount > capacity) {
            TweetFeed removed = tweets[tweetCount - 1];
            tweets.Remove(removed);
            Destroy(removed.gameObject);
            tweetCount--;
        }

        // Each entry is taken as 129 units tall, e.g. 5 entries with spacing 10 give 129*5 + 10*4
        // = 685.
        contentTransform.sizeDelta = new Vector2(contentTransform.sizeDelta.x,
                                                 129 * tweetCount + contentLayoutGroup.spacing * (tweetCount - 1));
    }
    public void TweetUpdated(Tweet tweet) {
        // Matches by reference, so only the same Tweet object that was pushed is found; tweets
        // already dropped past capacity are ignored.
        TweetFeed tweetFeed = tweets.Find(x => x.Tweet == tweet);
        if (tweetFeed == null) {
            return;
        }
        tweetFeed.SetProfilePicture();
    }
    public void SendTweet(string text) {
        SweetMeat.Sharer.ShareTextOnTwitter(text);
    }
}
