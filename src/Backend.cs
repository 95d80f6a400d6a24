/*
 * Acts as a static facade that the rest of the game calls for game-server, Twitter, store, ad and
 * social features, and relays each subsystem's results back through public static Action fields.
 * Awake caches the sibling components into static fields, OnEnable subscribes private static
 * handlers to their events, and OnDisable removes the same handlers. Initialize starts the
 * game-server login, and only its success marks the class connected and then initializes Twitter
 * and in-app purchasing. Purchases started with BuyCharacter and the video ads carry shared static
 * flags (manualBuying, muted) from the request to the event that ends it; those flags decide
 * whether a spinner is hidden, an error dialog is shown or audio is turned back on.
 */
using System;
using System.Collections.ObjectModel;
using UnityEngine;
using Fabric.Twitter;
using SweetMeat;
using UnityEngine.Events;
using SweetMeat.IAP;

namespace SweetMeat
{
/// <summary>
/// RequireComponent guarantees only PlayFabBackend and TwitterBackend. MoPubBackend, IAPurchaser
/// and SocialBackend must also be on this GameObject, or GetComponent in Awake returns null and the
/// first subscription in OnEnable throws a NullReferenceException.
/// </summary>
[RequireComponent(typeof(PlayFabBackend))]
[RequireComponent(typeof(TwitterBackend))]
public class Backend : MonoBehaviour {

    # region members

    /// <summary>
    /// These component references are static but are filled by an instance's Awake. The static API
    /// therefore works only after a Backend has awoken, and a second Backend that awakes later
    /// replaces them with its own components.
    /// </summary>
    private static PlayFabBackend playFabBackend;
    private static TwitterBackend twitterBackend;
    private static MoPubBackend adBackend;
    private static IAPurchaser storeBackend;
    private static SocialBackend social;
    /// <summary>
    /// Set only by the game-server connection callbacks. It starts false and becomes true after
    /// SuccessfulPlayFabConnection.
    /// </summary>
    private static bool connected;

    public static bool IsConnected {
        get { return connected; }
    }

    public static bool IsSocialLoggedIn {
        get {return social.IsAuthenticated; }
    }

    /// <summary>
    /// Every public listener field is a multicast delegate that stays null until something
    /// subscribes. For that reason each forwarding handler below checks for null before invoking.
    /// </summary>
    public static Action successfulConnectionListeners;
    public static Action failedConnectionListeners;
    public static Action<string> successfulPurchaseListeners;
    public static Action<string, string> failedPurchaseListeners;
    public static Action canceledPurchaseListeners;
    public static Action<int> successfulAdRewardRequestListeners;
    public static Action<string> failedAdRewardRequestListeners;
    public static Action<int> successfulShareRewardRequestListeners;
    public static Action<string> failedShareRewardRequestListeners;
    public static Action<int> successfulCoinBoxListeners;
    public static Action<string> failedCoinBoxListeners;
    public static Action<int> successfulChestListeners;
    public static Action<string> failedChestListeners;
    public static Action<string> successfulMysteryBoxListeners;
    public static Action<string> failedMysteryBoxListeners;
    public static Action<string> failedDailyMissionListeners;
    public static Action<int> successfulDailyMissionListeners;
    public static Action closedAdrenalineShotVideoListeners;
    public static Action failedAdrenalineShotVideoListeners;
    public static Action closedChestVideoListeners;
    public static Action failedChestVideoListeners;
    public static Action closedRewardedVideoListeners;
    public static Action failedRewardedVideoListeners;
    public static Action dismissedEndScreenInterstitialListeners;
    public static Action twitterSuccessfulConnectionListeners;
    public static Action twitterFailedConnectionListeners;
    public static Action twitterDisconnectionListeners;
    public static Action<Tweet> pushedTweetsListeners;
    public static Action<Tweet> updatedTweetsListeners;
    public static Action successfulSocialLoginListeners;
    public static Action failedSocialLoginListeners;

    public static string TwitterHandler {
        get { return twitterBackend.UserHandler; }
    }

    /// <summary>
    /// True only between a BuyCharacter call and the next store outcome event. Purchase events that
    /// arrive without a BuyCharacter call skip the spinner and dialog handling and only notify
    /// listeners.
    /// </summary>
    private static bool manualBuying;
    /// <summary>
    /// Records whether this class itself turned audio off for a video ad, so the close or fail
    /// handler turns audio back on only in that case. The one flag is shared by all three video ad
    /// kinds.
    /// </summary>
    private static bool muted;

