/*
 * Keeps the player's profile in static fields shared by every caller: tutorial flags, tweet coins,
 * high score, run statistics, reward and ad times, the daily mission and the unlocked character
 * handlers. Other code writes through the Set methods and reads through getter-only properties.
 * Tweet coin changes, high score changes and notified unlocks are announced through public Action
 * fields. The MonoBehaviour instance only links backend purchase events to character unlocking
 * while it is enabled, and the game-rated flag is the one value read from PlayerPrefs.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using PlayFab.ClientModels;
using SweetMeat.IAP;
using UnityEngine;

namespace SweetMeat
{
public class Player : MonoBehaviour
{
    /// <summary>
    /// Both run counts start at 5 and are replaced wholesale by their setters.
    /// </summary>
    private static int initialRunsCountTwitterTutorial = 5;
    private static int runsCountTwitterTutorial = 5;

    private static bool runningTutorialDone;
    private static bool coinBoxTutorialDone;
    private static bool chestTutorialDone;
    private static bool mysteryBoxTutorialDone;
    private static bool twitterTutorialDone;

    private static int tweetCoins;
    private static int highScore;
    private static int runsCount;
    private static int averageScore;
    private static DateTime nextRewardTime;
    private static int dailyMissionProgress;
    private static DateTime lastVideoAdSeenTime;

    /// <summary>
    /// Holds each handler at most once, because UnlockCharacter checks for duplicates before
    /// adding.
    /// </summary>
    private static List<string> unlockedCharactersHandlers = new List<string>();
    private static DailyMission dailyMission = new DailyMission();

    public static Action<string> unlockedCharacterListeners;
    /// <summary>
    /// Called with (difference, new total); for example, going from 250 to 350 coins passes (100,
    /// 350).
    /// </summary>
    public static Action<int, int> updatedTweetCoins;
    /// <summary>
    /// Called with (gain, new high score); a lower score never reaches it.
    /// </summary>
    public static Action<int, int> updatedHighScore;

    public static ReadOnlyCollection<string> UnlockedCharactersHandlers
    {
        get
        {
            // Wraps the list read-only, so callers see later unlocks but cannot add through it.
            return unlockedCharactersHandlers.AsReadOnly();
        }
    }
    public static bool RunningTutorialDone
    {
        get
        {
            return runningTutorialDone;
        }
    }
    public static bool CoinBoxTutorialDone
    {
        get
        {
            return coinBoxTutorialDone;
        }
    }
    public static bool ChestTutorialDone
    {
        get
        {
            return chestTutorialDone;
        }
    }
    public static bool MysteryBoxTutorialDone
    {
        get
        {
            return mysteryBoxTutorialDone;
        }
    }
    public static bool TwitterTutorialDone
    {
        get
        {
            return twitterTutorialDone;
        }
    }
    public static int InitialRunsCountTwitterTutorial
    {
        get
        {
            return initialRunsCountTwitterTutorial;
        }
    }
    public static int RunsCountTwitterTutorial
    {
        get
        {
            return runsCountTwitterTutorial;
        }
    }
    public static int TweetCoins
    {
        get
        {
            return tweetCoins;
        }
    }
    public static int HighScore
    {
        get
        {
            return highScore;
        }
    }
    public static int RunsCount
    {
        get
        {
            return runsCount;
        }
    }
    public static int AverageScore
    {
        get
        {
            return averageScore;
        }
    }
    public static DateTime NextRewardTime
    {
        get
        {
            return nextRewardTime;
        }
    }
    public static bool GameRated
    {
        get
        {
            // Only the key's presence counts; the stored value is not read.
            return PlayerPrefs.HasKey("gameRated");
        }
    }
    public static DailyMission CurrentDailyMission
    {
        get
        {
            return dailyMission;
        }
    }
    public static int DailyMissionProgress
    {
        get
        {
            return dailyMissionProgress;
        }
    }
    public static DateTime LastVideoAdSeenTime
    {
        get
        {
            return lastVideoAdSeenTime;
        }
    }

    private void OnEnable()
    {
        // A purchase handler string unlocks the character and notifies listeners.
        Backend.successfulPurchaseListeners += UnlockCharacterInternal;
    }
    private void OnDisable()
    {
        Backend.successfulPurchaseListeners -= UnlockCharacterInternal;
    }

    /// <summary>
    /// Unlocks each inventory item id without raising unlock listeners; ids already held only log a
    /// warning in debug builds.
    /// </summary>
    public static void SetAvailableCharactersFromInventory(List<ItemInstance> inventory, bool notify = true)
    {
        for (int i = 0, c = inventory.Count; i < c; i++)
        {
            UnlockCharacter(inventory[i].ItemId, false);
        }
    }
    public static void UnlockCharacterInternal(string handler)
    {
        UnlockCharacter(handler);
    }
    public static void UnlockCharacter(string handler, bool notify=true)
    {
        // A repeated handler changes nothing and sends no notification.
        if (unlockedCharactersHandlers.Contains(handler))
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogWarningFormat("Player already has {0}", handler);
            }
            return;
        }

        unlockedCharactersHandlers.Add(handler);

        if (notify && unlockedCharacterListeners != null)
        {
            unlockedCharacterListeners(handler);
        }
    }
    public static void SetTweetCoins(int tweetCoins)
    {
        // The difference is computed before overwriting, and it can be negative when coins go
        // down.
        int difference = tweetCoins - Player.tweetCoins;
        Player.tweetCoins = tweetCoins;

        if (updatedTweetCoins != null)
        {
            updatedTweetCoins(difference, tweetCoins);
        }
    }
    public static void SetHighScore(int highScore)
    {
        // Lower scores are ignored; an equal score passes through and notifies with a difference
        // of 0.
        if (Player.highScore > highScore)
        {
            return;
        }
        int difference = highScore - Player.highScore;
        Player.highScore = highScore;

        if (updatedHighScore != null)
        {
            updatedHighScore(difference, highScore);
        }
    }
    public static void SetRunsCount(int runsCount)
    {
        Player.runsCount = runsCount;
    }
    public static void SetAverageScore(int averageScore)
    {
        Player.averageScore = averageScore;
    }
    public static void SetNextRewardTime(DateTime nextRewardTime)
    {
        Player.nextRewardTime = nextRewardTime;
    }
    public static void SetLastVideoAdSeenTime(DateTime lastVideoAdSeenTime)
    {
        Player.lastVideoAdSeenTime = lastVideoAdSeenTime;
    }

    public static void RateGame()
    {
        // Marks the game rated and grants 100 tweet coins through SetTweetCoins, so coin listeners
        // see a difference of 100.
        PlayerPrefs.SetInt("gameRated", 1);

        SetTweetCoins(tweetCoins + 100);
    }

    public static void SetRunningTutorialDone(bool done)
    {
        runningTutorialDone = done;

        // The achievement is only sent when the flag becomes true, not when it is cleared.
        if (done)
        {
            SweetMeat.Backend.DispatchAchievement(AchievementsManager.COMPLETE_TUTORIAL);
        }
    }
    public static void SetCoinBoxTutorialDone(bool done)
    {
        coinBoxTutorialDone = done;
    }
    public static void SetChestTutorialDone(bool done)
    {
        chestTutorialDone = done;
    }
    public static void SetMysteryBoxTutorialDone(bool done)
    {
        mysteryBoxTutorialDone = done;
    }
    public static void SetTwitterTutorialDone(bool done)
    {
        twitterTutorialDone = done;
    }
    public static void SetRunsTwitterTutorial(int value)
    {
        runsCountTwitterTutorial = value;
    }
    public static void SetInitialTwitterTutorial(int value)
    {
        initialRunsCountTwitterTutorial = value;
    }
    public static void SetCurrentDailyMission(DailyMission newDailyMission)
    {
        dailyMission = newDailyMission;
    }
    public static void SetCurrentDailyMissionProgress(int value)
    {
        dailyMissionProgress = value;
    }
}
}
