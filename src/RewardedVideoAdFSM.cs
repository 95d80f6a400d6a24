/*
 * Drives one MoPub rewarded video ad unit through a cycle of request, ready, show and error. Each
 * state subscribes to the MoPubManager events it needs on Enter and removes them on Exit, so the
 * private handlers below only react while their state is current. The handlers check the ad unit
 * ID because those static events are shared by every unit. Callers request once, poll IsReady,
 * call ShowRewardedVideo and must keep calling Update so the error state can retry. A closed or
 * expired ad starts a new request by itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RewardedVideoAdFSM
{
    /// <summary>
    /// The state objects belong to each instance rather than being static, so each ad unit's
    /// ErrorState keeps its own entry time.
    /// </summary>
    private readonly RequestingState REQUESTING_STATE = new RequestingState();
    private readonly ReadyState READY_STATE = new ReadyState();
    private readonly ShowingState SHOWING_STATE = new ShowingState();
    private readonly ErrorState ERROR_STATE = new ErrorState();

    /// <summary>
    /// Invoked with the ad unit ID when a shown video is closed.
    /// </summary>
    public Action<string> seenRewardVideoListeners;
    /// <summary>
    /// Invoked with the ad unit ID when a show is asked for before the ad is ready, or when
    /// playback fails.
    /// </summary>
    public Action<string> failedRewardVideoListeners;

    private DefaultStateMachine<RewardedVideoAdFSM, State<RewardedVideoAdFSM>> stateMachine;
    private string adUnitId;
    private List<MoPubMediationSetting> mediationSettings;

    public RewardedVideoAdFSM(string adUnitId, List<MoPubMediationSetting> mediationSettings)
    {
        this.adUnitId = adUnitId;
        this.mediationSettings = mediationSettings;
        this.stateMachine = new DefaultStateMachine<RewardedVideoAdFSM, State<RewardedVideoAdFSM>>(this);
    }

    public string AdUnitId
    {
        get { return adUnitId; }
    }

    public void Update()
    {
        stateMachine.Update();
    }

    public void RequestRewardedVideo()
    {
        stateMachine.State = REQUESTING_STATE;
    }

    public bool IsReady()
    {
        return stateMachine.IsInState(READY_STATE);
    }

    /// <summary>
    /// Backend.VideoAdSeen is reported before the ready check, so it runs even when the video isn't
    /// shown and the failure listeners fire instead.
    /// </summary>
    public void ShowRewardedVideo()
    {
        SweetMeat.Backend.VideoAdSeen();
        if (IsReady())
        {
            stateMachine.State = SHOWING_STATE;
        }
        else if (failedRewardVideoListeners != null)
        {
            failedRewardVideoListeners(adUnitId);
        }
    }

    private void Loaded(string adUnitId)
    {
        if (this.adUnitId == adUnitId)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Ad loaded: " + adUnitId);
            }

            stateMachine.State = READY_STATE;
        }
    }

    /// <summary>
    /// The failure event carries a message rather than a bare ID, so the unit is matched by
    /// substring.
    /// </summary>
    private void FailedToLoad(string message)
    {
        if (message.Contains(adUnitId))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Ad failed to load: " + message);
            }

            stateMachine.State = ERROR_STATE;
        }
    }

    /// <summary>
    /// A playback failure notifies the failure listeners and leaves the FSM in the error state,
    /// from which Update requests again later.
    /// </summary>
    private void FailedToPlay(string message)
    {
        if (message.Contains(adUnitId))
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Ad failed to load: " + message);
            }

            if (failedRewardVideoListeners != null)
            {
                failedRewardVideoListeners(adUnitId);
            }

            stateMachine.State = ERROR_STATE;
        }
    }

    private void Expired(string adUnitId)
    {
        if (this.adUnitId == adUnitId)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Ad expired: " + adUnitId);
            }

            stateMachine.State = REQUESTING_STATE;
        }
    }

    private void Shown(string adUnitId)
    {
        if (this.adUnitId == adUnitId && Debug.isDebugBuild)
        {
            Debug.Log("Ad shown: " + adUnitId);
        }
    }

    /// <summary>
    /// Closing is when the seen listeners fire; a new request then starts so the next video is
    /// preloaded.
    /// </summary>
    private void Closed(string adUnitId)
    {
        if (this.adUnitId == adUnitId)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Ad reward closed: " + adUnitId);
            }

            if (seenRewardVideoListeners != null)
            {
                seenRewardVideoListeners(this.adUnitId);
            }

            stateMachine.State = REQUESTING_STATE;
        }
    }

    /// <summary>
    /// Listens for load results only while a request is pending; Loaded moves the FSM to ready and
    /// FailedToLoad moves it to error.
    /// </summary>
    private class RequestingState : StateAdapter<RewardedVideoAdFSM>
    {
        private RewardedVideoAdFSM fsm;
        
        public override void Enter(RewardedVideoAdFSM fsm)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Requesting Rewarded Video for AdUnit " + fsm.adUnitId);
            }

            MoPubManager.onRewardedVideoLoadedEvent += fsm.Loaded;
            MoPubManager.onRewardedVideoFailedEvent += fsm.FailedToLoad;
            MoPub.requestRewardedVideo(fsm.adUnitId, fsm.mediationSettings);
        }
        public override void Exit(RewardedVideoAdFSM fsm)
        {
            MoPubManager.onRewardedVideoLoadedEvent -= fsm.Loaded;
            MoPubManager.onRewardedVideoFailedEvent -= fsm.FailedToLoad;
        }
    }

    private class ReadyState : StateAdapter<RewardedVideoAdFSM>
    {
        public override void Enter(RewardedVideoAdFSM fsm)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Rewarded Video for AdUnit " + fsm.adUnitId + " ready!");
            }

            MoPubManager.onRewardedVideoExpiredEvent += fsm.Expired;
        }
        public override void Exit(RewardedVideoAdFSM fsm)
        {
            MoPubManager.onRewardedVideoExpiredEvent -= fsm.Expired;
        }
    }

    /// <summary>
    /// Opens the video and listens for shown, play failure, reward and close. The reward handler
    /// only logs, and the close event is what ends this state.
    /// </summary>
    private class ShowingState : StateAdapter<RewardedVideoAdFSM>
    {
        public override void Enter(RewardedVideoAdFSM fsm)
        {
            MoPubManager.onRewardedVideoShownEvent += fsm.Shown;
            MoPubManager.onRewardedVideoFailedToPlayEvent += fsm.FailedToPlay;
            MoPubManager.onRewardedVideoReceivedRewardEvent += RewardReceived;
            MoPubManager.onRewardedVideoClosedEvent += fsm.Closed;

            MoPub.showRewardedVideo(fsm.adUnitId);
        }
        public override void Exit(RewardedVideoAdFSM fsm)
        {
            MoPubManager.onRewardedVideoShownEvent -= fsm.Shown;
            MoPubManager.onRewardedVideoFailedToPlayEvent -= fsm.FailedToPlay;
            MoPubManager.onRewardedVideoReceivedRewardEvent -= RewardReceived;
            MoPubManager.onRewardedVideoClosedEvent -= fsm.Closed;
        }

        private void RewardReceived(MoPubManager.RewardedVideoData rewardedVideoData)
        {
            if (Debug.isDebugBuild)
            {
                Debug.Log("Ad reward received: " + rewardedVideoData);
            }
        }
    }

    private class ErrorState : StateAdapter<RewardedVideoAdFSM>
    {
        float enterTime;
        public override void Enter(RewardedVideoAdFSM fsm)
        {
            enterTime = Time.time;
        }

        /// <summary>
        /// Time.time is in seconds, so this retries after 90 seconds: if the state was entered at
        /// 12.0, the first Update at or after 102.0 requests again.
        /// </summary>
        public override void Update(RewardedVideoAdFSM fsm)
        {
            if (Time.time-enterTime >= 90)
            {
                fsm.stateMachine.State = fsm.REQUESTING_STATE;
            }
        }
    }
}
