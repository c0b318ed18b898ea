// Stand-in for the engine (not the engine): rendering, renderers and mesh filters. Only what the game calls.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LineAlignment { View }
    public enum LineTextureMode { Stretch }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        Material[] instances = new Material[0];   // the copies .material made for this renderer
        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public bool isPartOfStaticBatch { get; internal set; }

        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set { if (mats.Length == 0) SetShared(new[] { value }); else { mats[0] = value; instances[0] = null; } } }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => SetShared(value); }
        public Material material { get => Instance(0); set => sharedMaterial = value; }
        void SetShared(Material[] value) { mats = value == null ? new Material[0] : (Material[])value.Clone(); instances = new Material[mats.Length]; }
        Material Instance(int i)
        {
            if (i >= mats.Length || mats[i] == null) return null;
            if (!ReferenceEquals(mats[i], instances[i])) mats[i] = instances[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
            return mats[i];
        }

        internal override Object CloneForInstantiate()
        {
            var c = (Renderer)base.CloneForInstantiate();
            c.mats = (Material[])mats.Clone(); c.instances = new Material[mats.Length];
            return c;
        }

        // Local bounds this renderer draws, in the space of BoundsSpace (none: a point at the transform).
        internal virtual Bounds? LocalBounds => null;
        internal virtual Transform BoundsSpace => transform;
        public Bounds bounds => LocalBounds is Bounds b ? Geo.WorldBox(BoundsSpace, b) : new Bounds(transform.position, Vector3.zero);

        // Nothing is drawn, but visibility is real culling: an enabled renderer on an active object whose bounds
        // touch the view volume of an enabled camera that sees its layer.
        public bool isVisible
        {
            get
            {
                // The value is worked out on each read from the cameras' view volumes. In Unity it
                // comes from rendering and is also true when the object is drawn only for shadows,
                // which is not counted here.
                if (!enabled || gameObject == null || !gameObject.activeInHierarchy) return false;
                Bounds b = bounds;
                foreach (var o in EngineHost.FindLive(typeof(Camera), false))
                    if (o is Camera cam && cam.isActiveAndEnabled && (cam.cullingMask & (1 << gameObject.layer)) != 0 && cam.Sees(b)) return true;
                return false;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds? LocalBounds { get { var f = GetComponent<MeshFilter>(); var m = f != null ? f.sharedMesh : null; return m != null ? m.bounds : null; } }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        Mesh mesh_;
        Bounds? localBounds_;
        public bool updateWhenOffscreen { get; set; }
        public Mesh sharedMesh { get => mesh_; set { mesh_ = value; localBounds_ = null; } }
        // Only a model importer (not here) gives a renderer bones.
        public Transform[] bones => new Transform[0];
        public Bounds localBounds { get => localBounds_ ?? (mesh_ != null ? mesh_.bounds : default); set => localBounds_ = value; }
        internal override Bounds? LocalBounds => mesh_ != null || localBounds_ != null ? localBounds : null;

        // Without bones the mesh follows this renderer's transform; each vertex is then expressed relative to this
        // renderer: with its scale taken out (useScale) or with position and rotation only.
        public void BakeMesh(Mesh mesh, bool useScale)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            var src = mesh_;
            if (src == null) { mesh.Clear(); return; }
            Vector3[] v = src.RawVertices, n = src.RawNormals; Vector4[] t = src.RawTangents;
            var ov = new Vector3[v.Length]; var on = new Vector3[n.Length == v.Length ? v.Length : 0]; var ot = new Vector4[t.Length == v.Length ? v.Length : 0];
            Transform me = transform; Quaternion inv = Quaternion.Inverse(me.rotation); Vector3 pos = me.position;
            Vector3 ToLocal(Vector3 p) => useScale ? me.InverseTransformPoint(p) : inv * (p - pos);
            for (int i = 0; i < v.Length; i++)
            {
                Vector3 p = me.TransformPoint(v[i]), nn = default, tt = default;
                if (on.Length > 0) nn = me.TransformVector(n[i]);
                if (ot.Length > 0) tt = me.TransformVector(new Vector3(t[i].x, t[i].y, t[i].z));
                ov[i] = ToLocal(p);
                if (on.Length > 0) on[i] = (inv * nn).normalized;
                if (ot.Length > 0) { var d = (inv * tt).normalized; ot[i] = new Vector4(d.x, d.y, d.z, t[i].w); }
            }
            mesh.SetBaked(ov, on, ot, src);
        }

    }

    public sealed class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public int positionCount { get => points.Length; set { var p = new Vector3[Math.Max(0, value)]; Array.Copy(points, p, Math.Min(p.Length, points.Length)); points = p; } }
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public AnimationCurve widthCurve { get; set; } = new AnimationCurve();
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public LineTextureMode textureMode { get; set; }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public Vector3 GetPosition(int index) => points[index];
        public void SetPositions(Vector3[] positions) { if (positions == null) throw new ArgumentNullException(nameof(positions)); Array.Copy(positions, points, Math.Min(points.Length, positions.Length)); }
        internal override Bounds? LocalBounds
        {
            get
            {
                // These bounds span only the positions, with nothing added for the line's width or
                // caps, so a line along the x axis gives a box of zero height and depth. Unity's
                // line renderer bounds also cover the width.
                if (points.Length == 0) return null;
                Vector3 min = points[0], max = points[0];
                foreach (var p in points) { min = Geo.Min(min, p); max = Geo.Max(max, p); }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
        internal override Transform BoundsSpace => useWorldSpace ? null : transform;
        internal override Object CloneForInstantiate() { var c = (LineRenderer)base.CloneForInstantiate(); c.points = (Vector3[])points.Clone(); return c; }
    }
}
