// Stand-in for the Fabric Twitter Kit (no Twitter here): sign-in with a sample account, a composer that prints, sample tweets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

namespace Fabric.Twitter
{
    public class Twitter
    {
        // Settings: FailLogin makes sign-in fail (also env TWITTER_FAIL=1); TweetsPath is the sample feed.
        public static bool FailLogin = Environment.GetEnvironmentVariable("TWITTER_FAIL") == "1";
        public static string SampleUserName = "sample_runner";
        public static string TweetsPath = Path.Combine(AppContext.BaseDirectory, "Twitter", "Tweets.json");

        static TwitterSession session;

        // Engine.Reset signs out (and drops a sign-in still on its way).
        static Twitter()
        {
            Engine.resetListeners += delegate
            {
                session = null;
            };
        }

        public static TwitterSession Session
        {
            get { return session; }
        }

        // Answers on the next frame.
        public static void LogIn(Action<TwitterSession> success, Action<ApiError> failure)
        {
            Engine.After(0f, delegate
            {
                if (FailLogin)
                {
                    ApiError error = new ApiError();
                    error.code = 401;
                    error.message = "Could not authenticate you.";
                    if (failure != null) failure(error);
                    return;
                }
                session = new TwitterSession();
                session.id = 1001;
                session.userName = SampleUserName;
                if (success != null) success(session);
            });
        }

        public static void LogOut()
        {
            session = null;
        }

        // Prints the tweet it would post and reports success with a made-up tweet id.
        public static void Compose(string text, string imageUri, Action<string> success, Action<ApiError> failure)
        {
            Debug.Log("Twitter composer: " + text + (string.IsNullOrEmpty(imageUri) ? "" : " [image " + imageUri + "]"));
            if (success != null) success(DateTime.UtcNow.Ticks.ToString());
        }

        // The sample feed, newest first; hashtags are taken from the text without the '#', as typed.
        public static List<TweetData> GetTweets()
        {
            List<TweetData> tweets = JsonConvert.DeserializeObject<List<TweetData>>(File.ReadAllText(TweetsPath));
            foreach (TweetData tweet in tweets)
            {
                tweet.hashtags = new List<string>();
                foreach (Match match in Regex.Matches(tweet.text, @"#(\w+)"))
                {
                    tweet.hashtags.Add(match.Groups[1].Value);
                }
            }
            return tweets;
        }
    }

    public class TwitterSession
    {
        public long id;
        public string userName;
    }

    public class ApiError
    {
        public int code;
        public string message;
    }

    public class TweetData
    {
        public string id;
        public string name;
        public string screenName;
        public string text;
        public List<string> hashtags;
    }
}