    # endregion

    # region inits

    /// <summary>
    /// Unity calls Awake before OnEnable, so these references are in place before OnEnable
    /// subscribes to their events.
    /// </summary>
    private void Awake() {
        playFabBackend = GetComponent<PlayFabBackend>();
        twitterBackend = GetComponent<TwitterBackend>();
        adBackend = GetComponent<MoPubBackend>();
        storeBackend = GetComponent<IAPurchaser>();
        social = GetComponent<SocialBackend>();
    }

    /// <summary>
    /// Each += here has a matching -= in OnDisable. The handlers are static methods, so disabling
    /// and re-enabling the component leaves exactly one subscription per event instead of
    /// delivering each event twice.
    /// </summary>
    private void OnEnable() {
        playFabBackend.successfulConnectionListeners += SuccessfulPlayFabConnection;
        playFabBackend.failedConnectionListeners += FailedPlayFabConnection;

        playFabBackend.successfulAdRewardRequestListeners += SuccessfulAdRewardRequest;
        playFabBackend.failedAdRewardRequestListeners += FailedAdRewardRequest;
        playFabBackend.successfulShareRewardRequestListeners += SuccessfulShareRewardRequest;
        playFabBackend.failedShareRewardRequestListeners += FailedShareRewardRequest;
        playFabBackend.successfulRewardListeners += SuccessfulCoinBox;
        playFabBackend.failedRewardListeners += FailedCoinBox;
        playFabBackend.successfulChestListeners += SuccessfulChest;
        playFabBackend.failedChestListeners += FailedChest;
        playFabBackend.successfulDailyMissionRewardListeners += SuccessfulDailyMission;
        playFabBackend.failedDailyMissionRewardListeners += FailedDailyMission;
        playFabBackend.successfulMysteryBoxListeners += SuccessfulMysteryBox;
        playFabBackend.failedMysteryBoxListeners += FailedMysteryBox;

        storeBackend.OnValidatedPurchase += SuccessfulPurchase;
        storeBackend.OnInvalidPurchase += InvalidPurchase;
        storeBackend.OnPurchaseFailure += FailedPurchase;
        storeBackend.OnPurchaseCancelation += CanceledPurchase;

        adBackend.seenAdrenalineShotVideoListeners += SeenAdrenalineShotVideo;
        adBackend.failedAdrenalineShotVideoListeners += FailedAdrenalineShotVideo;
        adBackend.seenRewardVideoListeners += SeenRewardedVideo;
        adBackend.failedRewardVideoListeners += FailedRewardedVideo;
        adBackend.seenEndScreenInterstitialListeners += SeenEndScreenInterstitial;
        // These two lines put second handlers on the same reward-video events as the two lines
        // above. Each reward-video close or failure therefore reaches both the rewarded-video and
        // the chest-video listener sets.
        adBackend.seenRewardVideoListeners += SeenChestVideo;
        adBackend.failedRewardVideoListeners += FailedChestVideo;

        twitterBackend.pushedTweetsListeners += PushedTweet;
        twitterBackend.updatedTweetsListeners += UpdatedTweet;

        social.AuthenticateSuccess += SuccessfulSocialLogin;
        social.AuthenticateFailed += FailedSocialLogin;
    }


