// Stand-in for the engine (not the engine): Core. Only what the game calls.
namespace UnityEngine
{
    // Every frame lasts exactly 1/60 s of game time, however fast the machine runs it (no time scale is used).
    public static class Time
    {
        internal const double FrameSeconds = 1.0 / 60.0;
        internal static double now;
        public static int frameCount { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime => (float)now;
        public static float realtimeSinceStartup => (float)now;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Reset() { fixedDeltaTime = 0.02f; frameCount = 0; unscaledDeltaTime = 0f; now = 0; }
        internal static void Advance() { frameCount++; unscaledDeltaTime = (float)FrameSeconds; now += FrameSeconds; }
    }
}
