// Stand-in for the engine (not the engine): maths. Only what the game calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Bounds
    {
        Vector3 mid, half;
        public Bounds(Vector3 center, Vector3 size) { mid = center; half = size * 0.5f; }

        public Vector3 center => mid;
        public Vector3 size => half * 2f;
        public Vector3 min => mid - half;
        public Vector3 max => mid + half;

        void SetMinMax(Vector3 min, Vector3 max) { half = (max - min) * 0.5f; mid = min + half; }
        public void Encapsulate(Vector3 p) => SetMinMax(Min(min, p), Max(max, p));
        public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
        public void Expand(Vector3 amount) => half += amount * 0.5f;
        static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    }
}
