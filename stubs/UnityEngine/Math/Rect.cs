// Stand-in for the engine (not the engine): maths. Only what the game calls.
using System;

namespace UnityEngine
{
    [Serializable]
    public struct Rect
    {
        float x0, y0, w, h;
        public Rect(float x, float y, float width, float height) { x0 = x; y0 = y; w = width; h = height; }

        public float width => w;
        public float height => h;
        public float xMin => x0;
        public float yMin => y0;
        public float xMax => x0 + w;
        public float yMax => y0 + h;
        public Vector2 size => new Vector2(w, h);
        public Vector2 center => new Vector2(x0 + w / 2f, y0 + h / 2f);

        public static bool operator ==(Rect a, Rect b) => a.x0 == b.x0 && a.y0 == b.y0 && a.w == b.w && a.h == b.h;
        public static bool operator !=(Rect a, Rect b) => !(a == b);
        public override bool Equals(object o) => o is Rect r && this == r;
        public override int GetHashCode() => x0.GetHashCode() ^ (w.GetHashCode() << 2) ^ (y0.GetHashCode() >> 2) ^ (h.GetHashCode() >> 1);
    }
}
