// Stand-in for the engine (not the engine): lights, reflection probes, static batching. Only what the game calls.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType { Directional, Point, Rectangle }
    public enum LightShadows { None, Hard, Soft }
    public enum ReflectionProbeMode { Baked, Realtime, Custom }

    // Lights and probes keep their settings; nothing is lit here.
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public LightShadows shadows { get; set; }
        public Vector2 areaSize { get; set; } = Vector2.one;
        public LightUnit lightUnit { get; set; } = LightUnit.Lumen;
    }

    public sealed class ReflectionProbe : Behaviour
    {
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public bool boxProjection { get; set; }
        public ReflectionProbeMode mode { get; set; }
        public Texture customBakedTexture { get; set; }
    }

    // Static batching only marks the renderers under the given objects; nothing is combined or drawn.
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject[] gos, GameObject staticBatchRoot)
        {
            foreach (var go in gos)
                if (go != null)
                    foreach (var r in go.GetComponentsInChildren<MeshRenderer>(true))
                    { var f = r.GetComponent<MeshFilter>(); if (f != null && f.sharedMesh != null) r.isPartOfStaticBatch = true; }
        }
    }
}
