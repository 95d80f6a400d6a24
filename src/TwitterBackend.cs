using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Fabric.Twitter;
using SweetMeat;
using UnityEngine;

/// <summary>
/// The Twitter side of Backend: the player's Twitter session and the tweets that mention the
/// game's hashtags. Once Initialize has run, tweets are fetched at once and then every
/// fetchInterval seconds of real time. Each new tweet goes to the top of the feed and to the end of
/// the queue the terrain turns into threats; its profile picture arrives on the next frame.
/// </summary>
public class TwitterBackend : MonoBehaviour
{
    public string[] hashtags = Threats.HASHTAGS;
    public float fetchInterval = 60;
    public int feedCapacity = 20;

    public Action<Tweet> pushedTweetsListeners;
    public Action<Tweet> updatedTweetsListeners;
    public Action<TwitterSession> successfulLoginListeners;
    public Action<ApiError> failedLoginListeners;

    private List<Tweet> feed = new List<Tweet>();
    private List<Tweet> queue = new List<Tweet>();
    private List<Tweet> withoutPicture = new List<Tweet>();
    private HashSet<string> knownIds = new HashSet<string>();
    private bool initialized;
    private float nextFetchTime;

    public string UserHandler
    {
        get { return Twitter.Session != null ? Twitter.Session.userName : null; }
    }

    public void Initialize()
    {
        initialized = true;
        ForceFetch();
    }

    void Update()
    {
        for (int i = 0; i < withoutPicture.Count; i++)
        {
            Tweet tweet = withoutPicture[i];
            tweet.profileImageSprite = Resources.Load<Sprite>("Twitter/Profiles/" + tweet.screenName);
            if (updatedTweetsListeners != null)
            {
                updatedTweetsListeners(tweet);
            }
        }
        withoutPicture.Clear();

        if (initialized && Time.unscaledTime >= nextFetchTime)
        {
            ForceFetch();
        }
    }

    public void AuthenticateUser()
    {
        Twitter.LogIn(delegate(TwitterSession session)
        {
            if (successfulLoginListeners != null)
            {
                successfulLoginListeners(session);
            }
        }, delegate(ApiError error)
        {
            if (failedLoginListeners != null)
            {
                failedLoginListeners(error);
            }
        });
    }

    public void LogOut()
    {
        Twitter.LogOut();
    }

    /// <summary>
    /// The source lists the newest first, so it is walked from the end: the newest tweet is pushed
    /// last and ends on top of the feed. Tweets seen before are skipped.
    /// </summary>
    public void ForceFetch()
    {
        nextFetchTime = Time.unscaledTime + fetchInterval;
        List<TweetData> fetched = Twitter.GetTweets();
        for (int i = fetched.Count - 1; i >= 0; i--)
        {
            TweetData data = fetched[i];
            Tweet tweet = new Tweet();
            tweet.id = data.id;
            tweet.name = data.name;
            tweet.screenName = data.screenName;
            tweet.tweetText = data.text;
            foreach (string hashtag in data.hashtags)
            {
                tweet.hashtags.Add(hashtag.ToLowerInvariant());
            }
            if (Array.Exists(hashtags, tweet.hashtags.Contains) && knownIds.Add(tweet.id))
            {
                Push(tweet);
            }
        }
    }

    private void Push(Tweet tweet)
    {
        feed.Insert(0, tweet);
        if (feed.Count > feedCapacity)
        {
            feed.RemoveAt(feed.Count - 1);
        }
        queue.Add(tweet);
        withoutPicture.Add(tweet);
        if (pushedTweetsListeners != null)
        {
            pushedTweetsListeners(tweet);
        }
    }

    /// <summary>
    /// Newest first.
    /// </summary>
    public ReadOnlyCollection<Tweet> GetFeed()
    {
        return feed.AsReadOnly();
    }

    /// <summary>
    /// The oldest tweet not yet used for a threat, or null when there is none; it stays queued.
    /// </summary>
    public Tweet PeekTweet()
    {
        return queue.Count > 0 ? queue[0] : null;
    }

    public Tweet PopTweet()
    {
        Tweet tweet = PeekTweet();
        if (tweet != null)
        {
            queue.RemoveAt(0);
        }
        return tweet;
    }

    /// <summary>
    /// Opens the composer with the last death screenshot and an invitation to play.
    /// </summary>
    public void ComposeAppCard()
    {
        Twitter.Compose(I18N.Tweets.Format("threat", Session.info[Session.SHARE_HASHTAG]), ReplayRecorder.lastImageFullPath, null, null);
    }
}
