using System;
using UnityEngine;

/// <summary>
/// The interstitial counterpart of RewardedVideoAdFSM: one machine per ad unit, MoPub events
/// subscribed only while the state that needs them is active, and a new request after every
/// dismissal. A failed load is retried 90 s of game time later, on an Update.
/// </summary>
public class InterstitialAdFSM
{
    private readonly RequestingState REQUESTING_STATE = new RequestingState();
    private readonly ReadyState READY_STATE = new ReadyState();
    private readonly ShowingState SHOWING_STATE = new ShowingState();
    private readonly ErrorState ERROR_STATE = new ErrorState();

    public Action<string> seenInterstitialListeners;

    private DefaultStateMachine<InterstitialAdFSM, State<InterstitialAdFSM>> stateMachine;
    private string adUnitId;

    public InterstitialAdFSM(string adUnitId)
    {
        this.adUnitId = adUnitId;
        this.stateMachine = new DefaultStateMachine<InterstitialAdFSM, State<InterstitialAdFSM>>(this);
    }

    /// <summary>
    /// The owner must call this regularly, or the retry after an error never fires.
    /// </summary>
    public void Update()
    {
        stateMachine.Update();
    }

    public void RequestInterstitial()
    {
        stateMachine.State = REQUESTING_STATE;
    }

    public bool IsReady()
    {
        return stateMachine.IsInState(READY_STATE);
    }

    /// <summary>
    /// Does nothing unless an ad is ready.
    /// </summary>
    public void ShowInterstitial()
    {
        if (IsReady())
        {
            stateMachine.State = SHOWING_STATE;
        }
    }

    private void Loaded(string adUnitId)
    {
        if (this.adUnitId == adUnitId)
        {
            stateMachine.State = READY_STATE;
        }
    }

    /// <summary>
    /// Failure events give a message rather than an ID, so any message containing this ID counts.
    /// </summary>
    private void Failed(string message)
    {
        if (message.Contains(adUnitId))
        {
            Debug.Log("Interstitial failed to load: " + message);
            stateMachine.State = ERROR_STATE;
        }
    }

    private void Dismissed(string adUnitId)
    {
        if (this.adUnitId == adUnitId)
        {
            if (seenInterstitialListeners != null)
            {
                seenInterstitialListeners(this.adUnitId);
            }
            stateMachine.State = REQUESTING_STATE;
        }
    }

    private class RequestingState : StateAdapter<InterstitialAdFSM>
    {
        public override void Enter(InterstitialAdFSM fsm)
        {
            MoPubManager.onInterstitialLoadedEvent += fsm.Loaded;
            MoPubManager.onInterstitialFailedEvent += fsm.Failed;
            MoPub.requestInterstitialAd(fsm.adUnitId);
        }

        public override void Exit(InterstitialAdFSM fsm)
        {
            MoPubManager.onInterstitialLoadedEvent -= fsm.Loaded;
            MoPubManager.onInterstitialFailedEvent -= fsm.Failed;
        }
    }

    private class ReadyState : StateAdapter<InterstitialAdFSM>
    {
    }

    private class ShowingState : StateAdapter<InterstitialAdFSM>
    {
        public override void Enter(InterstitialAdFSM fsm)
        {
            MoPubManager.onInterstitialDismissedEvent += fsm.Dismissed;
            MoPub.showInterstitialAd(fsm.adUnitId);
        }

        public override void Exit(InterstitialAdFSM fsm)
        {
            MoPubManager.onInterstitialDismissedEvent -= fsm.Dismissed;
        }
    }

    private class ErrorState : StateAdapter<InterstitialAdFSM>
    {
        private float enterTime;

        public override void Enter(InterstitialAdFSM fsm)
        {
            enterTime = Time.time;
        }

        public override void Update(InterstitialAdFSM fsm)
        {
            if (Time.time - enterTime >= 90)
            {
                fsm.stateMachine.State = fsm.REQUESTING_STATE;
            }
        }
    }
}
