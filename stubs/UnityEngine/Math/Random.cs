// Stand-in for the engine (not the engine): maths. Only what the game calls.
namespace UnityEngine
{
    // One shared generator, seeded differently on each run (nothing in the game asks for a seed).
    public static class Random
    {
        static readonly System.Random rng = new System.Random();
        public static float Range(float min, float max) => min + (max - min) * (float)rng.NextDouble();
        // A uniform point on the unit sphere: height uniform in [-1, 1], angle uniform around the axis.
        public static Vector3 onUnitSphere { get { float z = Range(-1f, 1f), a = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z); return new Vector3(r * Mathf.Cos(a), r * Mathf.Sin(a), z); } }
    }
}
