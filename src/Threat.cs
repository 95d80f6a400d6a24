using UnityEngine;
using SweetMeat;

/// <summary>
/// A hazard named by a tweet hashtag. While active it lays its own chunks (Game.threatChunks under
/// ChunksName, or regular terrain when there are none) and scales the world's gravity; Update
/// reports when it has lasted long enough to end at a billboard.
/// </summary>
public class Threat
{
    public enum State
    {
        ACTIVE,
        INACTIVE
    }

    private string hashtag;
    private string chunksName;
    private float duration;
    private float gravityScale;

    private State state = State.INACTIVE;
    private Tweet tweet;
    private float activationTime;
    private Vector2 savedGravity;

    public Threat(string hashtag, string chunksName, float duration, float gravityScale)
    {
        this.hashtag = hashtag;
        this.chunksName = chunksName;
        this.duration = duration;
        this.gravityScale = gravityScale;
    }

    public State CurrentState
    {
        get { return state; }
    }

    public string Hashtag
    {
        get { return hashtag; }
    }

    /// <summary>
    /// Null when the game data has no chunk set under this name, so regular terrain is used.
    /// </summary>
    public string ChunksName
    {
        get
        {
            if (chunksName == null || Game.threatChunks == null || !Game.threatChunks.ContainsKey(chunksName) || Game.threatChunks[chunksName].Count == 0)
            {
                return null;
            }
            return chunksName;
        }
    }

    public Tweet Tweet
    {
        get { return tweet; }
    }

    public void SetTweet(Tweet tweet)
    {
        this.tweet = tweet;
    }

    public void ActivateInternal()
    {
        if (state != State.ACTIVE)
        {
            savedGravity = Physics2D.gravity;
            Physics2D.gravity = savedGravity * gravityScale;
        }
        state = State.ACTIVE;
        activationTime = Time.time;
    }

    /// <summary>
    /// Harmless on a threat that never activated, as happens when the run ends during the rest.
    /// </summary>
    public void DeactivateInternal()
    {
        if (state == State.ACTIVE)
        {
            Physics2D.gravity = savedGravity;
        }
        state = State.INACTIVE;
    }

    /// <summary>
    /// True once the threat has been active for its duration: no more threat chunks are laid.
    /// </summary>
    public virtual bool Update()
    {
        return Time.time - activationTime >= duration;
    }
}
