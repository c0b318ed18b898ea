// Stand-in for the engine (not the engine): canvases, canvas groups, scaler, raycaster. Only what the game calls.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum AdditionalCanvasShaderChannels { None, TexCoord1 }

    // Nothing is drawn; a screen-space root canvas lays its RectTransform over the screen (1920x1080 / scale).
    public sealed class Canvas : Behaviour
    {
        RenderMode mode;

        public RenderMode renderMode { get => mode; set { mode = value; Drive(); } }
        public AdditionalCanvasShaderChannels additionalShaderChannels { get; set; }
        internal bool isRootCanvas => rootCanvas == this;
        internal Canvas rootCanvas { get { Canvas r = this; for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) r = c; } return r; } }
        public float scaleFactor { get { var s = rootCanvas.GetComponent<UI.CanvasScaler>(); return s != null && s.enabled ? s.Scale() : 1f; } }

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

        // Enabled groups on t and its parents allow interaction, as Selectable asks.
        internal static bool Allows(Transform t)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>()) if (g.enabled && !g.interactable) return false;
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        ScaleMode scaleMode; Vector2 reference = new Vector2(800f, 600f);

        public ScaleMode uiScaleMode { get => scaleMode; set { scaleMode = value; Redrive(); } }
        public Vector2 referenceResolution { get => reference; set { reference = value; Redrive(); } }

        void Redrive() => GetComponent<Canvas>()?.Drive();
        protected override void OnEnable() => Redrive();
        protected override void OnDisable() => Redrive();

        // Scale with screen size matches the width (the engine's default weighting); otherwise 1.
        internal float Scale() => scaleMode == ScaleMode.ScaleWithScreenSize && reference.x > 0f ? Screen.width / reference.x : 1f;
    }

    // Pointer hits come only from the host's `click`.
    public class GraphicRaycaster : UIBehaviour { }
}
