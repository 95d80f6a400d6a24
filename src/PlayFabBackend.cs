/*
 * Connects a Unity game to PlayFab, loads the player's starting data, and wraps the server-side
 * CloudScript calls the game makes later. After authentication it chains five requests: title data
 * first, which then starts the catalog, read-only player data and statistics, with the inventory
 * starting only after the catalog arrives. Each successful branch sets its own flag and calls
 * PullDataSucceed, and the connection reports success only once all five flags are true. Reward,
 * chest, mystery box and ad calls parse the CloudScript JSON result, push new values into the
 * static Player state, and then raise the public success or failure delegates that callers
 * subscribe to.
 */
using PlayFab;
using PlayFab.ClientModels;
using PlayFab.Json;
using SweetMeat;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Callers subscribe to the public Action fields with += before triggering a request; every invoke
/// is null-checked, so an unsubscribed event is skipped silently.
/// </summary>
public class PlayFabBackend : MonoBehaviour {
    /// <summary>
    /// Key into GetUserInventoryResult.VirtualCurrency, so it must match the currency code
    /// configured on the server exactly.
    /// </summary>
    const string TWEET_COINS_CURRENCY_KEY = "TC";
    const string HIGH_SCORE_KEY = "HighScore";
    const string LAST_LOGIN_TIME_KEY = "LastLoginTime";
    /// <summary>
    /// These two keys are read both from the player's read-only data at load time and from the
    /// OnClaimReward CloudScript result, so both sources must use the same names.
    /// </summary>
    const string REWARD_PREVIOUS_CLAIM_TIMESTAMP_KEY = "RewardPreviousClaimTimestamp";
    const string PLAYER_WAIT_TIME_UNTIL_NEXT_REWARD_KEY = "TimeUntilNextReward";
    const string NEXT_REWARD_VALUE_KEY = "NextRewardValue";

    /// <summary>
    /// The enum's integer value indexes titleIDStrings in Awake, so entries must stay in the same
    /// order as this enum.
    /// </summary>
    public enum TitleIDS { DEV, STAGING, PRODUCTION }

    string[] titleIDStrings = new string[] {
        "DEV_TITLE_ID",// DEV ID
        "STAGING_TITLE_ID",// STAGING ID
        "PRODUCTION_TITLE_ID",// PROD ID
    };

    /// <summary>
    /// Read only once, in Awake, so changing it at runtime has no effect on the title the SDK talks
    /// to.
    /// </summary>
    public TitleIDS titleId = TitleIDS.DEV;

    string playFabUserID;
    PlayFabAuthAgent authAgent;

    /// <summary>
    /// Raised after the full initial load completes, and again on every later successful
    /// authentication once initialized is true.
    /// </summary>
    public Action successfulConnectionListeners;
    public Action failedConnectionListeners;

    public Action failedMinBuildCheckListeners;

    /// <summary>
    /// For each reward pair, the int overload receives the reward value returned by the server and
    /// the string overload receives a fixed error message.
    /// </summary>
    public Action<int> successfulAdRewardRequestListeners;
    public Action<string> failedAdRewardRequestListeners;

    public Action<int> successfulShareRewardRequestListeners;
    public Action<string> failedShareRewardRequestListeners;

    public Action<int> successfulRewardListeners;
    public Action<string> failedRewardListeners;

    public Action<int> successfulChestListeners;
    public Action<string> failedChestListeners;

    public Action<int> successfulDailyMissionRewardListeners;
    public Action<string> failedDailyMissionRewardListeners;

    /// <summary>
    /// The success overload receives the unlocked item id string from the server result.
    /// </summary>
    public Action<string> successfulMysteryBoxListeners;
    public Action<string> failedMysteryBoxListeners;
    

    /// <summary>
    /// One flag per data branch of the initial load; each is set only in its result handler and
    /// never reset, so a later reload keeps earlier successes.
    /// </summary>
    bool titleDataSuccess;
    bool catalogSuccess;
    bool playerInventorySuccess;
    bool playerReadOnlySuccess;
    bool playerStatisticsSuccess;

    /// <summary>
    /// Private chaining delegates wired in OnEnable: each result handler invokes its successful
    /// list, which both checks overall completion and starts the dependent requests.
    /// </summary>
    Action successfulTitleDataListeners;
    Action failedTitleDataListeners;

    Action successfulCatalogListeners;
    Action failedCatalogListeners;

    Action successfulPlayerInventoryListeners;
    Action failedPlayerInventoryListeners;

	Action successfulPlayerReadOnlyListeners;
	Action failedPlayerReadOnlyListeners;

	Action successfulPlayerStatisticsListeners;
	Action failedPlayerStatisticsListeners;


    /// <summary>
    /// Becomes true once the whole initial load has reported success; AuthCompleted uses it to skip
    /// reloading on a later authentication.
    /// </summary>
    bool initialized = false;

    /// <summary>
    /// Awake runs before OnEnable, so the title id and authAgent are set before OnEnable subscribes
    /// to the agent's events.
    /// </summary>
    void Awake() {
        PlayFabSettings.TitleId = titleIDStrings[(int) titleId];
        authAgent = new PlayFabAuthAgent();
    }

