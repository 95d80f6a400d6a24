using UnityEngine;

/// <summary>
/// Game events for analytics. No analytics service here: each event is printed.
/// </summary>
public static class AnalyticsBackend
{
    public static void NewRun() { Send("NewRun"); }
    public static void SharedDeath() { Send("SharedDeath"); }
    public static void RewardedVideoOffered() { Send("RewardedVideoOffered"); }
    public static void RewardedVideoWatched() { Send("RewardedVideoWatched"); }
    public static void AdrenalineShotVideoWatched() { Send("AdrenalineShotVideoWatched"); }
    public static void ChestVideoWatched() { Send("ChestVideoWatched"); }
    public static void ChestVideoDismissed() { Send("ChestVideoDismissed"); }
    public static void CoinBoxClaimed() { Send("CoinBoxClaimed"); }
    public static void MysteryBoxClaimed() { Send("MysteryBoxClaimed"); }

    /// <summary>
    /// Every event passes through here, so sending events to a real analytics service means
    /// changing only this method.
    /// </summary>
    private static void Send(string name)
    {
        Debug.Log("Analytics: " + name);
    }
}
