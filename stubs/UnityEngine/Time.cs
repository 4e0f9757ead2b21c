// Stand-in for UnityEngine's Time (engine stand-in; see README).

namespace UnityEngine
{
    /// <summary>Frame time, advanced by EngineHost.Step (simulated, not the wall clock).</summary>
    public class Time
    {
        private const float k_InitialDelta = 0.02f;
        private static float s_TimeScale = 1f;
        private static float s_FixedDeltaTime = 0.02f;

        public static float time { get; private set; }
        public static float deltaTime { get; private set; } = k_InitialDelta;
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; } = k_InitialDelta;
        public static float smoothDeltaTime { get; private set; } = k_InitialDelta;
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static int frameCount { get; private set; }
        internal static float fixedTime { get; set; }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value > 0.0001f ? value : 0.0001f; }
        }

        internal static void Advance(float unscaledDelta)
        {
            if (unscaledDelta < 0f) unscaledDelta = 0f;
            frameCount++;
            unscaledDeltaTime = unscaledDelta;
            deltaTime = unscaledDelta * s_TimeScale;
            unscaledTime += unscaledDelta;
            // realtimeSinceStartup grows here only by the simulated step passed to Advance, unlike
            // Unity, where it reads real elapsed time and changes even within a frame.
            realtimeSinceStartup += unscaledDelta;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
            smoothDeltaTime = frameCount == 1 ? deltaTime : smoothDeltaTime + (deltaTime - smoothDeltaTime) * 0.2f;
        }

        internal static void LevelLoaded()
        {
            timeSinceLevelLoad = 0f;
        }

        internal static void Reset()
        {
            time = 0f;
            deltaTime = k_InitialDelta;
            unscaledTime = 0f;
            unscaledDeltaTime = k_InitialDelta;
            smoothDeltaTime = k_InitialDelta;
            realtimeSinceStartup = 0f;
            timeSinceLevelLoad = 0f;
            frameCount = 0;
            fixedTime = 0f;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
        }
    }
}
