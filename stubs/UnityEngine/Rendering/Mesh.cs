// Stand-in for the engine (not the engine): rendering, mesh data. Only what the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public sealed class Mesh : Object
    {
        Vector3[] vertices_ = new Vector3[0], normals_ = new Vector3[0];
        Vector4[] tangents_ = new Vector4[0];
        Vector2[] uv_ = new Vector2[0];
        List<int[]> subMeshes = new List<int[]> { new int[0] };
        Bounds bounds_;

        public Mesh() { }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public bool isReadable => true;   // meshes made or loaded here always keep their data
        public int vertexCount => vertices_.Length;
        public Bounds bounds => bounds_;
        public Vector3[] vertices { get => Copy(vertices_); set => vertices_ = Copy(value); }
        public Vector3[] normals { get => Copy(normals_); set => normals_ = Copy(value); }
        public Vector2[] uv { get => Copy(uv_); set => uv_ = Copy(value); }
        // Only a model importer (not here) gives a mesh skinning weights.
        public BoneWeight[] boneWeights => new BoneWeight[0];

        public int subMeshCount => subMeshes.Count;

        public int[] triangles
        {
            get { var all = new List<int>(); foreach (var s in subMeshes) all.AddRange(s); return all.ToArray(); }
            set { subMeshes.Clear(); subMeshes.Add(CheckIndices(value)); RecalculateBounds(); }
        }

        int[] CheckIndices(IList<int> t)
        {
            if (t == null) throw new ArgumentNullException("triangles");
            // An index count that is not a multiple of three, or an index outside
            // 0..vertexCount-1, throws here; Unity instead logs an error and does not assign the
            // indices.
            if (t.Count % 3 != 0) throw new ArgumentException("Mesh '" + name + "': " + t.Count + " indices do not make whole triangles");
            foreach (int i in t) if (i < 0 || i >= vertices_.Length) throw new ArgumentException("Mesh '" + name + "': index " + i + " is outside its " + vertices_.Length + " vertices");
            var a = new int[t.Count]; t.CopyTo(a, 0); return a;
        }

        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) => SetTriangles((IList<int>)triangles, submesh, calculateBounds);
        void SetTriangles(IList<int> t, int submesh, bool calculateBounds)
        {
            // A bad submesh index throws here, where Unity logs an error instead. With no
            // subMeshCount setter in this stub, every mesh keeps exactly one submesh, so 0 is the
            // only index accepted.
            if (submesh < 0 || submesh >= subMeshes.Count) throw new IndexOutOfRangeException("SetTriangles: no submesh " + submesh + " (the mesh has " + subMeshes.Count + ")");
            subMeshes[submesh] = CheckIndices(t);
            if (calculateBounds) RecalculateBounds();
        }

        public void SetVertices(List<Vector3> inVertices) => vertices_ = inVertices.ToArray();
        public void GetVertices(List<Vector3> list) { list.Clear(); list.AddRange(vertices_); }
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            // Only UV channel 0 is kept, and any other channel throws here, while Unity accepts
            // channels 0 to 7.
            if (channel != 0) throw new ArgumentOutOfRangeException(nameof(channel));
            uv_ = uvs.ToArray();
        }

        internal void Clear()
        {
            vertices_ = new Vector3[0]; normals_ = new Vector3[0]; tangents_ = new Vector4[0]; uv_ = new Vector2[0];
            subMeshes = new List<int[]> { new int[0] }; bounds_ = default;
        }

        public void RecalculateBounds()
        {
            if (vertices_.Length == 0) { bounds_ = default; return; }
            Vector3 min = vertices_[0], max = vertices_[0];
            foreach (var v in vertices_) { min = Geo.Min(min, v); max = Geo.Max(max, v); }
            bounds_ = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[vertices_.Length];
            foreach (var t in subMeshes)
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    Vector3 a = vertices_[t[i]], b = vertices_[t[i + 1]], c = vertices_[t[i + 2]];
                    Vector3 f = Vector3.Cross(b - a, c - a);
                    n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
                }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            normals_ = n;
        }

        public void RecalculateTangents()
        {
                        int count = vertices_.Length;
            var tan = new Vector3[count]; var bit = new Vector3[count];
            if (uv_.Length == count)
                foreach (var t in subMeshes)
                    for (int i = 0; i + 2 < t.Length; i += 3)
                    {
                        int i0 = t[i], i1 = t[i + 1], i2 = t[i + 2];
                        Vector3 e1 = vertices_[i1] - vertices_[i0], e2 = vertices_[i2] - vertices_[i0];
                        Vector2 d1 = uv_[i1] - uv_[i0], d2 = uv_[i2] - uv_[i0];
                        float det = d1.x * d2.y - d2.x * d1.y;
            if (Math.Abs(det) < 1e-12f) continue;
                        float r = 1f / det;
                        Vector3 s = (e1 * d2.y - e2 * d1.y) * r, u = (e2 * d1.x - e1 * d2.x) * r;
                        tan[i0] += s; tan[i1] += s; tan[i2] += s; bit[i0] += u; bit[i1] += u; bit[i2] += u;
                    }
            var result = new Vector4[count];
            for (int i = 0; i < count; i++)
            {
                Vector3 nrm = i < normals_.Length ? normals_[i] : Vector3.zero;
                Vector3 tg = (tan[i] - nrm * Vector3.Dot(nrm, tan[i])).normalized;
                if (tg.sqrMagnitude < 0.5f) tg = Geo.AnyPerpendicular(nrm);
                float w = Vector3.Dot(Vector3.Cross(nrm, tg), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(tg.x, tg.y, tg.z, w);
            }
            tangents_ = result;
        }

        internal Vector3[] RawVertices => vertices_;
        internal Vector3[] RawNormals => normals_;
        internal Vector4[] RawTangents => tangents_;
        internal List<int[]> RawSubMeshes => subMeshes;

        internal override Object CloneForInstantiate() { var m = (Mesh)base.CloneForInstantiate(); CopyTo(m); return m; }
        internal void CopyTo(Mesh m)
        {
            m.vertices_ = Copy(vertices_); m.normals_ = Copy(normals_); m.tangents_ = Copy(tangents_); m.uv_ = Copy(uv_);
            m.subMeshes = subMeshes.ConvertAll(Copy); m.bounds_ = bounds_;
        }

        internal void SetBaked(Vector3[] v, Vector3[] n, Vector4[] t, Mesh source)
        {
            vertices_ = v; normals_ = n; tangents_ = t; uv_ = Copy(source.uv_);
            subMeshes = source.subMeshes.ConvertAll(Copy);
            RecalculateBounds();
        }
    }

    // Small geometry helpers the rendering stand-in shares (not engine API).
    static class Geo
    {
        public static Vector3 Min(Vector3 a, Vector3 b) => new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
        public static Vector3 AnyPerpendicular(Vector3 n)
        {
            Vector3 p = Vector3.Cross(n, Math.Abs(n.y) < 0.99f ? Vector3.up : Vector3.right);
            return p.sqrMagnitude > 1e-12f ? p.normalized : Vector3.right;
        }
        // World bounds of a local box under a transform (the 8 corners, as the engine's renderer bounds).
        public static Bounds WorldBox(Transform t, Bounds local)
        {
            if (t == null) return local;
            Vector3 c = local.center, e = local.size * 0.5f, min = default, max = default;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                if (i == 0) min = max = p; else { min = Min(min, p); max = Max(max, p); }
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
