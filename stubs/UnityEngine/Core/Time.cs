// Stand-in for the engine (not the engine): Core. Only what the game calls.
namespace UnityEngine
{
    // Every frame lasts exactly 1/60 s of game time, however fast the machine runs it.
    public static class Time
    {
        internal const double FrameSeconds = 1.0 / 60.0;
        static float scale = 1f;
        internal static double timeAsDouble, unscaledTimeAsDouble, realtimeSinceStartupAsDouble;
        public static int frameCount { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time => (float)timeAsDouble;
        public static float unscaledTime => (float)unscaledTimeAsDouble;
        public static float realtimeSinceStartup => (float)realtimeSinceStartupAsDouble;
        public static float timeScale { get => scale; set => scale = value < 0f ? 0f : value; }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Reset()
        {
            scale = 1f; fixedDeltaTime = 0.02f; frameCount = 0; deltaTime = unscaledDeltaTime = 0f;
            timeAsDouble = unscaledTimeAsDouble = realtimeSinceStartupAsDouble = 0;
        }
        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = (float)FrameSeconds;
            deltaTime = (float)(FrameSeconds * scale);
            timeAsDouble += FrameSeconds * scale;
            unscaledTimeAsDouble += FrameSeconds;
            realtimeSinceStartupAsDouble += FrameSeconds;
        }
    }
}
