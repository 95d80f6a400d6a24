// Stand-in for the MoPub plugin's event hub: the fake ad network answers through these events on later frames.
using System;
using System.Collections.Generic;
using UnityEngine;

public class MoPubManager : MonoBehaviour
{
    public class RewardedVideoData
    {
        public string adUnitId;
        public string currencyType;
        public float amount;

        public override string ToString()
        {
            return adUnitId + " " + amount + " " + currencyType;
        }
    }

    public static event Action<string> onRewardedVideoLoadedEvent;
    public static event Action<string> onRewardedVideoFailedEvent;
    /// <summary>
    /// Never raised in this stub; MoPub raises it when a loaded video expires before it is played.
    /// </summary>
    public static event Action<string> onRewardedVideoExpiredEvent;
    public static event Action<string> onRewardedVideoShownEvent;
    public static event Action<string> onRewardedVideoFailedToPlayEvent;
    public static event Action<RewardedVideoData> onRewardedVideoReceivedRewardEvent;
    public static event Action<string> onRewardedVideoClosedEvent;
    public static event Action<string> onInterstitialLoadedEvent;
    public static event Action<string> onInterstitialFailedEvent;
    public static event Action<string> onInterstitialShownEvent;
    public static event Action<string> onInterstitialDismissedEvent;

    static HashSet<string> loaded = new HashSet<string>();

    static MoPubManager()
    {
        Engine.resetListeners += Clear;
    }

    internal static void Load(string adUnitId, bool video)
    {
        Engine.After(MoPub.LoadDelay, delegate
        {
            if (MoPub.FailAds)
            {
                Fire(video ? onRewardedVideoFailedEvent : onInterstitialFailedEvent, "No ad available for ad unit " + adUnitId);
                return;
            }
            loaded.Add(adUnitId);
            Fire(video ? onRewardedVideoLoadedEvent : onInterstitialLoadedEvent, adUnitId);
        });
    }

    internal static void Play(string adUnitId, bool video)
    {
        bool ready = loaded.Remove(adUnitId) && !MoPub.FailAds && !(video && MoPub.FailVideos);
        Engine.After(0f, delegate
        {
            if (!ready)
            {
                if (video)
                {
                    Fire(onRewardedVideoFailedToPlayEvent, "No ad loaded for ad unit " + adUnitId);
                }
                return;
            }
            Debug.Log("MoPub: playing ad " + adUnitId);
            Fire(video ? onRewardedVideoShownEvent : onInterstitialShownEvent, adUnitId);
            Engine.After(MoPub.AdLength, delegate
            {
                if (video)
                {
                    RewardedVideoData data = new RewardedVideoData();
                    data.adUnitId = adUnitId;
                    // Every reward here is 1 "coins" whatever the ad unit, whereas MoPub reports
                    // the reward set up for that ad unit.
                    data.currencyType = "coins";
                    data.amount = 1f;
                    if (onRewardedVideoReceivedRewardEvent != null) onRewardedVideoReceivedRewardEvent(data);
                }
                Debug.Log("MoPub: ad finished " + adUnitId);
                Fire(video ? onRewardedVideoClosedEvent : onInterstitialDismissedEvent, adUnitId);
            });
        });
    }

    internal static void Clear()
    {
        loaded.Clear();
        onRewardedVideoLoadedEvent = onRewardedVideoFailedEvent = onRewardedVideoExpiredEvent = null;
        onRewardedVideoShownEvent = onRewardedVideoFailedToPlayEvent = onRewardedVideoClosedEvent = null;
        onRewardedVideoReceivedRewardEvent = null;
        onInterstitialLoadedEvent = onInterstitialFailedEvent = onInterstitialShownEvent = onInterstitialDismissedEvent = null;
    }

    static void Fire(Action<string> e, string arg)
    {
        if (e != null) e(arg);
    }
}
