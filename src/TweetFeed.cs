/*
 * Shows one tweet in a feed entry: Awake caches the Text and Image components, and Set stores the
 * tweet and fills the name line, body and profile picture. The body is rebuilt word by word, and
 * words starting with # or @ are wrapped in a rich-text color tag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TweetFeed : MonoBehaviour {
    //Objects
    [SerializeField]
    private GameObject profileImageObj;
    private Image profileImage;

    [SerializeField]
    private GameObject userNameObj;
    private Text userNameText;

    [SerializeField]
    private GameObject textObj;
    private Text text;

    //Variables
    public Tweet Tweet {
        get {
            return tweet;
        }
    }

    Tweet tweet;
    string colorBlockStart = "<color=#0001DBFF>";
    string colorBlockEnd = "</color>";

    //Methods
    void Awake() {
        profileImage = profileImageObj.GetComponent<Image>();
        userNameText = userNameObj.GetComponent<Text>();
        text = textObj.GetComponent<Text>();
    }

    public void Set(Tweet tweet) {
        this.tweet = tweet;
        userNameText.text = string.Format("<b><color=#323232FF>{0}</color></b>  <color=#9D9D9DFF>@{1}</color>", tweet.name, tweet.screenName);
        text.text = ParseTweetText(tweet.tweetText);
        SetProfilePicture();
    }
    /// <summary>
    /// Reads the sprite only at call time, so TwitterFeedController calls this again when the tweet
    /// is updated.
    /// </summary>
    public void SetProfilePicture() {
        profileImage.sprite = tweet.profileImageSprite;
    }

    //Auxiliar
    string ParseTweetText(string tweetText) {
        // Split with no arguments breaks on any whitespace, so newlines and tabs become spaces,
        // and runs of whitespace give empty words that are each still followed by a space.
        string[] words = tweetText.Split();
        StringBuilder builder = new StringBuilder();
        foreach (string word in words) {
            if (word.StartsWith("#") || word.StartsWith("@")) {
                builder.Append(colorBlockStart);
                builder.Append(word);
                builder.Append(colorBlockEnd);
            } else {
                builder.Append(word);
            }
            builder.Append(" ");
        }
        // Drops the trailing space; an empty text still yields one empty word, so the builder
        // always has that space to remove.
        builder.Remove(builder.Length - 1, 1);
        return builder.ToString();
    }
}
