// Stand-in for the Unity engine: Time, a simulated clock that EngineLoop.Frame advances by one frame at a time.
namespace UnityEngine
{
    public static class Time
    {
        private static float s_TimeScale = 1f;
        private static float s_LevelLoadTime;

        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad => time - s_LevelLoadTime;
        public static int frameCount { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        // The length of one simulated frame, from Application.targetFrameRate (30 frames a second when unset).
        public static float unscaledDeltaTime => Application.targetFrameRate > 0 ? 1f / Application.targetFrameRate : 1f / 30f;
        public static float deltaTime => unscaledDeltaTime * s_TimeScale;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance()
        {
            float dt = unscaledDeltaTime;
            time += dt * s_TimeScale;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            frameCount++;
        }

        internal static void LevelLoaded() => s_LevelLoadTime = time;

        internal static void ResetClock()
        {
            time = 0f;
            unscaledTime = 0f;
            realtimeSinceStartup = 0f;
            frameCount = 0;
            s_TimeScale = 1f;
            s_LevelLoadTime = 0f;
            fixedDeltaTime = 0.02f;
        }
    }
}