    /// <summary>
    /// Builds the load chain: title data success starts catalog, read-only data and statistics;
    /// catalog success starts inventory; every branch's success runs PullDataSucceed and every
    /// failure raises the public failure event.
    /// </summary>
    void OnEnable () {
        authAgent.PlayFabAuthComplete += AuthCompleted;
        authAgent.PlayFabAuthError += AuthFailed;

        // PullDataSucceed is added before the fetch starters, so the completion check runs first;
        // at that point the other flags are still false unless an earlier load set them.
        successfulTitleDataListeners += PullDataSucceed;
        successfulTitleDataListeners += GetCatalogItems;
		successfulTitleDataListeners += GetPlayerReadOnlyData;
		successfulTitleDataListeners += GetPlayerStatistics;
		
		successfulCatalogListeners += PullDataSucceed;
        successfulCatalogListeners += GetPlayerInventory;
        
        successfulPlayerInventoryListeners += PullDataSucceed;

        successfulPlayerReadOnlyListeners += PullDataSucceed;

		successfulPlayerStatisticsListeners += PullDataSucceed;

		failedTitleDataListeners += NotifyFailedConnection;

        failedCatalogListeners += NotifyFailedConnection;
        failedCatalogListeners += NotifyFailedConnection;

        failedPlayerInventoryListeners += NotifyFailedConnection;

        failedPlayerReadOnlyListeners += NotifyFailedConnection;

		failedPlayerStatisticsListeners += NotifyFailedConnection;
	}

    /// <summary>
    /// Removes exactly the handlers OnEnable added, so disabling and re-enabling the component does
    /// not stack duplicate subscriptions.
    /// </summary>
    void OnDisable () {
        authAgent.PlayFabAuthComplete -= AuthCompleted;
        authAgent.PlayFabAuthError -= AuthFailed;

        successfulTitleDataListeners -= PullDataSucceed;
        successfulTitleDataListeners -= GetCatalogItems;
		successfulTitleDataListeners -= GetPlayerReadOnlyData;
		successfulTitleDataListeners -= GetPlayerStatistics;

		successfulCatalogListeners -= PullDataSucceed;
        successfulCatalogListeners -= GetPlayerInventory;

        successfulPlayerInventoryListeners -= PullDataSucceed;

        successfulPlayerReadOnlyListeners -= PullDataSucceed;

		successfulPlayerStatisticsListeners -= PullDataSucceed;

		failedTitleDataListeners -= NotifyFailedConnection;
        
        failedCatalogListeners -= NotifyFailedConnection;
        failedCatalogListeners -= NotifyFailedConnection;

        failedPlayerInventoryListeners -= NotifyFailedConnection;

        failedPlayerReadOnlyListeners -= NotifyFailedConnection;

		failedPlayerStatisticsListeners -= NotifyFailedConnection;
	}

    /// <summary>
    /// Only starts the login; the outcome arrives later through AuthCompleted or AuthFailed via the
    /// agent's events.
    /// </summary>
    public void AuthenticateUser() {
       authAgent.LoginToPlayFab();
    }

    /// <summary>
    /// Setting initialized before invoking means a listener that re-authenticates immediately will
    /// get the fast path in AuthCompleted.
    /// </summary>
    void NotifySuccessfulConnection() {
        initialized = true;
        
        if (successfulConnectionListeners != null) {
            successfulConnectionListeners.Invoke();
        }
    }

    void NotifyFailedConnection() {
        if (failedConnectionListeners != null) {
            failedConnectionListeners.Invoke();
        }
    }

    void NotifyMinBuildFailedCheck() {
        if (failedMinBuildCheckListeners != null) {
            failedMinBuildCheckListeners.Invoke();
        }
    }

    /// <summary>
    /// Called after every branch succeeds; only the call that finds all five flags true raises
    /// success. For example, if statistics finish last, its call is the one that notifies, while
    /// earlier calls do nothing.
    /// </summary>
    void PullDataSucceed() {
        if (titleDataSuccess && catalogSuccess && playerInventorySuccess && playerReadOnlySuccess && playerStatisticsSuccess) {
            NotifySuccessfulConnection();
        }
    }

    void PullDataFailed() {
        NotifyFailedConnection();
    }

    /// <summary>
    /// On the first login, starts the data chain. Once a full load has succeeded, a re-login
    /// reports success straight away without fetching anything again.
    /// </summary>
    public void AuthCompleted () {
        if (initialized) {
            NotifySuccessfulConnection();
        } else {
            GetTitleData();
        }
    }

    /// <summary>
    /// The PlayFabError is ignored; subscribers only learn that the connection failed.
    /// </summary>
    public void AuthFailed (PlayFabError error) {
        NotifyFailedConnection();
    }

    /// <summary>
    /// An empty request returns all title data key/value pairs, which the result handler reads.
    /// </summary>
    void GetTitleData() {
        GetTitleDataRequest request = new GetTitleDataRequest();
        PlayFabClientAPI.GetTitleData(request, GetTitleDataResultHandler, GetTitleDataErrorHandler);
    }

    void GetTitleDataResultHandler(GetTitleDataResult result) {
        Dictionary<string, string> titleData = result.Data;
        // minBuildRequired must be present and numeric, or the dictionary lookup or int.Parse
        // throws. The build passes when the constant 49 is greater than or equal to it: "49"
        // passes, while "50" fails and shows the dialog.
        if (49 >= int.Parse (titleData["minBuildRequired"]) ) {
            // titleDataSuccess is set only after parsing, so an exception in ParseTitleData leaves
            // the flag false and the chain stops here.
            Game.ParseTitleData(titleData, true);
            titleDataSuccess = true;

            if (successfulTitleDataListeners != null) {
                successfulTitleDataListeners.Invoke();
            }

        } else {
            // On a failed build check, neither the success nor the failure delegates fire. The
            // dialog's action opens the hard-coded URL and then calls Application.Quit.
            SweetMeat.Dialogs.ShowError(SweetMeat.I18N.Dialogs.Get("buildNotSupported", I18NBundle.CaseType.FIRST_LETTER_UPPER), 
                              SweetMeat.I18N.Dialogs.Get("update", I18NBundle.CaseType.ALL_UPPER),
                              delegate {
                                                     Application.OpenURL("market://details?id=com.pridevel.sweetmeat");
                                                     Application.Quit();
                                               });
        }
    }

    /// <summary>
    /// Failure here means no other branch is ever started, since every other request is triggered
    /// from title data success.
    /// </summary>
    void GetTitleDataErrorHandler(PlayFabError error) {
        Debug.LogError("Got error getting titleData:");
        Debug.LogError(error.ErrorMessage);
        if (failedTitleDataListeners != null) {
            failedTitleDataListeners.Invoke();
        }
    }

