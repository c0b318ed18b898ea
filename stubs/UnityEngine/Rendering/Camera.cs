// Stand-in for the engine (not the engine): rendering, cameras. Only what the game calls.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox, SolidColor }

    // Projection is real: camera position and rotation (scale ignored), field of view or orthographic size, and the
    // 1920x1080 screen. Nothing is drawn.
    public sealed class Camera : Behaviour
    {
        float? aspect_;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        /// <summary>
        /// The background starts black here, but a camera newly added in Unity starts with a dark
        /// blue background colour.
        /// </summary>
        public Color backgroundColor { get; set; } = Color.black;
        public int cullingMask { get; set; } = -1;
        public float aspect { get => aspect_ ?? (float)Screen.width / Screen.height; set => aspect_ = value; }

        // Camera space here: x right, y up, z forward (distance in front of the camera).
        Vector3 ToView(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
        Vector3 FromView(Vector3 view) => transform.position + transform.rotation * view;
        Vector2 HalfExtent(float z)
        {
            float hy = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Math.PI / 360.0) * z;
            return new Vector2(hy * aspect, hy);
        }
        Vector3 ViewToViewport(Vector3 v)
        {
            Vector2 e = HalfExtent(orthographic ? 1f : v.z);
            return new Vector3(0.5f + 0.5f * v.x / e.x, 0.5f + 0.5f * v.y / e.y, v.z);
        }
        Vector3 ViewportToView(Vector3 p)
        {
            Vector2 e = HalfExtent(orthographic ? 1f : p.z);
            return new Vector3((p.x * 2f - 1f) * e.x, (p.y * 2f - 1f) * e.y, p.z);
        }
        static Vector3 ViewportToScreen(Vector3 p) => new Vector3(p.x * Screen.width, p.y * Screen.height, p.z);
        static Vector3 ScreenToViewport(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);

        // Culling test: false only when all 8 corners of the box lie outside one plane of the view volume.
        internal bool Sees(Bounds b)
        {
            var c = new Vector3[8]; Vector3 bc = b.center, e = b.size * 0.5f;
            for (int i = 0; i < 8; i++) c[i] = ToView(bc + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
            float tan = orthographic ? 0f : (float)Math.Tan(fieldOfView * Math.PI / 360.0), a = aspect, o = orthographic ? orthographicSize : 0f;
            for (int plane = 0; plane < 6; plane++)
            {
                bool allOut = true;
                foreach (var p in c)
                {
                    float ey = o + tan * p.z, ex = ey * a;
                    bool outside = plane == 0 ? p.z < nearClipPlane : plane == 1 ? p.z > farClipPlane : plane == 2 ? p.x > ex : plane == 3 ? p.x < -ex : plane == 4 ? p.y > ey : p.y < -ey;
                    if (!outside) { allOut = false; break; }
                }
                if (allOut) return false;
            }
            return true;
        }

        public Vector3 WorldToViewportPoint(Vector3 position) => ViewToViewport(ToView(position));
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreen(WorldToViewportPoint(position));
        Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToView(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? Vector3.forward : near;
            return new Ray(FromView(near), transform.rotation * dir.normalized);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewport(position));
    }
}
