using System;
using UnityEngine;
using SweetMeat;

/// <summary>
/// Distance and coins of the current run. The distance is the farthest world x the living runner
/// has reached; scaled by ScaleFactor it is the score.
/// </summary>
public class PlayerGameplayStatus : MonoBehaviour
{
    public Action<float> distanceListeners;
    public Action<int> intDistanceListeners;

    [SerializeField] private CharacterController character;
    [SerializeField] private float scaleFactor = 1f;

    private float distance;
    private int intDistance;
    private int coins;

    public float ScaleFactor
    {
        get { return scaleFactor; }
    }

    public float ScaledDistance
    {
        get { return distance * scaleFactor; }
    }

    public int Coins
    {
        get { return coins; }
    }

    void Start()
    {
        if (character == null)
        {
            character = FindObjectOfType<CharacterController>();
        }
    }

    /// <summary>
    /// Starts a run from zero, forgetting which tweets' threats killed or failed to kill the last one.
    /// </summary>
    public void Set()
    {
        Session.info[Session.KILLED_BY_HANDLER] = string.Empty;
        Session.info[Session.DEFEATED_HANDLER] = string.Empty;
        distance = 0;
        intDistance = 0;
        coins = 0;
        if (intDistanceListeners != null) intDistanceListeners(0);
    }

    public void AddCoin()
    {
        coins++;
    }

    void Update()
    {
        if (!Session.isRunning || character == null || character.IsDead)
        {
            return;
        }
        float x = character.transform.position.x;
        if (x <= distance)
        {
            return;
        }
        distance = x;
        if (distanceListeners != null) distanceListeners(ScaledDistance);

        int newIntDistance = (int)ScaledDistance;
        if (newIntDistance != intDistance)
        {
            intDistance = newIntDistance;
            if (intDistanceListeners != null) intDistanceListeners(intDistance);
        }
    }

    /// <summary>
    /// Sends the coins and the score to the game server, keeps the score as the last run's (and the
    /// author of the threat whose chunk killed the runner) and raises the high score if it was beaten.
    /// </summary>
    public void PushGameResult()
    {
        int score = (int)ScaledDistance;
        Session.info[Session.SCORE_LAST_RUN] = score;
        Threat killer = Threats.OfChunk(Session.killerChunkName);
        if (killer != null)
        {
            Session.info[Session.KILLED_BY_HANDLER] = killer.Tweet.screenName;
        }
        Player.SetHighScore(score);
        Backend.PushGameResult(coins, ScaledDistance);
    }
}