    /// <summary>
    /// This must stay a mirror of OnEnable. Any event added there without a removal here keeps
    /// firing into Backend after the component is disabled.
    /// </summary>
    private void OnDisable() {
        playFabBackend.successfulConnectionListeners -= SuccessfulPlayFabConnection;
        playFabBackend.failedConnectionListeners -= FailedPlayFabConnection;

        playFabBackend.successfulAdRewardRequestListeners -= SuccessfulAdRewardRequest;
        playFabBackend.failedAdRewardRequestListeners -= FailedAdRewardRequest;
        playFabBackend.successfulShareRewardRequestListeners -= SuccessfulShareRewardRequest;
        playFabBackend.failedShareRewardRequestListeners -= FailedShareRewardRequest;
        playFabBackend.successfulRewardListeners -= SuccessfulCoinBox;
        playFabBackend.failedRewardListeners -= FailedCoinBox;
        playFabBackend.successfulChestListeners -= SuccessfulChest;
        playFabBackend.failedChestListeners -= FailedChest;
        playFabBackend.successfulDailyMissionRewardListeners -= SuccessfulDailyMission;
        playFabBackend.failedDailyMissionRewardListeners -= FailedDailyMission;
        playFabBackend.successfulMysteryBoxListeners -= SuccessfulMysteryBox;
        playFabBackend.failedMysteryBoxListeners -= FailedMysteryBox;

        storeBackend.OnValidatedPurchase -= SuccessfulPurchase;
        storeBackend.OnInvalidPurchase -= InvalidPurchase;
        storeBackend.OnPurchaseFailure -= FailedPurchase;
        storeBackend.OnPurchaseCancelation -= CanceledPurchase;

        adBackend.seenAdrenalineShotVideoListeners -= SeenAdrenalineShotVideo;
        adBackend.failedAdrenalineShotVideoListeners -= FailedAdrenalineShotVideo;
        adBackend.seenRewardVideoListeners -= SeenRewardedVideo;
        adBackend.failedRewardVideoListeners -= FailedRewardedVideo;
        adBackend.seenEndScreenInterstitialListeners -= SeenEndScreenInterstitial;
        adBackend.seenRewardVideoListeners -= SeenChestVideo;
        adBackend.failedRewardVideoListeners -= FailedChestVideo;

        twitterBackend.pushedTweetsListeners -= PushedTweet;
        twitterBackend.updatedTweetsListeners -= UpdatedTweet;

        social.AuthenticateSuccess -= SuccessfulSocialLogin;
        social.AuthenticateFailed -= FailedSocialLogin;
    }

    /// <summary>
    /// Relays each tweet from TwitterBackend unchanged to the game's subscribers; UpdatedTweet does
    /// the same for updated tweets.
    /// </summary>
    private static void PushedTweet(Tweet tweet) {
        if(pushedTweetsListeners != null) {
            pushedTweetsListeners(tweet);
        }
    }

    private static void UpdatedTweet(Tweet tweet) {
        if(updatedTweetsListeners != null) {
            updatedTweetsListeners(tweet);
        }
    }

    /// <summary>
    /// Returns TwitterBackend's feed as a ReadOnlyCollection, so callers can read the feed but
    /// cannot add or remove tweets through it.
    /// </summary>
    public static ReadOnlyCollection<Tweet> GetTweetsFeed() {
        return twitterBackend.GetFeed();
    }

    # endregion

    # region connection

    /// <summary>
    /// Runs when the game-server authentication started by Initialize succeeds. Twitter and
    /// purchasing are started only from here, so their events cannot arrive before a server
    /// connection exists.
    /// </summary>
    private static void SuccessfulPlayFabConnection() {
        connected = true;
        // Twitter is initialized first, then purchasing, and game listeners are notified only
        // after both calls return.
        twitterBackend.Initialize();
        storeBackend.InitializePurchasing();

        if(successfulConnectionListeners != null) {
            successfulConnectionListeners();
        }
    }

    /// <summary>
    /// A failed connection resets the flag and starts neither Twitter nor purchasing. A later
    /// successful connection event still runs the full initialization above.
    /// </summary>
    private static void FailedPlayFabConnection() {
        connected = false;

        if(failedConnectionListeners != null) {
            failedConnectionListeners();
        }
    }

    private static void SuccessfulSocialLogin() {
        if(successfulSocialLoginListeners != null) {
            successfulSocialLoginListeners();
        }
    }

    private static void FailedSocialLogin() {
        if(failedSocialLoginListeners != null) {
            failedSocialLoginListeners();
        }
    }

    #endregion

    # region backend api

    /// <summary>
    /// Starts the game-server login, which finishes through SuccessfulPlayFabConnection or
    /// FailedPlayFabConnection, and may also start the platform social login.
    /// </summary>
    public static void Initialize() {
        playFabBackend.AuthenticateUser();
        // Social login runs when the "SocialPrompted" key has never been stored (for example, on
        // first launch) or is stored as 1. A stored 0 or any other value skips it until
        // LoginToSocial is called directly.
        if(!PlayerPrefs.HasKey("SocialPrompted") || PlayerPrefs.GetInt("SocialPrompted") == 1) {
            LoginToSocial();
        }
    }

    public static void LoginToSocial() {
        social.Authenticate();
    }

    public static void ShowAchievementsUI() {
        social.ShowAchievementsUI();
    }

    public static void ShowScoreUI(string id = "") {
        social.ShowScoreUI(id);
    }

