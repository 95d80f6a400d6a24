// Stand-in for Unity's LayerMask with the project's fixed layer table (engine not available here).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Layer names come from this fixed table, not from project settings as in Unity, and unlisted
    /// names give -1.
    /// </summary>
    [Serializable]
    public struct LayerMask
    {
        private static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Floor", "FloorMockup", "Obstacle", "FreeRagdoll", "Character", "CollisionDetector"
        };

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0)
                {
                    mask |= 1 << layer;
                }
            }
            return mask;
        }
    }
}
