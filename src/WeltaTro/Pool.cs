using UnityEngine;

namespace WeltaTro
{
    /// <summary>
    /// Static access to the PoolManager of the boot scene, looked up on first use.
    /// </summary>
    public static class Pool
    {
        private static PoolManager manager;

        private static PoolManager Manager
        {
            get
            {
                if (manager == null)
                {
                    manager = Object.FindObjectOfType<PoolManager>();
                }
                return manager;
            }
        }

        public static GameObject GetInstance(int prefabNameHash)
        {
            return Manager.GetInstance(prefabNameHash);
        }

        public static bool FreeInstance(GameObject instance)
        {
            return Manager.FreeInstance(instance);
        }
    }
}
