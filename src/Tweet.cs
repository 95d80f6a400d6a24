using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One tweet as the game shows it. Hashtags are stored without the leading '#', in lower case.
/// The profile picture arrives after the rest, so profileImageSprite starts null.
/// </summary>
public class Tweet
{
    public string id;
    public string name;
    public string screenName;
    public string tweetText;
    public Sprite profileImageSprite;
    public List<string> hashtags = new List<string>();
}