    public static void DispatchAchievement(string id) {
        social.DispatchAchievement(id);
    }

    public static void IncrementAchievement(string id, double value) {
        social.IncrementAchievement(id, value);
    }

    public static void SubmitScore(int value, string id) {
        social.SubmitScore(value, id);
    }
        
    /// <summary>
    /// The request methods below only start game-server calls. Their results come back later
    /// through the handlers in the playfab backend region and then through the matching public
    /// listener fields.
    /// </summary>
    public static void RequestAdReward() {
        playFabBackend.RequestAdReward();
    }

    public static void RequestShareReward() {
        playFabBackend.RequestShareReward();
    }

    /// <summary>
    /// Coin boxes map to the game server's generic reward calls. ClaimReward is answered by
    /// successfulRewardListeners and failedRewardListeners, which OnEnable routes to
    /// SuccessfulCoinBox and FailedCoinBox.
    /// </summary>
    public static void ClaimCoinBox() {
        playFabBackend.ClaimReward();
    }

    public static void ClaimChest() {
        playFabBackend.ClaimChest();
    }

    public static void ClaimDailyMissionReward() {
        playFabBackend.ClaimDailyMissionReward();
    }

    /// <summary>
    /// Calls BuyMisteryBox on the game server. The character handler or the failure reason returns
    /// through SuccessfulMysteryBox or FailedMysteryBox.
    /// </summary>
    public static void ClaimMysteryBox() {
        playFabBackend.BuyMisteryBox();
    }

    /// <summary>
    /// Forwards the end-of-run totals to the game server unchanged, without checking them.
    /// </summary>
    public static void PushGameResult(int tweetCoinsCollected, float distanceTraveled) {
        playFabBackend.PushGameResult(tweetCoinsCollected, distanceTraveled);
    }

    public static void IncrementDailyMission(string id, int value) {
        playFabBackend.IncrementDailyMission(id, value);
    }

    # endregion

    # region twitter api

    public static void ConnectWithTwitter(string twitterHandle) {
        playFabBackend.ConnectWithTwitter(twitterHandle);
    }

    /// <summary>
    /// Shows the spinner before authentication starts. Exactly one of LinkTwitterAndPlayFabAccounts
    /// or FailedTwitterLogin is expected to hide it.
    /// </summary>
    public static void LoginWithTwitter() {
        Dialogs.ShowGears(0.4f);
        // These handlers are added for a single login attempt. Both paths remove them again, so
        // repeated calls to LoginWithTwitter do not stack duplicate links to the game
        // server account.
        twitterBackend.successfulLoginListeners += LinkTwitterAndPlayFabAccounts;
        twitterBackend.failedLoginListeners += FailedTwitterLogin;
        twitterBackend.AuthenticateUser();
    }

    /// <summary>
    /// On a successful Twitter login, links the game-server account to the session's user name and
    /// then notifies twitterSuccessfulConnectionListeners.
    /// </summary>
    private static void LinkTwitterAndPlayFabAccounts(TwitterSession session) {
        Dialogs.HideGears(0.25f);
        // Both one-shot handlers are removed, not only this one, so a later failure event from the
        // finished attempt cannot run FailedTwitterLogin.
        twitterBackend.successfulLoginListeners -= LinkTwitterAndPlayFabAccounts;
        twitterBackend.failedLoginListeners -= FailedTwitterLogin;
        // Passes the same user name that a manual ConnectWithTwitter call would pass, so both
        // paths link the account the same way.
        playFabBackend.ConnectWithTwitter(session.userName);
        if(twitterSuccessfulConnectionListeners != null) {
            twitterSuccessfulConnectionListeners();
        }
    }

    /// <summary>
    /// Handles a failed attempt. It hides the spinner, removes both one-shot handlers, shows a
    /// localized error dialog whose button only closes the dialog, and notifies
    /// twitterFailedConnectionListeners.
    /// </summary>
    private static void FailedTwitterLogin(ApiError error) {
        // Only the error code is logged here; the user sees the localized message instead.
        Debug.Log("Twitter login error: " + error.code);
        Dialogs.HideGears(0.25f);
        twitterBackend.successfulLoginListeners -= LinkTwitterAndPlayFabAccounts;
        twitterBackend.failedLoginListeners -= FailedTwitterLogin;
        Dialogs.ShowError(I18N.Dialogs.Get("twitterLoginError", I18NBundle.CaseType.FIRST_LETTER_UPPER), I18N.Dialogs.Get("ok", I18NBundle.CaseType.ALL_UPPER), 
            delegate {
                Dialogs.CloseDialog(0.4f);
            });
        if(twitterFailedConnectionListeners != null) {
            twitterFailedConnectionListeners();
        }
    }

