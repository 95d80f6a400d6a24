/*
 * Serves rewarded videos and an end-screen interstitial through one Unity component, choosing each
 * ad unit by whether the screen diagonal marks the device as a phone or a tablet. Awake builds the
 * mediation settings, the form factor and the ad-unit tables, constructs both state machines,
 * reports the app open and loads plugins. OnEnable then hooks the machines' events, Start requests
 * the first ads, and Update ticks both machines every frame. The adrenaline-shot, chest and
 * rewarded-video paths share the single rewarded machine, so one seen or failed result from it is
 * raised on all three matching public events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PlayFab;

/// <summary>
/// MoPub back-end.
/// Encapsulates a MoPub Rewarded-Video_Ad FSM, by forwarding its public API.
/// During Awake-time, mediation-settings are converted into the format needed by the FSM (List of "MoPubMediationSetting" objects)
/// </summary>
public class MoPubBackend : MonoBehaviour {

/////////////////////////////
// PUBLIC API
/////////////////////////////

	//Callback events
	public Action<string> seenRewardVideoListeners;
    public Action<string> failedRewardVideoListeners;
	public Action<string> seenAdrenalineShotVideoListeners;
    public Action<string> failedAdrenalineShotVideoListeners;
	public Action<string> seenEndScreenInterstitialListeners;
	public Action<string> seenChestVideoListeners;
	public Action<string> failedChestVideoListeners;


	/// <summary>
	/// You can use this method to check if a rewarded video is
	/// loaded and ready to be presented.
	/// </summary>
	public bool AdrenalineShotVideoReady {
		get {
			return this.adrenalineShotVideoFSM.IsReady();
		}
	}
	/// <summary>
	/// ChestVideoReady and RewardedVideoReady read the same rewarded machine as
	/// AdrenalineShotVideoReady, so all three are true or false together.
	/// </summary>
	public bool ChestVideoReady {
		get {
			return this.adrenalineShotVideoFSM.IsReady();
		}
	}
	public bool RewardedVideoReady {
		get {
			return this.adrenalineShotVideoFSM.IsReady();
		}
	}
	public bool EndScreenInterstitialReady {
		get {
			return this.endScreenInterstitialFSM.IsReady();
		}
	}

/////////////////////////////
// PRIVATE API
/////////////////////////////
	 
	/////////////////////////////
	// TYPE DECLARATIONS
	/////////////////////////////

	private enum DeviceFormFactor {Tablet, Phone};

	/////////////////////////////
	// FIELD DECLARATIONS
	/////////////////////////////

	private DeviceFormFactor formFactor;
	// Ad-Units for each device-type and ad-type
	private Dictionary<DeviceFormFactor, string> adrenalineShotAdUnitIds;
	private Dictionary<DeviceFormFactor, string> endScreenInterstitialAdUnitIds;
	
	// Mediation settings
	private List<MoPubMediationSetting> mediationSettings;
	
	// Underlying FSMs
	private RewardedVideoAdFSM adrenalineShotVideoFSM;		
	private InterstitialAdFSM endScreenInterstitialFSM;


	/////////////////////////////
	// MONOBEHAVIOUR METHODS
	/////////////////////////////
	
	void Awake() {
		// Order matters here. The ad-unit tables and formFactor must be set before the lookups
		// below. Both machines must also exist before OnEnable subscribes to them, and Unity runs
		// OnEnable right after Awake on an active object.
		GetMediationSettings();
        GetFormFactor();
        SetupAdrenalineShotVideoAdUnitId();
        SetupRewardedVideoAdUnitId();
        SetupChestVideoAdUnitId();
        SetupEndScreenInterstitialAdUnitId();
		// Each lookup picks one entry by formFactor. Both tables hold Phone and Tablet keys, so
		// the indexer always finds a match.
		this.adrenalineShotVideoFSM = new RewardedVideoAdFSM(adrenalineShotAdUnitIds[formFactor], mediationSettings);
		this.endScreenInterstitialFSM = new InterstitialAdFSM(endScreenInterstitialAdUnitIds[formFactor]);
        ReportAplicationOpen();
        MoPub.loadRewardedVideoPluginsForAdUnits (new string[] { adrenalineShotAdUnitIds[formFactor] });
        MoPub.loadInterstitialPluginsForAdUnits (new string[] { endScreenInterstitialAdUnitIds[formFactor] });
        InitializeRewardedVideo();
	}

	void OnEnable() {
		// The three handlers on each shared event run in subscription order: adrenaline shot,
		// chest, then rewarded video. One finished video therefore notifies the listeners of all
		// three public events.
		adrenalineShotVideoFSM.seenRewardVideoListeners += OnAdrenalineShotVideoSeen;
        adrenalineShotVideoFSM.failedRewardVideoListeners += OnAdrenalineShotVideoFailed;
		adrenalineShotVideoFSM.seenRewardVideoListeners += OnChestVideoSeen;
        adrenalineShotVideoFSM.failedRewardVideoListeners += OnChestVideoFailed;
		adrenalineShotVideoFSM.seenRewardVideoListeners += OnRewardedVideoSeen;
        adrenalineShotVideoFSM.failedRewardVideoListeners += OnRewardedVideoFailed;
		endScreenInterstitialFSM.seenInterstitialListeners += OnEndscreenInterstitialAdSeen;
	}

	void OnDisable() {
		// This must remove exactly what OnEnable added. Otherwise a later re-enable would
		// subscribe the handlers a second time and every result would be raised twice.
		adrenalineShotVideoFSM.seenRewardVideoListeners -= OnAdrenalineShotVideoSeen;
        adrenalineShotVideoFSM.failedRewardVideoListeners -= OnAdrenalineShotVideoFailed;
		adrenalineShotVideoFSM.seenRewardVideoListeners -= OnChestVideoSeen;
        adrenalineShotVideoFSM.failedRewardVideoListeners -= OnChestVideoFailed;
		adrenalineShotVideoFSM.seenRewardVideoListeners -= OnRewardedVideoSeen;
        adrenalineShotVideoFSM.failedRewardVideoListeners -= OnRewardedVideoFailed;
		endScreenInterstitialFSM.seenInterstitialListeners -= OnEndscreenInterstitialAdSeen;
	}
	
	// Initial request
	void Start()  { 
		adrenalineShotVideoFSM.RequestRewardedVideo();
		endScreenInterstitialFSM.RequestInterstitial();
	}

	private void GetMediationSettings() {
		// A fresh list is built on each call. AdColony gets both of its dialogs turned off, and
		// Chartboost gets the device identifier as its custom id.
		mediationSettings = new List<MoPubMediationSetting>();
        MoPubMediationSetting adColonyMediationSetting = new MoPubMediationSetting("AdColony");
        adColonyMediationSetting.Add("withConfirmationDialog", false);
        adColonyMediationSetting.Add("withResultsDialog", false);
        MoPubMediationSetting chartBoostMediationSetting = new MoPubMediationSetting("Chartboost");
        //PlayFab's Device Unqiue Identifier is the PhoneOS determined Identifier
        chartBoostMediationSetting.Add("customId", PlayFabSettings.DeviceUniqueIdentifier);
		mediationSettings.Add(adColonyMediationSetting);
        mediationSettings.Add(chartBoostMediationSetting);
	}

	private void GetFormFactor() {
		float physicalScreenSize = GetPhysicalScreenSize ();
		// The threshold is 7 inches of diagonal. For example, 1080x1920 at 420 dpi gives about
		// 2203 / 420 ≈ 5.2 inches and counts as a phone, while 1536x2048 at 264 dpi gives 2560 /
		// 264 ≈ 9.7 and counts as a tablet.
		if (physicalScreenSize < 7f) {
			this.formFactor = DeviceFormFactor.Phone;
		} else {
			this.formFactor = DeviceFormFactor.Tablet;
		}
	}

    private float GetPhysicalScreenSize() {
        // The diagonal in pixels, found with Pythagoras, divided by dots per inch gives inches. If
        // Screen.dpi is 0, float division yields infinity, so the device is classed as a tablet.
        return Mathf.Sqrt(Screen.width * Screen.width + Screen.height * Screen.height) / Screen.dpi;
    }

    private void SetupAdrenalineShotVideoAdUnitId() {
        this.adrenalineShotAdUnitIds = new Dictionary<DeviceFormFactor, string> {
            {DeviceFormFactor.Phone, "YOUR_ADRENALINE_SHOT_PHONE_AD_UNIT_ID"},
            {DeviceFormFactor.Tablet, "YOUR_ADRENALINE_SHOT_TABLET_AD_UNIT_ID"}
        };
    }
    
    private void SetupRewardedVideoAdUnitId() {
    }
    
    private void SetupChestVideoAdUnitId() {
    }
	
	private void SetupEndScreenInterstitialAdUnitId() {
		this.endScreenInterstitialAdUnitIds = new Dictionary<DeviceFormFactor, string> {
				{DeviceFormFactor.Phone, "YOUR_END_SCREEN_INTERSTITIAL_PHONE_AD_UNIT_ID"},
				{DeviceFormFactor.Tablet, "YOUR_END_SCREEN_INTERSTITIAL_TABLET_AD_UNIT_ID"}
		};
	}

	private void ReportAplicationOpen() {
		MoPub.reportApplicationOpen (null);
	}

	private void InitializeRewardedVideo() {
        MoPub.initializeRewardedVideo ();
	}

	private void OnRewardedVideoSeen(string adUnit) {
		// The null check covers an event with no subscribers, because invoking a null delegate
		// throws NullReferenceException.
		if (seenRewardVideoListeners != null) {
			seenRewardVideoListeners(adUnit);
		}
	}

	private void OnRewardedVideoFailed(string adUnit) {
		if (failedRewardVideoListeners != null) {
			failedRewardVideoListeners(adUnit);
		}
	}

    private void OnAdrenalineShotVideoSeen(string adUnit) {
        if (seenAdrenalineShotVideoListeners != null) {
            seenAdrenalineShotVideoListeners(adUnit);
        }
    }
    
    private void OnAdrenalineShotVideoFailed(string adUnit) {
        if (failedAdrenalineShotVideoListeners != null) {
            failedAdrenalineShotVideoListeners(adUnit);
        }
    }

	private void OnEndscreenInterstitialAdSeen(string adUnit) {
		if (seenEndScreenInterstitialListeners != null) {
			seenEndScreenInterstitialListeners(adUnit);
		}
	}

	private void OnChestVideoSeen(string adUnit) {
		if (seenChestVideoListeners != null) {
			seenChestVideoListeners(adUnit);
		}
	}

	private void OnChestVideoFailed(string adUnit) {
		if (failedChestVideoListeners != null) {
			failedChestVideoListeners(adUnit);
		}
	}

	void Update() {
		// The machines advance only here, once per frame. Unity skips Update while the component
		// is disabled, so the machines pause with it.
		adrenalineShotVideoFSM.Update();
		endScreenInterstitialFSM.Update();
	}
	
	// Forwarding
	public void ShowAdrenalineShotVideoAd() {
		// When no ad is ready, this raises the machine's own failure event with the text "Ad not
		// ready" in place of an ad unit. Through the OnEnable subscriptions, that text reaches all
		// three public failure events. The null check covers a delegate with no subscribers, as
		// after OnDisable.
		if(!this.adrenalineShotVideoFSM.IsReady()) {
            if (this.adrenalineShotVideoFSM.failedRewardVideoListeners != null) {
                this.adrenalineShotVideoFSM.failedRewardVideoListeners("Ad not ready");
            }
            return;
        }
		adrenalineShotVideoFSM.ShowRewardedVideo();
	}

	public void ShowRewardedVideoAd() {
		ShowAdrenalineShotVideoAd();
	}

	public void ShowEndscreenInterstitialAd() {
		// Unlike the rewarded path, an unready interstitial simply returns without raising any
		// event.
		if(!this.endScreenInterstitialFSM.IsReady()) {
			return;
		}
		endScreenInterstitialFSM.ShowInterstitial();
	}

	public void ShowChestVideoAd() {
		ShowAdrenalineShotVideoAd();
	}
}