    /// <summary>
    /// Requests the catalog version named Test; the characters read from it are what
    /// Game.SetCharacters receives.
    /// </summary>
    void GetCatalogItems () {
        GetCatalogItemsRequest request = new GetCatalogItemsRequest() { CatalogVersion = "Test" };
        PlayFabClientAPI.GetCatalogItems(request, GetCatalogItemsResultHandler, GetCatalogItemsErrorHandler);
    }

    /// <summary>
    /// The catalog is stored before GetPlayerInventory runs through successfulCatalogListeners, so
    /// inventory handling can rely on the character list already being set.
    /// </summary>
    void GetCatalogItemsResultHandler(GetCatalogItemsResult result) {
        List<CatalogItem> catalog = result.Catalog;
        Game.SetCharacters(catalog, true);
        catalogSuccess = true;
        if (successfulCatalogListeners != null) {
            successfulCatalogListeners.Invoke();
        }
    }
    void GetCatalogItemsErrorHandler (PlayFabError error) {
        Debug.LogError("Got error getting catalog items:");
        Debug.LogError(error.ErrorMessage);        
        if (failedCatalogListeners != null) {
            failedCatalogListeners.Invoke();
        }
    }

    /// <summary>
    /// Started only after the catalog has loaded; an empty request returns the current player's
    /// items and currency balances.
    /// </summary>
    void GetPlayerInventory () {
        PlayFabClientAPI.GetUserInventory(new GetUserInventoryRequest(), GetPlayerInventoryResultHandler, GetPlayerInventoryErrorHandler);
    }

    void GetPlayerInventoryResultHandler (GetUserInventoryResult result) {
        // The indexer throws if the response has no balance under this key, and then
        // playerInventorySuccess stays false.
        Player.SetTweetCoins (result.VirtualCurrency[TWEET_COINS_CURRENCY_KEY]); 
        Player.SetAvailableCharactersFromInventory (result.Inventory, true);
        
        playerInventorySuccess = true;
        if (successfulPlayerInventoryListeners != null) {
            successfulPlayerInventoryListeners.Invoke();
        }
    }

    /// <summary>
    /// The InvalidParams case only adds a debug log; every error code ends with the same failure
    /// invoke below.
    /// </summary>
    void GetPlayerInventoryErrorHandler (PlayFabError error) {
        if (Debug.isDebugBuild) {
            Debug.LogError(String.Format ("Can't get UserInventory: {0}", error.ErrorMessage));
        }
        
        switch (error.Error) {
            case PlayFabErrorCode.InvalidParams:
            if (Debug.isDebugBuild) {
                Debug.LogError ("GetUserInventory failed due to invalid parameters!");
            }
            break;
            default:
            break;
        }

        if (failedPlayerInventoryListeners != null) {
            failedPlayerInventoryListeners.Invoke();
        }
    }

	/// <summary>
	/// Runs in parallel with the catalog and statistics requests once title data succeeds; an empty
	/// request returns every read-only key.
	/// </summary>
	void GetPlayerReadOnlyData() {
		PlayFabClientAPI.GetUserReadOnlyData(new GetUserDataRequest(), GetUserReadOnlyDataResultHandler, GetUserReadOnlyDataErrorHandler);
	}

	/// <summary>
	/// Every key read below must exist in the player's read-only data, because a missing key makes
	/// the dictionary indexer throw before playerReadOnlySuccess is set.
	/// </summary>
	void GetUserReadOnlyDataResultHandler(GetUserDataResult result) {
        // The claim timestamp is milliseconds since the Unix epoch, parsed with double.Parse under
        // the current culture.
        double previousClaimTimestamp = double.Parse(result.Data[REWARD_PREVIOUS_CLAIM_TIMESTAMP_KEY].Value);
        // The wait until the next reward, converted from minutes to milliseconds.
        double timeUntilNextReward = double.Parse(result.Data[PLAYER_WAIT_TIME_UNTIL_NEXT_REWARD_KEY].Value) * 60F * 1000F;

        // Example: a previous claim at 1,000,000 ms with a wait of 30 minutes gives 30 * 60 * 1000
        // = 1,800,000, so the next reward opens at 2,800,000 ms after the epoch.
        double nextRewardTimestamp = previousClaimTimestamp + timeUntilNextReward;

        // DateTimeKind.Utc makes the resulting time UTC, so any comparison against local clock
        // time must convert first.
        DateTime nextRewardTime = new DateTime(1970, 1, 1, 0 , 0, 0, DateTimeKind.Utc).AddMilliseconds(nextRewardTimestamp);

        Player.SetNextRewardTime(nextRewardTime);

        // Each tutorial flag is stored as text and parsed with bool.Parse, which accepts only
        // "True" or "False" in any letter case.
        Player.SetRunningTutorialDone(bool.Parse(result.Data["RunningTutorialCompleted"].Value));
        Player.SetCoinBoxTutorialDone(bool.Parse(result.Data["RewardTutorialCompleted"].Value));
        Player.SetChestTutorialDone(bool.Parse(result.Data["ChestTutorialCompleted"].Value));
        Player.SetMysteryBoxTutorialDone(bool.Parse(result.Data["MysteryBoxTutorialCompleted"].Value));
        Player.SetTwitterTutorialDone(bool.Parse(result.Data["TwitterTutorialCompleted"].Value));

        // Uses the same millisecond epoch format as the reward timestamp above.
        double videoAdWatchedTimestamp = double.Parse(result.Data["videoAdWatchedTimestamp"].Value);
        DateTime videoAdWatchedTime = new DateTime(1970, 1, 1, 0 , 0, 0, DateTimeKind.Utc).AddMilliseconds(videoAdWatchedTimestamp);
        Player.SetLastVideoAdSeenTime(videoAdWatchedTime);

        playerReadOnlySuccess = true;
        if (successfulPlayerReadOnlyListeners != null) {
            successfulPlayerReadOnlyListeners.Invoke();
        }
    }

