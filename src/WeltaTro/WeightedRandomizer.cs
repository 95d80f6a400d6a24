using System.Collections.Generic;

namespace WeltaTro
{
    /// <summary>
    /// Builds a WeightedRandomizer with the element type taken from the dictionary.
    /// </summary>
    public static class WeightedRandomizer
    {
        public static WeightedRandomizer<R> From<R>(Dictionary<R, int> spawnRate)
        {
            return new WeightedRandomizer<R>(spawnRate);
        }
    }
}