    /// <summary>
    /// Logs out of Twitter, then forgets the stored custom ID, then notifies listeners.
    /// </summary>
    public static void DisconnectFromTwitter() {
        // Listeners are notified after both the Twitter logout and the game-server disconnect
        // calls return.
        twitterBackend.LogOut();
        playFabBackend.DisconnectFromTwitter();

        if(twitterDisconnectionListeners != null) {
            twitterDisconnectionListeners();
        }
    }

    public static void ForceTweetsFetch() {
        twitterBackend.ForceFetch();
    }

    public static Tweet PopTweet() {
        return twitterBackend.PopTweet();
    }

    public static Tweet PeekTweet() {
        return twitterBackend.PeekTweet();
    }

    /// <summary>
    /// Records the share in analytics before the Twitter composer opens, so the event is logged
    /// even if the user does not post.
    /// </summary>
    public static void ComposeAppCard() {
        AnalyticsBackend.SharedDeath();
        twitterBackend.ComposeAppCard();
    }

    # endregion

    # region iap

    /// <summary>
    /// Marks the purchase as user-initiated and shows the spinner. Exactly one of the four store
    /// outcome handlers below hides the spinner and resets the flag.
    /// </summary>
    public static void BuyCharacter(string handler) {
        // Must be set before BuyNonConsumable, because a store could report the outcome before the
        // call returns.
        manualBuying = true;
        Dialogs.ShowGears(0.4f);
        storeBackend.BuyNonConsumable(handler);
    }

    public static void RestartTutorials() {
        playFabBackend.RestartTutorials();
    }

    public static void CharacterBought() {
        playFabBackend.CharacterBought();
    }

    /// <summary>
    /// Records the time locally on Player and also reports the view to the game server. UtcNow
    /// keeps the stored time independent of the device's time zone.
    /// </summary>
    public static void VideoAdSeen() {
        Player.SetLastVideoAdSeenTime(DateTime.UtcNow);
        playFabBackend.VideoAdSeen();
    }

    public static void CompleteRunningTutorial() {
        playFabBackend.CompleteRunningTutorial();
    }

    public static void CompleteCoinBoxTutorial() {
        playFabBackend.CompleteRewardTutorial();
    }

    public static void CompleteChestTutorial() {
        playFabBackend.CompleteChestTutorial();
    }

    public static void CompleteMysteryBoxTutorial() {
        playFabBackend.CompleteMysteryBoxTutorial();
    }
    
    public static void CompleteTwitterTutorial() {
        playFabBackend.CompleteTwitterTutorial();
    }

    public static void RestoreiOSPurchases() {

    }

    /// <summary>
    /// The callbacks go straight to the game server call and are not routed through Backend's
    /// listener fields. The caller receives the restoration result directly.
    /// </summary>
    public static void GrantItemOnRestorePurchase(string itemId, Action<string> successfulRestorationCallback, Action<string, string> failedRestorationCallback) {
        playFabBackend.RestorePurchase(itemId, successfulRestorationCallback, failedRestorationCallback);
    }

    public static void DisablePurchaseRestoration() {
        storeBackend.DisablePurchaseRestoration();
    }

    # endregion

    #region playfab backend

    private static void SuccessfulAdRewardRequest(int reward) {
        if(successfulAdRewardRequestListeners != null) {
            successfulAdRewardRequestListeners(reward);
        }
    }

    private static void FailedAdRewardRequest(string reason) {
        if(failedAdRewardRequestListeners != null) {
            failedAdRewardRequestListeners(reason);
        }
    }

    private static void SuccessfulShareRewardRequest(int reward) {
        if(successfulShareRewardRequestListeners != null) {
            successfulShareRewardRequestListeners(reward);
        }
    }

    private static void FailedShareRewardRequest(string reason) {
        if(failedShareRewardRequestListeners != null) {
            failedShareRewardRequestListeners(reason);
        }
    }

    private static void SuccessfulCoinBox(int reward) {
        if(successfulCoinBoxListeners != null) {
            successfulCoinBoxListeners(reward);
        }
    }