    /// <summary>
    /// The InvalidParams check only adds a debug log; every error code raises the read-only failure
    /// event and ends the load.
    /// </summary>
    void GetUserReadOnlyDataErrorHandler(PlayFabError error) {
        if (Debug.isDebugBuild) {
            Debug.LogError(String.Format("Can't get UserInventory: {0}", error.ErrorMessage));
        }
        
        switch (error.Error) {
            case PlayFabErrorCode.InvalidParams:
            if (Debug.isDebugBuild) {
                Debug.LogError("GetUserReadOnlydata failed due to invalid parameters!");
            }
            break;
            default:
            break;
        }

        if (failedPlayerReadOnlyListeners != null) {
            failedPlayerReadOnlyListeners.Invoke();
        }
    }

	/// <summary>
	/// Player.CurrentDailyMission must be set before this runs, because its Statistic name is read
	/// when the request is built.
	/// </summary>
	void GetPlayerStatistics() {
		GetPlayerStatisticsRequest request = new GetPlayerStatisticsRequest() {
			StatisticNames = new List<string>(new string[] { 
				HIGH_SCORE_KEY, 
				"historicRuns",
				"historicAverageScore",
				Player.CurrentDailyMission.Statistic
			})
		};

		PlayFabClientAPI.GetPlayerStatistics(request, GetPlayerStatisticsResultHandler, GetPlayerStatisticsErrorHandler);
	}

	/// <summary>
	/// Only the statistics the server actually returns are applied, so a statistic the player has
	/// never written leaves the matching Player value untouched.
	/// </summary>
	void GetPlayerStatisticsResultHandler(GetPlayerStatisticsResult result) {
		for (int i = 0, count = result.Statistics.Count; i < count; i++) {
			var statistic = result.Statistics[i];

            string statisticName = statistic.StatisticName;
			if ( statisticName == HIGH_SCORE_KEY) {
				Player.SetHighScore(statistic.Value);
			} else if (statisticName == "historicRuns") {
				Player.SetRunsCount(statistic.Value);
			} else if (statisticName == "historicAverageScore") {
				Player.SetAverageScore(statistic.Value);
			} else if (statisticName == Player.CurrentDailyMission.Statistic) {
                Player.SetCurrentDailyMissionProgress(statistic.Value);
            }
		}
		// Set even when the list is empty, so an empty statistics response still counts as a
		// successful branch.
		playerStatisticsSuccess = true;
		if (successfulPlayerStatisticsListeners != null) {
			successfulPlayerStatisticsListeners.Invoke();
		}
	}

	/// <summary>
	/// The InvalidParams check only adds a debug log; every error code raises the statistics
	/// failure event.
	/// </summary>
	void GetPlayerStatisticsErrorHandler(PlayFabError error) {
		if (Debug.isDebugBuild) {
			Debug.LogError(String.Format("Can't get User Statistics: {0}", error.ErrorMessage));
		}

		switch (error.Error) {
		case PlayFabErrorCode.InvalidParams:
			if (Debug.isDebugBuild) {
				Debug.LogError("GetUserStatistics failed due to invalid parameters!");
			}
			break;
		default:
			break;
		}

		if (failedPlayerStatisticsListeners != null) {
			failedPlayerStatisticsListeners.Invoke();
		}
	}

    #region CloudScript

    /// <summary>
    /// Sends the run's coins and distance to the OnPushGameResults function as strings; the only
    /// client-side effect is the coin balance update in PushGameResultResult.
    /// </summary>
    public void PushGameResult (int tweetCoinsCollected, float distanceTraveled) {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnPushGameResults",
            FunctionParameter = new {
                 TC = tweetCoinsCollected.ToString(),
                 Distance = distanceTraveled.ToString()
             }
         };
         
