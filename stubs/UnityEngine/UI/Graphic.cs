// Stand-in for the engine (not the engine): UI graphics and mesh effects (kept settings, nothing drawn). Only what the game calls.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Vector4 uv0, uv1;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color tint = Color.white;
        public virtual Color color { get => tint; set => tint = value; }
        public virtual Material material { get; set; }
        public virtual bool raycastTarget { get; set; } = true;
        // A graphic lives on a RectTransform; a plain Transform is swapped for one, as the engine requires.
        public RectTransform rectTransform => transform as RectTransform ?? gameObject.AddComponent<RectTransform>();
        protected override void Awake() { if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>(); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        float fill = 1f;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0f, 0f, 1f, 1f);
    }

    // Holds the vertices a graphic would hand to its mesh effects; no graphic builds a mesh here.
    public class VertexHelper
    {
        readonly List<UIVertex> vertices = new List<UIVertex>();
        public int currentVertCount => vertices.Count;
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = vertices[i];
        public void SetUIVertex(UIVertex vertex, int i) => vertices[i] = vertex;
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        protected Graphic graphic => GetComponent<Graphic>();
        public abstract void ModifyMesh(VertexHelper vh);
    }

    public class Shadow : BaseMeshEffect
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, .5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        // The copies it would add are drawing only.
        public override void ModifyMesh(VertexHelper vh) { }
    }

    public class Outline : Shadow { }
}
