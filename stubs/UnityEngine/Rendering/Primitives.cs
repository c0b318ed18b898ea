// Stand-in for the engine (not the engine): built-in primitive objects. Only what the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public sealed partial class GameObject
    {
        static Material defaultMaterial;

        // The engine's shapes and sizes: cube 1, sphere diameter 1, cylinder and capsule height 2 and diameter 1,
        // plane 10 x 10 facing up, quad 1 x 1 facing -z; with a mesh filter, a mesh renderer and a collider.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = PrimitiveMesh.Build(type);
            if (defaultMaterial == null) defaultMaterial = new Material(Shader.Find("HDRP/Lit")) { name = "Default-Material" };
            go.AddComponent<MeshRenderer>().sharedMaterial = defaultMaterial;
            switch (type)
            {
                case PrimitiveType.Cube: go.AddComponent<BoxCollider>(); break;
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: case PrimitiveType.Cylinder: go.AddComponent<CapsuleCollider>(); break;
                default: go.AddComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh; break;
            }
            return go;
        }
    }

    static class PrimitiveMesh
    {
        public static Mesh Build(PrimitiveType type)
        {
            var b = new Builder();
            const int seg = 24, rings = 16;
            const float pi = (float)Math.PI;
            // These meshes match the engine's in shape and size but not in vertex layout. The
            // sphere here has 25 x 17 = 425 vertices where the engine's has 515. The cylinder here
            // has 150 (a 25 x 2 side grid plus two 25 x 2 cap grids) where the engine's has 88.
            switch (type)
            {
                case PrimitiveType.Cube:
                    for (int a = 0; a < 3; a++)
                        for (int s = -1; s <= 1; s += 2)
                        {
                            Vector3 n = Axis(a) * s, u = Axis((a + 1) % 3), v = Axis((a + 2) % 3);
                            b.Grid(1, 1, (x, y) => n * 0.5f + u * (x - 0.5f) + v * (y - 0.5f), (x, y) => n);
                        }
                    break;
                case PrimitiveType.Sphere:
                    b.Grid(seg, rings, (x, y) => SpherePoint(x, y, 0.5f, -pi / 2 + pi * y) * 0.5f, (x, y) => SpherePoint(x, y, 1f, -pi / 2 + pi * y));
                    break;
                case PrimitiveType.Capsule:
                    b.Grid(seg, rings + 1, (x, y) => SpherePoint(x, y, 1f, CapsuleLat(y, rings)) * 0.5f + new Vector3(0f, Math.Round(y * (rings + 1)) <= rings / 2 ? -0.5f : 0.5f, 0f),
                        (x, y) => SpherePoint(x, y, 1f, CapsuleLat(y, rings)));
                    break;
                case PrimitiveType.Cylinder:
                    b.Grid(seg, 1, (x, y) => Ring(x) * 0.5f + new Vector3(0f, y * 2f - 1f, 0f), (x, y) => Ring(x));
                    for (int s = -1; s <= 1; s += 2)
                    {
                        float side = s;
                        b.Grid(seg, 1, (x, y) => Ring(x) * (0.5f * y) + new Vector3(0f, side, 0f), (x, y) => new Vector3(0f, side, 0f));
                    }
                    break;
                case PrimitiveType.Plane:
                    b.Grid(10, 10, (x, y) => new Vector3(5f - 10f * x, 0f, 5f - 10f * y), (x, y) => Vector3.up);
                    break;
                default:
                    b.Grid(1, 1, (x, y) => new Vector3(x - 0.5f, y - 0.5f, 0f), (x, y) => Vector3.back);
                    break;
            }
            var m = new Mesh { name = type.ToString() };
            m.vertices = b.v.ToArray(); m.normals = b.n.ToArray(); m.uv = b.uv.ToArray();
            m.triangles = b.t.ToArray();
            m.RecalculateTangents();
            return m;
        }

        static Vector3 Axis(int a) => a == 0 ? Vector3.right : a == 1 ? Vector3.up : Vector3.forward;
        static Vector3 Ring(float x) => new Vector3((float)Math.Cos(x * 2 * Math.PI), 0f, (float)Math.Sin(x * 2 * Math.PI));
        static Vector3 SpherePoint(float x, float y, float r, float lat) { float c = (float)Math.Cos(lat); Vector3 ring = Ring(x); return new Vector3(ring.x * c, (float)Math.Sin(lat), ring.z * c) * r; }
        // Capsule rows: the lower half-sphere up to the equator, the same equator again 1 higher, then the upper half.
        static float CapsuleLat(float y, int rings)
        {
            int row = (int)Math.Round(y * (rings + 1)), half = rings / 2;
            int k = row <= half ? row : row - 1;
            return -(float)Math.PI / 2 + (float)Math.PI * k / rings;
        }

        sealed class Builder
        {
            public readonly List<Vector3> v = new List<Vector3>(), n = new List<Vector3>();
            public readonly List<Vector2> uv = new List<Vector2>();
            public readonly List<int> t = new List<int>();

            // A (cols x rows) grid over 0..1, wound so each triangle faces along the given normal (clockwise seen from the front).
            public void Grid(int cols, int rows, Func<float, float, Vector3> pos, Func<float, float, Vector3> nrm)
            {
                int start = v.Count;
                for (int j = 0; j <= rows; j++)
                    for (int i = 0; i <= cols; i++)
                    {
                        float x = i / (float)cols, y = j / (float)rows;
                        v.Add(pos(x, y)); n.Add(nrm(x, y)); uv.Add(new Vector2(x, y));
                    }
                for (int j = 0; j < rows; j++)
                    for (int i = 0; i < cols; i++)
                    {
                        int a = start + j * (cols + 1) + i, b = a + 1, c = a + cols + 1, d = c + 1;
                        Tri(a, c, b); Tri(b, c, d);
                    }
            }

            void Tri(int a, int b, int c)
            {
                Vector3 f = Vector3.Cross(v[b] - v[a], v[c] - v[a]);
                if (f.sqrMagnitude < 1e-12f) return;   // collapsed (poles, cap centres)
                if (Vector3.Dot(f, n[a] + n[b] + n[c]) < 0f) { int s = b; b = c; c = s; }
                t.Add(a); t.Add(b); t.Add(c);
            }
        }
    }
}
