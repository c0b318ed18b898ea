// Stand-in for the engine (not the engine): UI rect layout. Only what the game calls.
namespace UnityEngine
{
    // The rect follows from the parent's rect and the anchors. localPosition stays the stored truth (core's
    // world maths reads it); anchoredPosition is localPosition minus the anchor reference point it was placed
    // against (refPt), so a rect change in the parent re-places the children and keeps their anchoredPosition.
    // anchoredPosition is kept as set (ap), as the engine stores it; it is derived anew only when other code
    // has moved localPosition.
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        Vector2 aMin = new Vector2(.5f, .5f), aMax = new Vector2(.5f, .5f), size = new Vector2(100f, 100f), piv = new Vector2(.5f, .5f);
        Vector2 refPt, ap; Vector3 placedAt; bool placed;

        RectTransform() { }

        public Vector2 anchorMin { get => aMin; set { if (aMin == value) return; Keep(() => aMin = value); } }
        public Vector2 anchorMax { get => aMax; set { if (aMax == value) return; Keep(() => aMax = value); } }
        public Vector2 pivot { get => piv; set { if (piv == value) return; Keep(() => piv = value); } }
        public Vector2 sizeDelta { get => size; set { if (size == value) return; Keep(() => size = value); } }
        public Vector2 anchoredPosition
        {
            get { Sync(); return ap; }
            set { Sync(); ap = value; localPos = new Vector3(refPt.x + value.x, refPt.y + value.y, localPos.z); placedAt = localPos; }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(size, piv);
            set { Vector2 d = value - offsetMin; Keep(() => { Vector2 ap = anchoredPosition + Vector2.Scale(d, Vector2.one - piv); size -= d; anchoredPosition = ap; }); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(size, Vector2.one - piv);
            set { Vector2 d = value - offsetMax; Keep(() => { Vector2 ap = anchoredPosition + Vector2.Scale(d, piv); size += d; anchoredPosition = ap; }); }
        }
        public Rect rect
        {
            get { Canvas.DriveRootOf(this); Vector2 s = Size(); return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y); }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float value)
        {
            Vector2 ps = ParentSize();
            sizeDelta = axis == Axis.Horizontal ? new Vector2(value - ps.x * (aMax.x - aMin.x), size.y) : new Vector2(size.x, value - ps.y * (aMax.y - aMin.y));
        }
        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.xMin, r.yMin, 0f); corners[1] = new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = new Vector3(r.xMax, r.yMax, 0f); corners[3] = new Vector3(r.xMax, r.yMin, 0f);
            for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]);
        }

        Vector2 ParentSize() => parentTr is RectTransform p ? p.Size() : Vector2.zero;
        internal Vector2 Size() { Vector2 ps = ParentSize(); return new Vector2((aMax.x - aMin.x) * ps.x + size.x, (aMax.y - aMin.y) * ps.y + size.y); }
        // Anchor reference point in the parent's local space: where anchoredPosition (0,0) puts the pivot.
        Vector2 Reference()
        {
            if (!(parentTr is RectTransform p)) return Vector2.zero;
            Vector2 ps = p.Size(), a = aMin + Vector2.Scale(aMax - aMin, piv);
            return new Vector2(-p.piv.x * ps.x + a.x * ps.x, -p.piv.y * ps.y + a.y * ps.y);
        }
        void Place() { if (!placed) { placed = true; Anchor(Reference()); } }
        void Anchor(Vector2 r) { refPt = r; placedAt = localPos; ap = new Vector2(localPos.x - r.x, localPos.y - r.y); }
        void Sync() { Place(); if (localPos.x != placedAt.x || localPos.y != placedAt.y) Anchor(refPt); }
        // Moves the pivot so anchoredPosition stays what it was against the new reference point.
        void Replace()
        {
            Sync();
            refPt = Reference();
            localPos = new Vector3(refPt.x + ap.x, refPt.y + ap.y, localPos.z); placedAt = localPos;
        }
        void Keep(System.Action change) { PlaceTree(); change(); Replace(); Changed(); }
        void PlaceTree() { Place(); foreach (var c in children) if (c is RectTransform rc) rc.PlaceTree(); }
        // Children keep anchoredPosition when this rect changes, as on screen.
        void Changed()
        {
            foreach (var c in children.ToArray())
                if (c is RectTransform rc) { rc.Replace(); rc.Changed(); }
        }
        // A screen-space root canvas covers the screen: its rect is the screen divided by the scale factor.
        internal void Drive(Vector2 screen, float scale)
        {
            Vector2 s = screen / scale; Vector3 at = new Vector3(screen.x / 2f, screen.y / 2f, 0f), sc = new Vector3(scale, scale, scale);
            if (aMin == Vector2.zero && aMax == Vector2.zero && piv == new Vector2(.5f, .5f) && size == s && Same(localScl, sc) && localRot.x == 0f && localRot.y == 0f && localRot.z == 0f && Same(position, at)) return;
            PlaceTree();
            aMin = aMax = Vector2.zero; piv = new Vector2(.5f, .5f); size = s;
            localRot = Quaternion.identity; localScl = sc; position = at;
            Anchor(Reference());
            Changed();
        }
        static bool Same(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-10f;
        // worldPositionStays leaves a moved localPosition (anchoredPosition follows); false keeps anchoredPosition.
        internal override void ParentChanged()
        {
            if (!placed) { placed = true; Anchor(Vector2.zero); }
            foreach (var c in children) if (c is RectTransform rc) rc.PlaceTree();
            if (Same(localPos, placedAt)) Replace(); else Anchor(Reference());
            Changed();
        }
    }
}
