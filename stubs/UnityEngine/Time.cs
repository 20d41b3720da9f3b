// Stand-in for the engine's Time: it moves one fixed step a frame (scaled by timeScale), so runs
// are repeatable; realtimeSinceStartup counts the same unscaled steps.
namespace UnityEngine
{
    public static partial class Time
    {
        private static float s_time;
        private static float s_unscaledTime;
        private static float s_deltaTime;
        private static float s_unscaledDeltaTime;
        private static int s_frameCount;

        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Stored only: Advance never clamps deltaTime by it, unlike Unity, which caps deltaTime at
        /// this value.
        /// </summary>
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get; set; } = 1.0f;

        public static float time { get { return s_time; } }
        public static float unscaledTime { get { return s_unscaledTime; } }
        public static float realtimeSinceStartup { get { return s_unscaledTime; } }
        public static float deltaTime { get { return s_deltaTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        public static int frameCount { get { return s_frameCount; } }

        internal static void Advance()
        {
            s_frameCount++;
            s_unscaledDeltaTime = fixedDeltaTime;
            s_deltaTime = fixedDeltaTime * timeScale;
            s_unscaledTime += s_unscaledDeltaTime;
            s_time += s_deltaTime;
        }

        internal static void Reset()
        {
            s_time = 0f;
            s_unscaledTime = 0f;
            s_deltaTime = 0f;
            s_unscaledDeltaTime = 0f;
            s_frameCount = 0;
            timeScale = 1.0f;
            fixedDeltaTime = 0.02f;
        }
    }
}
