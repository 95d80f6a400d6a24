using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using PlayFab.ClientModels;
using SweetMeat.IAP;
using UnityEngine;

/// <summary>
/// Holds the player's saved progress in memory; setters only store values, and only the tweet coin,
/// high score and unlock setters notify listeners.
/// </summary>
public class Player : MonoBehaviour
{
    /// <summary>
    /// Both twitter tutorial counters start at 5 until the setters overwrite them.
    /// </summary>
    private int initialRunsCountTwitterTutorial = 5;
    private int runsCountTwitterTutorial = 5;

    private bool runningTutorialDone;
    private bool coinBoxTutorialDone;
    private bool chestTutorialDone;
    private bool mysteryBoxTutorialDone;
    private bool twitterTutorialDone;

    private int tweetCoins;
    private int highScore;
    private int runsCount;
    private int averageScore;
    private DateTime nextRewardTime;
    private int dailyMissionProgress;
    private DateTime lastVideoAdSeenTime;

    private List<string> unlockedCharactersHandlers = new List<string>();
    private DailyMission dailyMission = new DailyMission();

    public Action<string> unlockedCharacterListeners;
    public Action<int, int> updatedTweetCoins;
    public Action<int, int> updatedHighScore;

    public ReadOnlyCollection<string> UnlockedCharactersHandlers
    {
        get
        {
            return unlockedCharactersHandlers.AsReadOnly();
        }
    }
    public bool RunningTutorialDone
    {
        get
        {
            return runningTutorialDone;
        }
    }
    public bool CoinBoxTutorialDone
    {
        get
        {
            return coinBoxTutorialDone;
        }
    }
    public bool ChestTutorialDone
    {
        get
        {
            return chestTutorialDone;
        }
    }
    public bool MysteryBoxTutorialDone
    {
        get
        {
            return mysteryBoxTutorialDone;
        }
    }
    public bool TwitterTutorialDone
    {
        get
        {
            return twitterTutorialDone;
        }
    }
    public int InitialRunsCountTwitterTutorial
    {
        get
        {
            return initialRunsCountTwitterTutorial;
        }
    }
    public int RunsCountTwitterTutorial
    {
        get
        {
            return runsCountTwitterTutorial;
        }
    }
    public int TweetCoins
    {
        get
        {
            return tweetCoins;
        }
    }
    public int HighScore
    {
        get
        {
            return highScore;
        }
    }
    public int RunsCount
    {
        get
        {
            return runsCount;
        }
    }
    public int AverageScore
    {
        get
        {
            return averageScore;
        }
    }
    public DateTime NextRewardTime
    {
        get
        {
            return nextRewardTime;
        }
    }
    public bool GameRated
    {
        get
        {
            return PlayerPrefs.HasKey("gameRated");
        }
    }
    public DailyMission CurrentDailyMission
    {
        get
        {
            return dailyMission;
        }
    }
    public int DailyMissionProgress
    {
        get
        {
            return dailyMissionProgress;
        }
    }
    public DateTime LastVideoAdSeenTime
    {
        get
        {
            return lastVideoAdSeenTime;
        }
    }

    private void OnEnable()
    {
        // Backend must be on the same GameObject; a purchase handler string unlocks the character
        // and notifies listeners.
        GetComponent<Backend>().successfulPurchaseListeners += UnlockCharacterInternal;
    }
    private void OnDisable()
    {
        GetComponent<Backend>().successfulPurchaseListeners -= UnlockCharacterInternal;
    }

    /// <summary>
    /// Every inventory item id is treated as a character handler; the notify argument is not passed
    /// on, so unlocks from inventory never fire listeners.
    /// </summary>
    public void SetAvailableCharactersFromInventory(List<ItemInstance> inventory, bool notify = true)
    {
        for (int i = 0, c = inventory.Count; i < c; i++)
        {
            UnlockCharacter(inventory[i].ItemId, false);
        }
    }
    public void UnlockCharacterInternal(string handler)
    {
        UnlockCharacter(handler);
    }
    /// <summary>
    /// Duplicate handlers are ignored, so the list holds each handler at most once and listeners
    /// fire once per handler.
    /// </summary>
    public void UnlockCharacter(string handler, bool notify=true)
    {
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
    /// <summary>
    /// Listeners get the change and the new total, e.g. going from 40 to 140 sends (100, 140); the
    /// change is negative when coins are spent.
    /// </summary>
    public void SetTweetCoins(int tweetCoins)
    {
        int difference = tweetCoins - this.tweetCoins;
        this.tweetCoins = tweetCoins;

        if (updatedTweetCoins != null)
        {
            updatedTweetCoins(difference, tweetCoins);
        }
    }
    /// <summary>
    /// A lower score is ignored, so the high score only grows; an equal score still notifies with a
    /// difference of 0.
    /// </summary>
    public void SetHighScore(int highScore)
    {
        if (this.highScore > highScore)
        {
            return;
        }
        int difference = highScore - this.highScore;
        this.highScore = highScore;

        if (updatedHighScore != null)
        {
            updatedHighScore(difference, highScore);
        }
    }
    public void SetRunsCount(int runsCount)
    {
        this.runsCount = runsCount;
    }
    public void SetAverageScore(int averageScore)
    {
        this.averageScore = averageScore;
    }
    public void SetNextRewardTime(DateTime nextRewardTime)
    {
        this.nextRewardTime = nextRewardTime;
    }
    public void SetLastVideoAdSeenTime(DateTime lastVideoAdSeenTime)
    {
        this.lastVideoAdSeenTime = lastVideoAdSeenTime;
    }

    /// <summary>
    /// The PlayerPrefs key alone marks the game as rated, and calling this again grants another 100
    /// coins each time.
    /// </summary>
    public void RateGame()
    {
        PlayerPrefs.SetInt("gameRated", 1);

        SetTweetCoins(tweetCoins + 100);
    }

    /// <summary>
    /// Clearing the flag sends nothing; the achievement is dispatched on every call with true.
    /// </summary>
    public void SetRunningTutorialDone(bool done)
    {
        runningTutorialDone = done;

        if (done)
        {
            SweetMeat.Backend.DispatchAchievement(AchievementsManager.COMPLETE_TUTORIAL);
        }
    }
    public void SetCoinBoxTutorialDone(bool done)
    {
        coinBoxTutorialDone = done;
    }
    public void SetChestTutorialDone(bool done)
    {
        chestTutorialDone = done;
    }
    public void SetMysteryBoxTutorialDone(bool done)
    {
        mysteryBoxTutorialDone = done;
    }
    public void SetTwitterTutorialDone(bool done)
    {
        twitterTutorialDone = done;
    }
    public void SetRunsTwitterTutorial(int value)
    {
        runsCountTwitterTutorial = value;
    }
    public void SetInitialTwitterTutorial(int value)
    {
        initialRunsCountTwitterTutorial = value;
    }
    public void SetCurrentDailyMission(DailyMission newDailyMission)
    {
        dailyMission = newDailyMission;
    }
    public void SetCurrentDailyMissionProgress(int value)
    {
        dailyMissionProgress = value;
    }
}
