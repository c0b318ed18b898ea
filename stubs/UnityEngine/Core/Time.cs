// Stand-in for the engine (not the engine): Core. Only what the game calls.
namespace UnityEngine
{
    // A frame lasts 1/targetFrameRate s of game time while vSync is off and a target above 0 is set, else
    // 1/60 s, however fast the machine runs it (no time scale is used).
    public static class Time
    {
        internal static double FrameSeconds => QualitySettings.vSyncCount == 0 && Application.targetFrameRate > 0 ? 1.0 / Application.targetFrameRate : 1.0 / 60.0;
        internal static double now;
        public static int frameCount { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float unscaledTime => (float)now;
        public static float realtimeSinceStartup => (float)now;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Reset() { fixedDeltaTime = 0.02f; frameCount = 0; unscaledDeltaTime = 0f; now = 0; }
        internal static void Advance() { double seconds = FrameSeconds; frameCount++; unscaledDeltaTime = (float)seconds; now += seconds; }
    }
}
