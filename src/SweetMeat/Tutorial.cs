/*
 * Lets any code start or stop tutorial hints without holding a reference to the TutorialManager.
 * Every call goes through the Manager property, which finds the manager in the loaded scenes on
 * first use and caches it in a static field. An active TutorialManager must therefore exist when a
 * method is first called.
 */
using UnityEngine;

namespace SweetMeat
{
    /// <summary>
    /// Static access to the TutorialManager of the boot scene, looked up on first use.
    /// </summary>
    public static class Tutorial
    {
        private static TutorialManager manager;

        private static TutorialManager Manager
        {
            get
            {
                // Unity's overloaded null check is also true for a destroyed object. After the
                // manager is destroyed, the next call searches again instead of using the dead
                // reference.
                if (manager == null)
                {
                    manager = Object.FindObjectOfType<TutorialManager>();
                }
                return manager;
            }
        }

        /// <summary>
        /// Both StartTap overloads forward their arguments unchanged to the matching manager
        /// overload.
        /// </summary>
        public static void StartTap(Vector2 viewportPosition)
        {
            Manager.StartTap(viewportPosition);
        }

        public static void StartTap(float viewportX, float viewportY)
        {
            Manager.StartTap(viewportX, viewportY);
        }

        public static void StartJump(float viewportX, float viewportY)
        {
            Manager.StartJump(viewportX, viewportY);
        }

        public static void StartLongJump(float viewportX, float viewportY)
        {
            Manager.StartLongJump(viewportX, viewportY);
        }

        public static void Stop()
        {
            Manager.Stop();
        }
    }
}
