// Stand-in for the engine (not the engine): maths. Only what the game calls.
namespace UnityEngine
{
    // The engine's global generator: xorshift128, seeded differently on each run.
    public static class Random
    {
        static uint s0, s1, s2, s3;
        static Random() { uint seed = (uint)System.Environment.TickCount ^ (uint)System.Diagnostics.Stopwatch.GetTimestamp(); s0 = seed; s1 = s0 * 1812433253u + 1; s2 = s1 * 1812433253u + 1; s3 = s2 * 1812433253u + 1; if ((s0 | s1 | s2 | s3) == 0) s0 = 1; }
        static uint Next() { uint t = s0 ^ (s0 << 11); s0 = s1; s1 = s2; s2 = s3; return s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8); }
        static float Value() => (Next() & 0x7FFFFF) / 8388607f;
        public static float Range(float min, float max) => min + (max - min) * Value();
        public static Vector3 onUnitSphere { get { float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z); return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z); } }
    }
}