    private static void FailedCoinBox(string reason) {
        if(failedCoinBoxListeners != null) {
            failedCoinBoxListeners(reason);
        }
    }

    private static void SuccessfulChest(int reward) {
        if(successfulChestListeners != null) {
            successfulChestListeners(reward);
        }
    }

    private static void FailedChest(string reason) {
        if(failedChestListeners != null) {
            failedChestListeners(reason);
        }
    }

    private static void SuccessfulDailyMission(int reward) {
        if(successfulDailyMissionListeners != null) {
            successfulDailyMissionListeners(reward);
        }
    }

    private static void FailedDailyMission(string reason) {
        if(failedDailyMissionListeners != null) {
            failedDailyMissionListeners(reason);
        }
    }

    private static void SuccessfulMysteryBox(string characterHandler) {
        if(successfulMysteryBoxListeners != null) {
            successfulMysteryBoxListeners(characterHandler);
        }
    }

    private static void FailedMysteryBox(string reason) {
        if(failedMysteryBoxListeners != null) {
            failedMysteryBoxListeners(reason);
        }
    }

    #endregion

    #region store backend

    /// <summary>
    /// For a user-initiated purchase, hides the spinner and reports the bought character to the
    /// game server before the game listeners hear about the item.
    /// </summary>
    private static void SuccessfulPurchase(string itemId) {
        // Purchases that arrive without BuyCharacter skip the CharacterBought report and only
        // reach successfulPurchaseListeners.
        if(manualBuying) {
            Dialogs.HideGears(0.25f);
            CharacterBought();
        }
        // Reset on every outcome, so a later purchase event not started by BuyCharacter is not
        // treated as manual.
        manualBuying = false;
        
        if(successfulPurchaseListeners != null) {
            successfulPurchaseListeners(itemId);
        }
    }

    /// <summary>
    /// A purchase the store flags as invalid is shown to a user-initiated buyer as a generic
    /// "temporarily unavailable" dialog. Listeners still receive the item id and the reason.
    /// </summary>
    private static void InvalidPurchase(string itemId, string reason) {
        if(manualBuying) {
            Dialogs.HideGears(0.25f);
            Dialogs.ShowError(I18N.Dialogs.Get("temporaryUnavailable", I18NBundle.CaseType.FIRST_LETTER_UPPER), I18N.Dialogs.Get("tryLater", I18NBundle.CaseType.ALL_UPPER), 
                delegate {
                    Dialogs.CloseDialog(0.4f);
                });
        }
        manualBuying = false;

        if(failedPurchaseListeners != null) {
            failedPurchaseListeners(itemId, reason);
        }
    }

    /// <summary>
    /// The store failure event carries only a message, so this handler shares the
    /// failedPurchaseListeners signature with InvalidPurchase.
    /// </summary>
    private static void FailedPurchase(string s) {
        if(manualBuying) {
            Dialogs.HideGears(0.25f);
            Dialogs.ShowError(I18N.Dialogs.Get("temporaryUnavailable", I18NBundle.CaseType.FIRST_LETTER_UPPER), I18N.Dialogs.Get("tryLater", I18NBundle.CaseType.ALL_UPPER), 
                delegate {
                    Dialogs.CloseDialog(0.4f);
                });
        }
        manualBuying = false;
        
        if(failedPurchaseListeners != null) {
            // The item id is null here, so failedPurchaseListeners subscribers must accept a null
            // first argument.
            failedPurchaseListeners(null, s);
        }
    }

    /// <summary>
    /// A cancellation only hides the spinner and shows no dialog, unlike the two failure paths
    /// above.
    /// </summary>
    private static void CanceledPurchase() {
        if(manualBuying) {
            Dialogs.HideGears(0.25f);
        }
        manualBuying = false;

        if(canceledPurchaseListeners != null) {
            canceledPurchaseListeners();
        }
    }

    #endregion

    # region ad backend

    /// <summary>
    /// The three video-ad show methods follow the same pattern. Each turns audio off when it is on,
    /// remembers that in muted, and its seen or failed handler turns audio back on.
    /// </summary>
    public static void ShowAdrenalineShotVideoAd() {
        // Cleared first so that a flag left over from an earlier ad cannot restore audio that the
        // player had muted. For example, if AudioSnapshots.Muted is already true, muted stays
        // false and audio stays off after the ad.
        muted = false;
        // The two arguments to TurnOff and TurnOn are passed as they stand; off uses 0f and on
        // uses 1f.
        if(!AudioSnapshots.Muted) {
            AudioSnapshots.TurnOff(0f, false);
            muted = true;
        }
        adBackend.ShowAdrenalineShotVideoAd();
    }

