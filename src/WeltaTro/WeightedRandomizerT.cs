using System.Collections.Generic;

namespace WeltaTro
{
    /// <summary>
    /// Picks one key at random, each with a chance proportional to its weight: weights 1 and 3 give
    /// 25% and 75%. Keys with weight 0 or less are never picked; with no positive weight the result is
    /// the default value.
    /// </summary>
    public class WeightedRandomizer<T>
    {
        private Dictionary<T, int> weights;

        public WeightedRandomizer(Dictionary<T, int> weights)
        {
            this.weights = weights;
        }

        public T TakeOne()
        {
            int total = 0;
            foreach (int weight in weights.Values)
            {
                if (weight > 0)
                {
                    total += weight;
                }
            }
            int pick = UnityEngine.Random.Range(0, total);
            foreach (KeyValuePair<T, int> pair in weights)
            {
                if (pair.Value > 0)
                {
                    pick -= pair.Value;
                    if (pick < 0)
                    {
                        return pair.Key;
                    }
                }
            }
            return default(T);
        }
    }
}
