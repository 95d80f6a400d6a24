/// <summary>
/// The threats a tweet's hashtag can call. Shared instances: each holds the tweet of its latest use.
/// </summary>
public static class Threats
{
    const float Duration = 20f;

    public static readonly Threat HALF_GRAVITY_THREAT = new Threat("halfgravity", null, Duration, 0.5f);
    public static readonly Threat CHICKEN_STORM_THREAT = new Threat("chickenstorm", "chickenstorm", Duration, 1f);
    public static readonly Threat ANVIL_THREAT = new Threat("anvil", "anvil", Duration, 1f);
    public static readonly Threat ACID_RAIN_THREAT = new Threat("acidrain", "acidrain", Duration, 1f);
    public static readonly Threat MINEFIELD_THREAT = new Threat("minefield", "minefield", Duration, 1f);
    public static readonly Threat CHAINSAW_THREAT = new Threat("chainsaw", "chainsaw", Duration, 1f);
    public static readonly Threat BEAR_TRAP_THREAT = new Threat("beartrap", "beartrap", Duration, 1f);
    public static readonly Threat KNIGHT_THREAT = new OneChunkThreat("knight", "knight");

    static readonly Threat[] ALL = { HALF_GRAVITY_THREAT, CHICKEN_STORM_THREAT, ANVIL_THREAT, ACID_RAIN_THREAT, MINEFIELD_THREAT, CHAINSAW_THREAT, BEAR_TRAP_THREAT, KNIGHT_THREAT };

    /// <summary>
    /// The hashtags that call a threat: the ones the game listens for and asks players to tweet.
    /// </summary>
    public static readonly string[] HASHTAGS = System.Array.ConvertAll(ALL, threat => threat.Hashtag);

    /// <summary>
    /// The threat whose chunk set holds a chunk of that name, or null.
    /// </summary>
    public static Threat OfChunk(string chunkName)
    {
        foreach (Threat threat in ALL)
        {
            if (threat.ChunksName != null && SweetMeat.Game.threatChunks[threat.ChunksName].Exists(chunk => chunk.name == chunkName))
            {
                return threat;
            }
        }
        return null;
    }
}
