// Stand-in for Unity's Time: game time advanced by Engine.Step (engine not available here).
namespace UnityEngine
{
    public static class Time
    {
        private static float scale = 1f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return scale; }
            set { scale = value < 0f ? 0f : value; }
        }

        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            deltaTime = dt * scale;
            time += deltaTime;
            if (deltaTime > 0f)
            {
                // Unity never changes fixedDeltaTime on its own; here it follows each frame's
                // scaled delta.
                fixedDeltaTime = deltaTime;
                fixedTime = time;
            }
        }

        internal static void Reset()
        {
            scale = 1f;
            time = 0f;
            deltaTime = 0f;
            unscaledTime = 0f;
            unscaledDeltaTime = 0f;
            fixedTime = 0f;
            fixedDeltaTime = 0.02f;
        }
    }
}
