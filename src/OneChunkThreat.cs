using SweetMeat;

/// <summary>
/// A threat that is a single set piece: TerrainBuilder lays exactly one of its chunks, and it is
/// over once that chunk is laid, which takes its tweet out of the queue.
/// </summary>
public class OneChunkThreat : Threat
{
    public OneChunkThreat(string hashtag, string chunksName) : base(hashtag, chunksName, 0f, 1f)
    {
    }

    public override bool Update()
    {
        return Backend.PeekTweet() != Tweet;
    }
}
