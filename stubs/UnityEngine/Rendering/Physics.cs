// Stand-in for the engine (not the engine): physics queries (raycasts against colliders). Only what the game calls.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 dir;
        public Vector3 origin { get; set; }
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal, barycentricCoordinate;
        public float distance;
        public int triangleIndex;
        public Vector2 textureCoord;
        public Collider collider;
        public Transform transform => collider != null ? collider.transform : null;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // Ray test in world space; hit.distance is along the normalised direction.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Vector3 d = ray.direction.normalized;
            if (d.sqrMagnitude == 0f || !(maxDistance > 0f) || !Hit(ray.origin, d, maxDistance, ref hitInfo)) return false;
            hitInfo.collider = this;
            return true;
        }
        internal virtual bool Hit(Vector3 o, Vector3 d, float max, ref RaycastHit hit) => false;

        // The ray in this collider's local space: same parameter t as in world space.
        internal void LocalRay(Vector3 o, Vector3 d, out Vector3 lo, out Vector3 ld) { lo = transform.InverseTransformPoint(o); ld = transform.InverseTransformPoint(o + d) - lo; }
        internal Vector3 WorldNormal(Vector3 localNormal)
        {
            Vector3 s = transform.lossyScale;
            var n = new Vector3(s.x != 0f ? localNormal.x / s.x : 0f, s.y != 0f ? localNormal.y / s.y : 0f, s.z != 0f ? localNormal.z / s.z : 0f);
            return (transform.rotation * n).normalized;
        }
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }

        // Front faces only (clockwise seen from the outside), as the engine's default queries.
        internal override bool Hit(Vector3 o, Vector3 d, float max, ref RaycastHit hit)
        {
            var mesh = sharedMesh;
            if (mesh == null) return false;
            LocalRay(o, d, out var lo, out var ld);
            Vector3[] v = mesh.RawVertices;
            float best = max; int bestTri = -1, tri = 0; float bu = 0f, bv = 0f; bool found = false;
            foreach (var t in mesh.RawSubMeshes)
                for (int i = 0; i + 2 < t.Length; i += 3, tri++)
                {
                    Vector3 a = v[t[i]], e1 = v[t[i + 1]] - a, e2 = v[t[i + 2]] - a;
                    Vector3 p = Vector3.Cross(ld, e2);
                    float det = Vector3.Dot(e1, p);
                    if (det > -1e-12f && det < 1e-12f) continue;
                    if (Vector3.Dot(Vector3.Cross(e1, e2), ld) * Math.Sign(Det(transform)) >= 0f) continue;
                    float inv = 1f / det;
                    Vector3 s = lo - a;
                    float u = Vector3.Dot(s, p) * inv;
                    if (u < 0f || u > 1f) continue;
                    Vector3 q = Vector3.Cross(s, e1);
                    float w = Vector3.Dot(ld, q) * inv;
                    if (w < 0f || u + w > 1f) continue;
                    float dist = Vector3.Dot(e2, q) * inv;
                    if (dist < 0f || dist > best) continue;
                    best = dist; bestTri = tri; bu = u; bv = w; found = true;
                }
            if (!found) return false;
            int[] tris = FindTriangle(mesh, bestTri, out int k);
            int i0 = tris[k], i1 = tris[k + 1], i2 = tris[k + 2];
            Vector3 w0 = transform.TransformPoint(v[i0]), w1 = transform.TransformPoint(v[i1]), w2 = transform.TransformPoint(v[i2]);
            Vector3 n = Vector3.Cross(w1 - w0, w2 - w0).normalized;
            if (Vector3.Dot(n, d) > 0f) n = -n;
            Vector2[] uv = mesh.RawUV;
            float b0 = 1f - bu - bv;
            hit.point = o + d * best; hit.distance = best; hit.normal = n; hit.triangleIndex = bestTri;
            hit.barycentricCoordinate = new Vector3(b0, bu, bv);
            hit.textureCoord = uv.Length == v.Length ? uv[i0] * b0 + uv[i1] * bu + uv[i2] * bv : Vector2.zero;
            return true;
        }

        static float Det(Transform t) { Vector3 s = t.lossyScale; return s.x * s.y * s.z; }
        static int[] FindTriangle(Mesh m, int tri, out int k)
        {
            foreach (var t in m.RawSubMeshes) { if (tri * 3 < t.Length) { k = tri * 3; return t; } tri -= t.Length / 3; }
            k = 0; return null;
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool Hit(Vector3 o, Vector3 d, float max, ref RaycastHit hit)
        {
            LocalRay(o, d, out var lo, out var ld);
            Vector3 min = center - size * 0.5f, mx = center + size * 0.5f;
            float t0 = 0f, t1 = max; int axis = -1; float sign = 0f;
            for (int a = 0; a < 3; a++)
            {
                float oa = a == 0 ? lo.x : a == 1 ? lo.y : lo.z, da = a == 0 ? ld.x : a == 1 ? ld.y : ld.z;
                float lo_ = a == 0 ? min.x : a == 1 ? min.y : min.z, hi = a == 0 ? mx.x : a == 1 ? mx.y : mx.z;
                if (Math.Abs(da) < 1e-12f) { if (oa < lo_ || oa > hi) return false; continue; }
                float ta = (lo_ - oa) / da, tb = (hi - oa) / da, sg = -1f;
                if (ta > tb) { (ta, tb) = (tb, ta); sg = 1f; }
                if (ta > t0) { t0 = ta; axis = a; sign = sg; }
                t1 = Math.Min(t1, tb);
                if (t0 > t1) return false;
            }
            if (axis < 0) return false;   // the ray starts inside: the engine reports no hit
            hit.distance = t0; hit.point = o + d * t0; hit.triangleIndex = -1;
            hit.normal = WorldNormal(new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f));
            return true;
        }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override bool Hit(Vector3 o, Vector3 d, float max, ref RaycastHit hit)
        {
            Vector3 s = transform.lossyScale, c = transform.TransformPoint(center);
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return Physics.SphereHit(o, d, c, r, max, ref hit);
        }
    }

    public sealed class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override bool Hit(Vector3 o, Vector3 d, float max, ref RaycastHit hit)
        {
            Vector3 s = transform.lossyScale, c = transform.TransformPoint(center);
            float sx = Math.Abs(s.x), sy = Math.Abs(s.y), sz = Math.Abs(s.z);
            float axisScale = direction == 0 ? sx : direction == 2 ? sz : sy;
            float r = radius * (direction == 0 ? Math.Max(sy, sz) : direction == 2 ? Math.Max(sx, sy) : Math.Max(sx, sz));
            Vector3 axis = transform.rotation * (direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up);
            float half = Math.Max(height * axisScale * 0.5f - r, 0f);
            Vector3 a = c - axis * half, b = c + axis * half;
            bool any = false; var best = new RaycastHit { distance = max };
            // The side: the ray against the infinite cylinder, kept where the hit lies between the end caps.
            Vector3 oc = o - a, dp = d - axis * Vector3.Dot(d, axis), op = oc - axis * Vector3.Dot(oc, axis);
            float qa = Vector3.Dot(dp, dp), qb = 2f * Vector3.Dot(dp, op), qc = Vector3.Dot(op, op) - r * r, disc = qb * qb - 4f * qa * qc;
            if (qa > 1e-12f && disc >= 0f && qc > 0f)
            {
                float t = (-qb - (float)Math.Sqrt(disc)) / (2f * qa);
                Vector3 p = o + d * t; float along = Vector3.Dot(p - a, axis);
                if (t >= 0f && t <= best.distance && along >= 0f && along <= 2f * half)
                { best.distance = t; best.point = p; best.normal = (p - (a + axis * along)).normalized; any = true; }
            }
            if (Physics.SphereHit(o, d, a, r, best.distance, ref best)) any = true;
            if (Physics.SphereHit(o, d, b, r, best.distance, ref best)) any = true;
            if (any) { best.triangleIndex = -1; hit = best; }
            return any;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        // Nearest hit among enabled colliders on active objects whose layer is in the mask.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default; bool any = false; float best = maxDistance;
            foreach (var o in EngineHost.FindLive(typeof(Collider), false))
            {
                var c = (Collider)o;
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Raycast(ray, out var h, best) && (!any || h.distance < best)) { hitInfo = h; best = h.distance; any = true; }
            }
            return any;
        }

        internal static bool SphereHit(Vector3 o, Vector3 d, Vector3 c, float r, float max, ref RaycastHit hit)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r, disc = b * b - cc;
            if (cc <= 0f || disc < 0f) return false;   // starting inside counts as no hit, as in the engine
            float t = -b - (float)Math.Sqrt(disc);
            if (t < 0f || t > max) return false;
            hit.distance = t; hit.point = o + d * t; hit.normal = (hit.point - c).normalized; hit.triangleIndex = -1;
            return true;
        }
    }
}