    public static bool IsAdrenalineShotVideoReady() {
        return adBackend.AdrenalineShotVideoReady;
    }

    /// <summary>
    /// Restores audio only when ShowAdrenalineShotVideoAd turned it off, then notifies
    /// closedAdrenalineShotVideoListeners. The failure handler below takes the same steps for
    /// failedAdrenalineShotVideoListeners.
    /// </summary>
    private static void SeenAdrenalineShotVideo(string adUnitId) {
        if(muted) {
            AudioSnapshots.TurnOn(1f, false);
        }
        if(closedAdrenalineShotVideoListeners != null) {
            closedAdrenalineShotVideoListeners();
        }
    }

    private static void FailedAdrenalineShotVideo(string adUnitId) {
        if(muted) {
            AudioSnapshots.TurnOn(1f, false);
        }
        if(failedAdrenalineShotVideoListeners != null) {
            failedAdrenalineShotVideoListeners();
        }
    }

    /// <summary>
    /// Same muting steps as ShowAdrenalineShotVideoAd, but for the chest video.
    /// </summary>
    public static void ShowChestVideoAd() {
        muted = false;
        if(!AudioSnapshots.Muted) {
            AudioSnapshots.TurnOff(0f, false);
            muted = true;
        }
        adBackend.ShowChestVideoAd();
    }

    public static bool IsChestVideoReady() {
        return adBackend.ChestVideoReady;
    }

    /// <summary>
    /// Subscribed to the reward-video events rather than to separate chest-video events. It runs
    /// together with SeenRewardedVideo, and only the first of the two handlers to run sees muted as
    /// true.
    /// </summary>
    private static void SeenChestVideo(string adUnitId) {
        if(muted) {
            AudioSnapshots.TurnOn(1f, false);
        }
        if(closedChestVideoListeners != null) {
            closedChestVideoListeners();
        }
    }

    private static void FailedChestVideo(string adUnitId) {
        if(muted) {
            AudioSnapshots.TurnOn(1f, false);
        }
        if(failedChestVideoListeners != null) {
            failedChestVideoListeners();
        }
    }



    /// <summary>
    /// Same muting steps as the other two video ads, applied to the rewarded video.
    /// </summary>
    public static void ShowRewardedVideoAd() {
        muted = false;
        if(!AudioSnapshots.Muted) {
            AudioSnapshots.TurnOff(0f, false);
            muted = true;
        }
        adBackend.ShowRewardedVideoAd();
    }

    public static bool IsRewardedVideoReady() {
        return adBackend.RewardedVideoReady;
    }

    /// <summary>
    /// Turns audio back on only when ShowRewardedVideoAd muted it, then notifies
    /// closedRewardedVideoListeners. FailedRewardedVideo below mirrors this for the failure
    /// listeners.
    /// </summary>
    private static void SeenRewardedVideo(string adUnitId) {
        if(muted) {
            AudioSnapshots.TurnOn( 1f, false);
        }
        if(closedRewardedVideoListeners != null) {
            closedRewardedVideoListeners();
        }
    }

    private static void FailedRewardedVideo(string adUnitId) {
        if(muted) {
            AudioSnapshots.TurnOn(1f, false );
        }
        if(failedRewardedVideoListeners != null) {
            failedRewardedVideoListeners();
        }
    }

    public static bool IsEndScreenInterstitialReady() {
        return adBackend.EndScreenInterstitialReady;
    }

    /// <summary>
    /// Unlike the video ads, the interstitial is shown without touching audio, so its dismissal
    /// handler has nothing to restore.
    /// </summary>
    public static void ShowEndScreenInterstitial() {
        adBackend.ShowEndscreenInterstitialAd();
    }

    /// <summary>
    /// The ad unit id is not used. Any dismissal of the end-screen interstitial notifies
    /// dismissedEndScreenInterstitialListeners.
    /// </summary>
    private static void SeenEndScreenInterstitial(string adUnitId) {
        if(dismissedEndScreenInterstitialListeners != null) {
            dismissedEndScreenInterstitialListeners();
        }
    }

    #endregion

}
}
