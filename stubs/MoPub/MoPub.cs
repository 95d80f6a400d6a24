// Stand-in for the MoPub Unity plugin's API class (no ad network here): ads load after a delay and play to the end.
using System;
using System.Collections.Generic;

public class MoPub
{
    // Settings: FailAds makes every load and every play fail (also env MOPUB_FAIL=1); FailVideos lets videos
    // load but makes them fail to play (also env MOPUB_FAIL=play); delays are in unscaled seconds.
    public static bool FailAds = Environment.GetEnvironmentVariable("MOPUB_FAIL") == "1";
    public static bool FailVideos = Environment.GetEnvironmentVariable("MOPUB_FAIL") == "play";
    public static float LoadDelay = 1f;
    public static float AdLength = 1f;

    public static void reportApplicationOpen(string iTunesAppId = null)
    {
    }

    public static void loadRewardedVideoPluginsForAdUnits(string[] rewardedVideoAdUnitIds)
    {
    }

    public static void loadInterstitialPluginsForAdUnits(string[] interstitialAdUnitIds)
    {
    }

    public static void initializeRewardedVideo()
    {
    }

    public static void requestRewardedVideo(string adUnitId, List<MoPubMediationSetting> mediationSettings = null, string keywords = null,
        double latitude = 99999, double longitude = 99999, string customerId = null)
    {
        MoPubManager.Load(adUnitId, true);
    }

    public static void showRewardedVideo(string adUnitId)
    {
        MoPubManager.Play(adUnitId, true);
    }

    public static void requestInterstitialAd(string adUnitId, string keywords = "")
    {
        MoPubManager.Load(adUnitId, false);
    }

    public static void showInterstitialAd(string adUnitId)
    {
        MoPubManager.Play(adUnitId, false);
    }
}
