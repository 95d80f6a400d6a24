using System.Collections.Generic;

/// <summary>
/// The prefabs the game instantiates: chunks for the terrain and the pooled objects on them.
/// </summary>
public static class Prefabs
{
    public static void Register()
    {
    }

    public static List<ObjectIntPair> Pooled()
    {
        return new List<ObjectIntPair>();
    }
}
