// Stand-in for Unity's Input: keys and one touch that the host feeds (engine not available here).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Mouse0 = 323
    }

    public static class Input
    {
        // Per key: down now, and the frame of the last change.
        private static readonly Dictionary<KeyCode, KeyValuePair<bool, int>> keys = new Dictionary<KeyCode, KeyValuePair<bool, int>>();

        public static Vector3 mousePosition { get; set; }

        // Host-facing: press or release a key; the change is seen from the next frame.
        public static void SetKey(KeyCode key, bool down)
        {
            if (State(key).Key != down)
            {
                keys[key] = new KeyValuePair<bool, int>(down, Engine.frameCount + 1);
            }
        }

        // Host-facing: press or release the one finger (also mouse button 0), at the screen centre.
        public static void SetTouch(bool down)
        {
            mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
            SetKey(KeyCode.Mouse0, down);
        }

        internal static void Reset()
        {
            keys.Clear();
        }

        private static KeyValuePair<bool, int> State(KeyCode key)
        {
            KeyValuePair<bool, int> state;
            keys.TryGetValue(key, out state);
            return state;
        }

        private static bool Changed(KeyCode key, bool down)
        {
            KeyValuePair<bool, int> state = State(key);
            return state.Key == down && state.Value == Engine.frameCount;
        }

        public static bool GetKey(KeyCode key)
        {
            return State(key).Key;
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return Changed(key, true);
        }

        public static bool GetMouseButton(int button)
        {
            return GetKey(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return GetKeyDown(KeyCode.Mouse0 + button);
        }
    }
}
