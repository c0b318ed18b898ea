/*
 * Supplies the materials and per-vertex data for metal-styled menu and HUD graphics.
 * MenuMetalResources builds a brushed-panel material and a chrome material from shaders and
 * textures in Resources, and destroys them with the component; its properties stay null until
 * Initialize runs. MetalPanelCoordinates rewrites each vertex of a UI graphic so the panel shader
 * receives a local position, the rect size, a bevel width and a style mode. ChromeGlyphCoordinates
 * gives each text vertex a position scaled by the font size.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalbeLor
{
    public sealed class MenuMetalResources : MonoBehaviour
    {
        public Material PanelMaterial { get; private set; }
        public Material ChromeMaterial { get; private set; }

        public void Initialize()
        {
            PanelMaterial = new Material(Resources.Load<Shader>("UI/MenuMetalPanel"))
                { name = "Menu Brushed Metal" };
            PanelMaterial.SetTexture("_PanelTex", Resources.Load<Texture2D>("Art/IndustrialPanel"));
            PanelMaterial.SetTexture("_ButtonTex", Resources.Load<Texture2D>("Art/ReferenceButton"));
            PanelMaterial.SetTexture("_ArmorTex", Resources.Load<Texture2D>("Art/ReferenceHudArmor"));
            ChromeMaterial = new Material(Resources.Load<Shader>("UI/MenuChrome"))
                { name = "Menu Beveled Chrome" };
        }

        /// <summary>
        /// Materials created with new are not released with the component, so they are destroyed
        /// here; the null checks cover Initialize never having run.
        /// </summary>
        void OnDestroy()
        {
            if (PanelMaterial != null) Destroy(PanelMaterial);
            if (ChromeMaterial != null) Destroy(ChromeMaterial);
        }
    }

    public sealed class MetalPanelCoordinates : BaseMeshEffect
    {
        public override void ModifyMesh(VertexHelper mesh)
        {
            if (!IsActive()) return;
            Rect rect = graphic.rectTransform.rect;
            // Bevel defaults to a quarter of the shorter side, clamped to 12–28. For example,
            // 200×60 gives 15, and 400×40 gives 10, which is raised to 12.
            float bevel = Mathf.Clamp(Mathf.Min(rect.width, rect.height) * 0.25f, 12f, 28f);
            if (GetComponent<Button>() != null && rect.height > 100f)
                bevel = 18f;
            if (transform.parent != null && transform.parent.name == "Training Console"
                && GetComponent<Button>() == null && rect.height < 200f)
                bevel = 16f;
            if (name == "Portrait Frame" && transform.parent != null
                && transform.parent.name == "Selected Athlete")
                bevel = 10f;
            if (name == "Score" || name == "Energy")
                bevel = 16f;
            if (name == "Home score window" || name == "Match clock window" || name == "Away score window")
                bevel = 12f;
            if (name == "Home Metal Console" || name == "Management Metal Deck")
                bevel = 36f;
            // Mode 1 applies to wide strips. A 400×40 rect qualifies because 400 > 128 and the
            // height is at most 100.
            float mode = rect.width > rect.height * 3.2f && rect.height <= 100f ? 1f : 0f;
            // These name checks run in order, so a later match overrides an earlier one; "HUD
            // armor" names containing "well" get mode 5, and the others get mode 4.
            if (name == "Home score window" || name == "Match clock window" || name == "Away score window")
                mode = 2f;
            if (name == "Score" || name == "Energy")
                mode = 3f;
            if (name.StartsWith("HUD armor "))
                mode = name.Contains("well") ? 5f : 4f;
            if (name == "Health Bar" || name == "Energy Bar")
                mode = 6f;
            if (name == "Health Fill" || name == "Energy Fill")
                mode = 7f;
            // This runs last, so mode-2 score and clock windows end up with bevel 6 instead of the
            // 12 set above.
            if (mode == 2f)
                bevel = 6f;
            var vertex = new UIVertex();
            for (int index = 0; index < mesh.currentVertCount; index++)
            {
                mesh.PopulateUIVertex(ref vertex, index);
                // uv1 carries the vertex position normalised to 0–1 across the rect in x and y,
                // plus the rect's width and height in z and w.
                vertex.uv1 = new Vector4((vertex.position.x - rect.xMin) / rect.width,
                    (vertex.position.y - rect.yMin) / rect.height, rect.width, rect.height);
                // uv0's original texture coordinates are replaced, with x holding the bevel width
                // and y holding the mode.
                vertex.uv0 = new Vector4(bevel, mode, 0f, 0f);
                mesh.SetUIVertex(vertex, index);
            }
        }
    }

    public sealed class ChromeGlyphCoordinates : BaseMeshEffect
    {
        public override void ModifyMesh(VertexHelper mesh)
        {
            if (!IsActive()) return;
            // The graphic is cast to Text, so this effect requires a Text component. Math.Max
            // treats a font size of zero or below as 1; for size 20, a vertex at x = 40 gets uv1.x
            // = 2.
            float scale = 1f / Mathf.Max(1, ((Text)graphic).fontSize);
            var vertex = new UIVertex();
            for (int index = 0; index < mesh.currentVertCount; index++)
            {
                mesh.PopulateUIVertex(ref vertex, index);
                vertex.uv1 = new Vector2(vertex.position.x * scale, vertex.position.y * scale);
                mesh.SetUIVertex(vertex, index);
            }
        }
    }
}