         PlayFabClientAPI.ExecuteCloudScript(request, PushGameResultResult, CloudScriptErrorHandler, null);
     }
     
     /// <summary>
     /// Script logs and script errors are only logged, and parsing continues; a script error
     /// usually leaves FunctionResult null, which falls into the final else branch.
     /// </summary>
     void PushGameResultResult(ExecuteCloudScriptResult result)
     {
         // Cloud Script returns arbitrary results, so you have to evaluate them one step and one parameter at a time
         CloudScriptLogHandler(result.Logs);
         CloudScriptExecutionErrorHandler(result.Error);
         
         if (result.FunctionResult != null)
         {
            // The cast assumes the script returned a JSON object; a bare number or string would
            // throw InvalidCastException here.
            JsonObject obj = (JsonObject)result.FunctionResult;
            object newTweetCoinAmount;
            if (obj.TryGetValue("TweetCoins", out newTweetCoinAmount))
            {
                // Convert.ToInt32 rounds a fractional JSON number to the nearest integer, with
                // halves going to the even value, so 12.5 becomes 12.
                Player.SetTweetCoins(Convert.ToInt32(newTweetCoinAmount));
            }
            else
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("No TweetCoins key on the server response");
                }
            }
         }
         else
         {
             if (Debug.isDebugBuild)
             {
                 Debug.Log("There was a problem with the push game result script");
             }
         }
     }
 
     /// <summary>
     /// The anonymous object's property names, Id and value, become the JSON keys the script
     /// receives, so their casing must match what the script reads.
     /// </summary>
     public void IncrementDailyMission (string id, int value) {
         ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
             FunctionName = "IncrementDailyMission",
             FunctionParameter = new {
				  Id = id,
                  value = value
              }
          };

         PlayFabClientAPI.ExecuteCloudScript(request, DailyMissionResult, CloudScriptErrorHandler, null);
     }
 
     /// <summary>
     /// The two response keys are handled independently, so either one can update DailyMission
     /// without the other being present.
     /// </summary>
     void DailyMissionResult (ExecuteCloudScriptResult result)
     {
         // Cloud Script returns arbitrary results, so you have to evaluate them one step and one parameter at a time
         CloudScriptLogHandler(result.Logs);
         CloudScriptExecutionErrorHandler(result.Error);
         
         if ( result.FunctionResult != null ) {
             JsonObject jsonResult = (JsonObject)result.FunctionResult;
             object missionAccomplished;
            if ( jsonResult.TryGetValue("missionAccomplished", out missionAccomplished) ) {
                // Convert.ToBoolean accepts a JSON boolean, or a number where any non-zero value
                // means true.
                DailyMission.MissionAccomplished( Convert.ToBoolean(missionAccomplished) );
            } else {
                if ( Debug.isDebugBuild ) {
                    Debug.Log("No missionAccomplished key on the server response");
                }
            }
 
            object statResult;
            if ( jsonResult.TryGetValue("statResult", out statResult) ) {
                 DailyMission.UpdateProgress( Convert.ToInt32(statResult) );
            } else {
                if ( Debug.isDebugBuild ) {
                    Debug.Log("No statResult key on the server response");
                }
            }
         }
         else
         {
            if ( Debug.isDebugBuild ) {
                Debug.Log("There was a problem with the increment daily mission script");
            }
         }
     }
 
     /// <summary>
     /// Takes no parameters; the reward amount and the new coin balance both come back from the
     /// script.
     /// </summary>
     public void ClaimDailyMissionReward () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnClaimDailyMission"
         };
         
         PlayFabClientAPI.ExecuteCloudScript(request, ClaimDailyMissionRewardResult, ClaimDailyMissionRewardErrorHandler, null);
     }

    /// <summary>
    /// Both rewardValue and newTweetCoinAmount must be present, and if either is missing, the
    /// failure event fires and the Player balance is left unchanged.
    /// </summary>
    void ClaimDailyMissionRewardResult(ExecuteCloudScriptResult result) {
        // Cloud Script returns arbitrary results, so you have to evaluate them one step and one parameter at a time
        CloudScriptLogHandler(result.Logs);
        CloudScriptExecutionErrorHandler(result.Error);
        
        bool proceed = true;

        if (result.FunctionResult != null) {
            JsonObject JsonResult = (JsonObject)result.FunctionResult;

            // Prints every key/value pair of the result with Debug.Log, which, unlike the other
            // handlers here, is not limited to debug builds.
            foreach (var pair in JsonResult) {
                UnityEngine.Debug.Log(pair.Key + ":  " + pair.Value);
            }
            object reward;
            // The lookup key here is lowercase rewardValue, while the other reward handlers read
            // RewardValue.
            if (!JsonResult.TryGetValue("rewardValue", out reward)) {
                UnityEngine.Debug.LogErrorFormat ("No {0} key on the server response", "RewardValue");
                proceed = false;
            }
            
            object newTweetCoinAmount;
            if (!JsonResult.TryGetValue("newTweetCoinAmount", out newTweetCoinAmount))
            {
                Debug.LogError("No newTweetCoinAmount key on the server response");
                proceed = false;
            }

            // The balance is updated before listeners run, so a subscriber that reads Player's
            // coins during the callback sees the new amount.
            if (proceed) {
                Player.SetTweetCoins(Convert.ToInt32(newTweetCoinAmount));
                
                if (successfulDailyMissionRewardListeners != null) {
                    successfulDailyMissionRewardListeners.Invoke(Convert.ToInt32(reward));
                }
            } else {
                if (failedDailyMissionRewardListeners != null) {
                    failedDailyMissionRewardListeners.Invoke("There was a problem claiming the daily mission reward.");
                }
            }
            
        } else {
            Debug.Log("There was a problem with the claim daily mission reward script");
            if (failedDailyMissionRewardListeners != null) {
                failedDailyMissionRewardListeners.Invoke("There was a problem claiming the daily mission reward.");
            }
        }
    }

    /// <summary>
    /// Unlike the fire-and-forget calls, this wraps the shared logger so that the UI also hears
    /// about transport failures.
    /// </summary>
    void ClaimDailyMissionRewardErrorHandler(PlayFabError error) {
        CloudScriptErrorHandler(error);
        if (failedDailyMissionRewardListeners != null) {
            failedDailyMissionRewardListeners.Invoke("There was a problem claiming the daily mission reward.");
        }
    }

    /// <summary>
    /// The script decides which item is granted and what it costs; the client only applies what
    /// comes back in BuyMisteryBoxResult.
    /// </summary>
    public void BuyMisteryBox () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnClaimMisteryBox"
         };
         
         PlayFabClientAPI.ExecuteCloudScript(request, BuyMisteryBoxResult, BuyMysteryBoxErrorHandler, null);
    }

    /// <summary>
    /// Requires both ItemId and newTweetCoinAmount, and when either is missing nothing is unlocked
    /// and no coins change.
    /// </summary>
    void BuyMisteryBoxResult (ExecuteCloudScriptResult result)
    {
        // Cloud Script returns arbitrary results, so you have to evaluate them one step and one parameter at a time

        CloudScriptLogHandler(result.Logs);
        CloudScriptExecutionErrorHandler(result.Error);
        
        if ( result.FunctionResult != null ) {
            JsonObject JsonResult = (JsonObject)result.FunctionResult;

            bool proceed = true;
            object characterId;
            if (!JsonResult.TryGetValue("ItemId", out characterId)) {
                proceed = false;
            }

            object newTweetCoinAmount;
            if (!JsonResult.TryGetValue("newTweetCoinAmount", out newTweetCoinAmount)) {
                proceed = false;
            }

            if (proceed) {
                // If ItemId is not a string, the as cast yields null, and null is what gets passed
                // both here and to the success listeners.
                Player.UnlockCharacter(characterId as string, true);
                Player.SetTweetCoins(Convert.ToInt32(newTweetCoinAmount));
                if (successfulMysteryBoxListeners != null) {
                    successfulMysteryBoxListeners.Invoke( characterId as string );
                }
            } else {
                if (failedMysteryBoxListeners != null) {
                    failedMysteryBoxListeners.Invoke("There was a problem claiming the box.");
                }
            }
        } else {
            if (failedMysteryBoxListeners != null) {
                failedMysteryBoxListeners.Invoke("There was a problem claiming the box.");
            }
        }
    }

    /// <summary>
    /// The PlayFabError is not logged here; subscribers get only the fixed message.
    /// </summary>
    void BuyMysteryBoxErrorHandler(PlayFabError error) {
        if (failedMysteryBoxListeners != null) {
            failedMysteryBoxListeners.Invoke("There was a problem claiming the box.");
        }
    }

    /// <summary>
    /// This and the tutorial, purchase and ad-seen calls below pass a null result callback, so any
    /// server response is ignored and only transport errors are logged through
    /// CloudScriptErrorHandler.
    /// </summary>
    public void RestartTutorials () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnTutorialsRestarted"
         };

         PlayFabClientAPI.ExecuteCloudScript(request, null, CloudScriptErrorHandler, null);
    }

    /// <summary>
    /// Reports the running tutorial as done to the server only; the local flag set by
    /// Player.SetRunningTutorialDone at load is not changed by this call.
    /// </summary>
    public void CompleteRunningTutorial () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnRunningTutorialCompleted"
         };

         PlayFabClientAPI.ExecuteCloudScript(request, null, CloudScriptErrorHandler, null);
    }

    public void CompleteRewardTutorial () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnRewardTutorialCompleted"
         };

         PlayFabClientAPI.ExecuteCloudScript(request, null, CloudScriptErrorHandler, null);
    }


    public void CompleteChestTutorial () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnChestTutorialCompleted"
         };

         PlayFabClientAPI.ExecuteCloudScript(request, null, CloudScriptErrorHandler, null);
    }


    public void CompleteMysteryBoxTutorial () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnMysteryBoxTutorialCompleted"
         };

         PlayFabClientAPI.ExecuteCloudScript(request, null, CloudScriptErrorHandler, null);
    }

    public void CompleteTwitterTutorial () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnTwitterTutorialCompleted"
         };

         PlayFabClientAPI.ExecuteCloudScript(request, null, CloudScriptErrorHandler, null);
    }

    /// <summary>
    /// Takes no item argument, so the script gets no purchase details from this call.
    /// </summary>
    public void CharacterBought () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnPlayerPurchase"
         };

         PlayFabClientAPI.ExecuteCloudScript(request, null, CloudScriptErrorHandler, null);
    }

    /// <summary>
    /// Only notifies the server; the video ad time stored locally comes from the read-only data at
    /// load.
    /// </summary>
    public void VideoAdSeen () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnVideoAdWatched"
         };
         
         PlayFabClientAPI.ExecuteCloudScript(request, null, CloudScriptErrorHandler, null);
     }

    /// <summary>
    /// The reward is granted only after the server returns both RewardValue and newTweetCoinAmount
    /// in RequestAdRewardResult.
    /// </summary>
    public void RequestAdReward () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnVideoAdRewardRequest"
         };

         PlayFabClientAPI.ExecuteCloudScript(request, RequestAdRewardResult, RequestAdRewardErrorHandler, null);
    }

	/// <summary>
	/// Follows the same two-key rule as the chest handler: both keys must be present before the
	/// balance is set and success fires, and otherwise the failure event fires with a fixed
	/// message.
	/// </summary>
	void RequestAdRewardResult(ExecuteCloudScriptResult result) {
        // Cloud Script returns arbitrary results, so you have to evaluate them one step and one parameter at a time

        CloudScriptLogHandler(result.Logs);
        CloudScriptExecutionErrorHandler(result.Error);

        if (result.FunctionResult != null) {
            JsonObject JsonResult = (JsonObject)result.FunctionResult;

            bool proceed = true;
            object reward;
            if (!JsonResult.TryGetValue("RewardValue", out reward)) {
                proceed = false;
            }

            object newTweetCoinAmount;
            if (!JsonResult.TryGetValue("newTweetCoinAmount", out newTweetCoinAmount)) {
                proceed = false;
            }

            if (proceed) {
                Player.SetTweetCoins(Convert.ToInt32(newTweetCoinAmount));
                if (successfulAdRewardRequestListeners != null) {
                    successfulAdRewardRequestListeners.Invoke(Convert.ToInt32(reward));    
                }
            } else {
                if (failedAdRewardRequestListeners != null) {
                    failedAdRewardRequestListeners.Invoke("There was a problem requesting the reward.");
                }
            }
        } else {
            if (failedAdRewardRequestListeners != null) {
                failedAdRewardRequestListeners.Invoke("There was a problem requesting the reward.");
            }
        }
    }

    void RequestAdRewardErrorHandler(PlayFabError error) {
        if (failedAdRewardRequestListeners != null) {
            failedAdRewardRequestListeners.Invoke("There was a problem requesting the reward.");
        }
    }

    /// <summary>
    /// Calls the OnShareDeath function; its result is handled like the ad reward but is reported
    /// through the share listeners.
    /// </summary>
    public void RequestShareReward () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnShareDeath"
         };

         PlayFabClientAPI.ExecuteCloudScript(request, RequestShareRewardResult, RequestShareRewardErrorHandler, null);
    }

    /// <summary>
    /// Both RewardValue and newTweetCoinAmount are required, and a missing key or null result
    /// raises the share failure event instead.
    /// </summary>
    void RequestShareRewardResult (ExecuteCloudScriptResult result)
    {
        // Cloud Script returns arbitrary results, so you have to evaluate them one step and one parameter at a time

        CloudScriptLogHandler(result.Logs);
        CloudScriptExecutionErrorHandler(result.Error);

        if ( result.FunctionResult != null ) {
            JsonObject JsonResult = (JsonObject)result.FunctionResult;

            bool proceed = true;
            object reward;
            if (!JsonResult.TryGetValue("RewardValue", out reward)) {
                proceed = false;
            }

            object newTweetCoinAmount;
            if (!JsonResult.TryGetValue("newTweetCoinAmount", out newTweetCoinAmount)) {
                proceed = false;
            }

            if (proceed) {
                Player.SetTweetCoins(Convert.ToInt32(newTweetCoinAmount));
                if (successfulShareRewardRequestListeners != null) {
                    successfulShareRewardRequestListeners.Invoke(Convert.ToInt32(reward));    
                }
            } else {
                if (failedShareRewardRequestListeners != null) {
                    failedShareRewardRequestListeners.Invoke("There was a problem requesting the reward.");
                }
            }
        } else {
            if (failedShareRewardRequestListeners != null) {
                failedShareRewardRequestListeners.Invoke("There was a problem requesting the reward.");
            }
        }
    }

    void RequestShareRewardErrorHandler(PlayFabError error) {
        if (failedShareRewardRequestListeners != null) {
            failedShareRewardRequestListeners.Invoke("There was a problem requesting the reward.");
        }
    }

    /// <summary>
    /// Besides coins, OnClaimReward must also return the claim timestamp and wait time so the
    /// client can reschedule the next reward.
    /// </summary>
    public void ClaimReward () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnClaimReward"
         };
         
         PlayFabClientAPI.ExecuteCloudScript(request, ClaimRewardResult, ClaimRewardErrorHandler, null);
    }

    /// <summary>
    /// All four keys must be present; if any is missing, neither the next reward time nor the coin
    /// balance changes.
    /// </summary>
    void ClaimRewardResult (ExecuteCloudScriptResult result)
    {
        // Cloud Script returns arbitrary results, so you have to evaluate them one step and one parameter at a time
        CloudScriptLogHandler(result.Logs);
        CloudScriptExecutionErrorHandler(result.Error);
        if (result.FunctionResult != null) {
            JsonObject JsonResult = (JsonObject)result.FunctionResult;

            bool proceed = true;
            object previousClaimTimestamp;
            if (!JsonResult.TryGetValue(REWARD_PREVIOUS_CLAIM_TIMESTAMP_KEY, out previousClaimTimestamp)) {
                proceed = false;
            }

            object playerWaitTimeUntilNextReward;
            if (!JsonResult.TryGetValue(PLAYER_WAIT_TIME_UNTIL_NEXT_REWARD_KEY, out playerWaitTimeUntilNextReward)) {
                proceed = false;
            }

 
			object reward;
			if (!JsonResult.TryGetValue("RewardValue", out reward)) {
                proceed = false;
            }

            object newTweetCoinAmount;
            if (!JsonResult.TryGetValue("newTweetCoinAmount", out newTweetCoinAmount)) {
                proceed = false;
            }

            if (proceed) {
                // The returned timestamp uses the same epoch milliseconds as the read-only data,
                // so the schedule stays consistent with what the load computed.
                double lastClaimedTimestamp = Convert.ToDouble(previousClaimTimestamp);

                // The wait is in minutes, as in GetUserReadOnlyDataResultHandler; for example, 60
                // minutes becomes 3,600,000 ms.
                double timeUntilNextReward = Convert.ToDouble(playerWaitTimeUntilNextReward) * 60F * 1000F;

                double nextRewardTimestamp = lastClaimedTimestamp + timeUntilNextReward;

                DateTime nextRewardTime = new DateTime(1970, 1, 1, 0 , 0, 0, DateTimeKind.Utc).AddMilliseconds(nextRewardTimestamp);

                Player.SetNextRewardTime(nextRewardTime);
                Player.SetTweetCoins(Convert.ToInt32(newTweetCoinAmount));
                
                if (successfulRewardListeners != null) {
                    successfulRewardListeners.Invoke(Convert.ToInt32(reward));
                }
            } else {
                if (failedRewardListeners != null) {
                    failedRewardListeners.Invoke("There was a problem claiming the reward.");
                }
            }
            
        } else {
            if (failedRewardListeners != null) {
                failedRewardListeners.Invoke("There was a problem claiming the reward.");
            }
        }
    }

    void ClaimRewardErrorHandler(PlayFabError error) {
        if (failedRewardListeners != null) {
            failedRewardListeners.Invoke("There was a problem claiming the reward.");
        }
    }

    /// <summary>
    /// The server picks the chest reward, and ClaimChestResult applies the returned amount and
    /// balance.
    /// </summary>
    public void ClaimChest () {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnClaimChest"
         };
         
         PlayFabClientAPI.ExecuteCloudScript(request, ClaimChestResult, ClaimChestErrorHandler, null);
    }

    /// <summary>
    /// Requires RewardValue and newTweetCoinAmount, and reports any problem through the chest
    /// listeners with a fixed message.
    /// </summary>
    void ClaimChestResult (ExecuteCloudScriptResult result)
    {
        // Cloud Script returns arbitrary results, so you have to evaluate them one step and one parameter at a time
        CloudScriptLogHandler(result.Logs);
        CloudScriptExecutionErrorHandler(result.Error);

        if (result.FunctionResult != null) {
            JsonObject JsonResult = (JsonObject)result.FunctionResult;

            bool proceed = true;
            object reward;
            if (!JsonResult.TryGetValue("RewardValue", out reward)) {
                proceed = false;
            }

            object newTweetCoinAmount;
            if (!JsonResult.TryGetValue("newTweetCoinAmount", out newTweetCoinAmount)) {
                proceed = false;
            }

            if (proceed) {
                Player.SetTweetCoins(Convert.ToInt32(newTweetCoinAmount));
                
                if (successfulChestListeners != null) {
                    successfulChestListeners.Invoke(Convert.ToInt32(reward));
                }
            } else {
                if (failedChestListeners != null) {
                    failedChestListeners.Invoke("There was a problem claiming the reward.");
                }
            }
            
        } else {
            if (failedChestListeners != null) {
                failedChestListeners.Invoke("There was a problem claiming the reward.");
            }
        }
    }

    void ClaimChestErrorHandler(PlayFabError error) {
        if (failedChestListeners != null) {
            failedChestListeners.Invoke("There was a problem claiming the reward.");
        }
    }

    /// <summary>
    /// Callbacks are passed per call rather than through fields, so each restore reports straight
    /// back to its caller.
    /// </summary>
    public void RestorePurchase (string itemId, Action<string> successfulValidationCallback, Action<string, string> failedValidationCallback) {
        ExecuteCloudScriptRequest request = new ExecuteCloudScriptRequest() {
            FunctionName = "OnRestorePurchase",
            FunctionParameter = new { ItemId = itemId }
         };
         
         // Uses inline lambdas rather than named handlers, which lets the callbacks capture itemId
         // and the two caller delegates.
         PlayFabClientAPI.ExecuteCloudScript(request, (result) => {
            if (result.FunctionResult != null) {

                bool continueJSON = true;
                JsonObject JsonResult = (JsonObject)result.FunctionResult;
                object idPurchaseResult;
                if (!JsonResult.TryGetValue("result", out idPurchaseResult)) {
                    continueJSON = false;
                }

                object characterId;
                if (!JsonResult.TryGetValue("itemId", out characterId)) {
                    continueJSON = false;
                }

                // If either the result or itemId key is missing, neither callback runs and the
                // caller gets no answer.
                if ( continueJSON ) {
                    bool purchaseIsValid = Convert.ToBoolean(idPurchaseResult);
                    if (purchaseIsValid) {
                        // The success callback receives the server's itemId, while the failure
                        // callback receives the itemId the caller asked for.
                        successfulValidationCallback.Invoke( characterId as string );
                    } else {
                        failedValidationCallback.Invoke (itemId, "There was a problem restoring the purchase.");
                    }
                }
            } else {
                if (failedValidationCallback != null) {
                    failedValidationCallback.Invoke (itemId, "There was a problem restoring the purchase.");
                }
            }
        }, (error) => {}, null);
     }
    #endregion

    /// <summary>
    /// Passes the handle straight to the auth agent, and this component raises no event of its own
    /// for the result.
    /// </summary>
    public void ConnectWithTwitter(string twitterHandle) {
        authAgent.LinkTwitterCustomID(twitterHandle);
    }

    public void DisconnectFromTwitter() {
        authAgent.DisconnectFromTwitter();
    }

    #region Error Handling and Logger
    /// <summary>
    /// Script log lines are printed only in debug builds, one Debug.LogFormat call per statement,
    /// showing level and message.
    /// </summary>
    void CloudScriptLogHandler(List<LogStatement> logs)
    {
        // An empty list returns early; a null list would throw on Count.
        if (logs.Count == 0) {
            return;
        }

        if (Debug.isDebugBuild) {
            foreach (var log in logs) {
                UnityEngine.Debug.LogFormat("Log level: {0} \n Message: {1}", log.Level, log.Message);
            }
        }
    }

    /// <summary>
    /// A null error means the script ran without throwing. A non-null error is only logged, so
    /// callers keep inspecting FunctionResult afterward.
    /// </summary>
    void CloudScriptExecutionErrorHandler(ScriptExecutionError error)
    {
        if (error == null) {
            return;
        }

        if (Debug.isDebugBuild) {
            UnityEngine.Debug.LogErrorFormat("Error: {0} \n Message: {1} \n StackTrace: {2}", error.Error, error.Message, error.StackTrace);
        }
    }

    /// <summary>
    /// Logs only in debug builds and raises no event, so calls that use it directly fail silently
    /// in release builds.
    /// </summary>
    void CloudScriptErrorHandler(PlayFabError error)
    {
        if (Debug.isDebugBuild) {
            Debug.LogError(String.Format("CloudScript Error: {0}", error.ErrorMessage));
        }

        // Each case only chooses a more specific debug message, and any unlisted code gets just
        // the generic line above.
        switch (error.Error)
        {
            case PlayFabErrorCode.InvalidParams:
                if (Debug.isDebugBuild) {
                    Debug.LogError("CloudScript execution failed due to invalid parameters!");
                }
                break;
            case PlayFabErrorCode.ScriptNotFound:
                if (Debug.isDebugBuild) {
                    Debug.LogError("No Cloudscript with that name!");
                }
                break;
            case PlayFabErrorCode.JavascriptException:
                if (Debug.isDebugBuild) {
                    Debug.LogError("Remote cluodScript throwed an exception!");
                }
                break;
            case PlayFabErrorCode.CloudScriptFunctionArgumentSizeExceeded:
                if (Debug.isDebugBuild) {
                    Debug.LogError("CloudScript Function Argument Size Exceeded");
                }
                break;
            case PlayFabErrorCode.CloudScriptAPIRequestCountExceeded:
                if (Debug.isDebugBuild) {
                    Debug.LogError("Too many CloudScript API requests!");
                }
                break;
            case PlayFabErrorCode.CloudScriptAPIRequestError:
                if (Debug.isDebugBuild) {
                    Debug.LogError("CloudScript API Request Error");
                }
                break;
            case PlayFabErrorCode.CloudScriptHTTPRequestError:
                if (Debug.isDebugBuild) {
                    Debug.LogError("CloudScript HTTP Request Error");
                }
                break;
            default:
                break;
        }
    }
    #endregion     
}
