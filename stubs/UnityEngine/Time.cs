// Stand-in for Unity's UnityEngine.Time (the engine is not rebuilt here): a fixed step a frame, scaled by timeScale.
namespace UnityEngine
{
    /// <summary>
    /// Advance moves the clocks one captureDeltaTime frame (time scaled by timeScale); Reset
    /// restores the defaults.
    /// </summary>
    public static class Time
    {
        /// <summary>The unscaled length of one frame the host steps.</summary>
        public static float captureDeltaTime { get; set; } = 1f / 30f;
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static float deltaTime => s_InFixed ? fixedDeltaTime : captureDeltaTime * timeScale;
        public static float unscaledDeltaTime => captureDeltaTime;
        public static float time { get; private set; }
        public static float fixedTime { get; internal set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// Counts frame steps in this stub, unlike Unity, which reports wall-clock time.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static int frameCount { get; private set; }
        public static int renderedFrameCount => frameCount;
        internal static float s_FixedAcc;
        internal static bool s_InFixed;

        internal static void Advance() { time += captureDeltaTime * timeScale; unscaledTime += captureDeltaTime; frameCount++; }
        internal static void Reset()
        {
            time = fixedTime = unscaledTime = s_FixedAcc = 0; frameCount = 0; timeScale = 1f;
            fixedDeltaTime = 0.02f; captureDeltaTime = 1f / 30f; s_InFixed = false;
        }
    }
}
