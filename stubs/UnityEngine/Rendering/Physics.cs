// Stand-in for the engine (not the engine): colliders and the ray test against mesh colliders. Only what the game calls.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        internal readonly Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    // What the game reads of a hit.
    public struct RaycastHit
    {
        public Vector3 barycentricCoordinate;
        public float distance;
        public int triangleIndex;
    }

    // Primitives carry one (the game removes or counts them); only a MeshCollider is hit-tested, as the game casts only at those.
    public class Collider : Component { }
    internal sealed class BoxCollider : Collider { }
    internal sealed class SphereCollider : Collider { }
    internal sealed class CapsuleCollider : Collider { }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        // Ray test in world space against front faces only (clockwise seen from the outside); hit.distance is along the
        // normalised direction.
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Vector3 o = ray.origin, d = ray.direction;
            var mesh = sharedMesh;
            if (mesh == null || d.sqrMagnitude == 0f || !(maxDistance > 0f)) return false;
            // The ray in local space: same parameter t as in world space.
            Vector3 lo = transform.InverseTransformPoint(o), ld = transform.InverseTransformPoint(o + d) - lo;
            Vector3 s3 = transform.lossyScale; float mirror = Math.Sign(s3.x * s3.y * s3.z);
            Vector3[] v = mesh.RawVertices;
            float best = maxDistance; int bestTri = -1, tri = 0; float bu = 0f, bv = 0f;
            foreach (var t in mesh.RawSubMeshes)
                for (int i = 0; i + 2 < t.Length; i += 3, tri++)
                {
                    Vector3 a = v[t[i]], e1 = v[t[i + 1]] - a, e2 = v[t[i + 2]] - a;
                    Vector3 p = Vector3.Cross(ld, e2);
                    float det = Vector3.Dot(e1, p);
                    if (det > -1e-12f && det < 1e-12f) continue;
                    if (Vector3.Dot(Vector3.Cross(e1, e2), ld) * mirror >= 0f) continue;
                    float inv = 1f / det;
                    Vector3 s = lo - a;
                    float u = Vector3.Dot(s, p) * inv;
                    if (u < 0f || u > 1f) continue;
                    Vector3 q = Vector3.Cross(s, e1);
                    float w = Vector3.Dot(ld, q) * inv;
                    if (w < 0f || u + w > 1f) continue;
                    float dist = Vector3.Dot(e2, q) * inv;
                    if (dist < 0f || dist > best) continue;
                    best = dist; bestTri = tri; bu = u; bv = w;
                }
            if (bestTri < 0) return false;
            hitInfo.distance = best; hitInfo.triangleIndex = bestTri;
            hitInfo.barycentricCoordinate = new Vector3(1f - bu - bv, bu, bv);
            return true;
        }
    }
}
