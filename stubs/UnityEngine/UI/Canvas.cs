// Stand-in for the engine (not the engine): canvases, canvas groups, scaler, raycaster. Only what the game calls.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    [Flags] public enum AdditionalCanvasShaderChannels { None = 0, TexCoord1 = 1 }

    // Nothing is drawn; a screen-space root canvas lays its RectTransform over the screen (1920x1080 / scale).
    public sealed class Canvas : Behaviour
    {
        RenderMode mode;
        float scale = 1f;

        public RenderMode renderMode { get => mode; set { mode = value; Drive(); } }
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public Camera worldCamera { get; set; }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        public bool isRootCanvas { get { for (var t = transform.parent; t != null; t = t.parent) if (t.GetComponent<Canvas>() != null) return false; return true; } }
        public Canvas rootCanvas { get { Canvas r = this; for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) r = c; } return r; } }
        public float scaleFactor
        {
            get { if (!isRootCanvas) return rootCanvas.scaleFactor; var s = GetComponent<UI.CanvasScaler>(); return s != null && s.enabled ? s.Scale() : scale; }
            set { scale = value; Drive(); }
        }

        public static void ForceUpdateCanvases() { foreach (var c in EngineHost.FindLive(typeof(Canvas), false)) ((Canvas)c).Drive(); }

        internal void Drive()
        {
            if (mode == RenderMode.WorldSpace || !isRootCanvas) return;
            var rt = transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
            rt.Drive(new Vector2(Screen.width, Screen.height), scaleFactor);
        }
        internal static void DriveRootOf(Transform t)
        {
            Canvas root = null;
            for (; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) root = c; }
            root?.Drive();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }

        // Groups on t and its parents allow interaction, as Selectable asks.
        internal static bool Allows(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        ScaleMode ui; Vector2 reference = new Vector2(800f, 600f); ScreenMatchMode match; float weight, factor = 1f;

        public ScaleMode uiScaleMode { get => ui; set { ui = value; Redrive(); } }
        public Vector2 referenceResolution { get => reference; set { reference = value; Redrive(); } }
        public ScreenMatchMode screenMatchMode { get => match; set { match = value; Redrive(); } }
        public float matchWidthOrHeight { get => weight; set { weight = value; Redrive(); } }
        public float scaleFactor { get => factor; set { factor = value; Redrive(); } }

        void Redrive() => GetComponent<Canvas>()?.Drive();
        protected override void OnEnable() => Redrive();
        protected override void OnDisable() => Redrive();

        internal float Scale()
        {
            if (ui != ScaleMode.ScaleWithScreenSize || reference.x <= 0f || reference.y <= 0f) return factor;
            float w = Screen.width / reference.x, h = Screen.height / reference.y;
            switch (match)
            {
                case ScreenMatchMode.Expand: return Mathf.Min(w, h);
                case ScreenMatchMode.Shrink: return Mathf.Max(w, h);
                default: return (float)Math.Pow(2.0, Mathf.Lerp((float)Math.Log2(w), (float)Math.Log2(h), weight));
            }
        }
    }

    // Pointer hits come only from the host's `click`; this keeps the setting.
    public class GraphicRaycaster : UIBehaviour { }
}
