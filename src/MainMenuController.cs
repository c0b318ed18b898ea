/*
 * Restyles the home menu from a reference image and adds an animated focus rim to its buttons.
 * HomeReferenceStyle.Apply hides the scene's own title text and housing and overlays two cropped
 * strips of the image. ApplyButtons recolours each button label, adds outline and shadow effects
 * and attaches a HomeButtonReferenceFocus to every button, reusing components and strips from
 * earlier runs. The focus component tracks hover, selection and press and eases a per-button
 * shader value that drives the rim's glow.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RalbeLor
{
    internal static class HomeReferenceStyle
    {
        /// <summary>
        /// This is the reference image's pixel size. The crop rectangles below are given in
        /// top-down pixels and divided by these values to get UVs, so they line up only on an image
        /// of this size.
        /// </summary>
        private const float ReferenceWidth = 1672f;
        private const float ReferenceHeight = 941f;

        public static void Apply(Transform content)
        {
            Texture2D reference = Resources.Load<Texture2D>("Art/ReferenceMainMenu");
            if (reference == null)
                return;

            // The reference artwork already contains the lettering, so the
            // in-scene title letters and housing are hidden.
            foreach (Text text in content.GetComponentsInChildren<Text>(true))
                if (text.text == "STEEL\nCIRCUIT" || text.text == "INDUSTRIAL LEAGUE  /  SOLO")
                    text.enabled = false;
            Transform housing = content.Find("Title housing");
            if (housing != null) housing.GetComponent<Image>().enabled = false;

            // UVs start at the bottom, so the crop's lower edge at pixel row 150 from the top
            // becomes (941 - 150) / 941 ≈ 0.84. The strip is 630 wide and 630 × 56 / 525 = 67.2
            // tall, keeping the crop's 525 by 56 aspect.
            AddReferenceStrip(content, reference, "Reference header",
                new Vector2(0f, -18f),
                new Vector2(630f, 630f * 56f / 525f),
                new Rect(77f / ReferenceWidth, (ReferenceHeight - 150f) / ReferenceHeight,
                         525f / ReferenceWidth, 56f / ReferenceHeight));
            // The title crop uses the same conversion, with its lower edge at row 356; its height
            // comes to 630 × 205 / 530 ≈ 243.7.
            AddReferenceStrip(content, reference, "Reference title", new Vector2(0f, -85.5f),
                new Vector2(630f, 630f * 205f / 530f),
                new Rect(75f / ReferenceWidth, (ReferenceHeight - 356f) / ReferenceHeight,
                         530f / ReferenceWidth, 205f / ReferenceHeight));
        }

        public static void ApplyButtons(Transform canvasRoot)
        {
            foreach (Button button in canvasRoot.GetComponentsInChildren<Button>(true))
            {
                Text label = button.GetComponentInChildren<Text>(true);
                if (label != null)
                {
                    label.fontStyle = FontStyle.Bold;
                    label.color = new Color(0.72f, 0.96f, 1f, 1f);
                    Outline outline = label.GetComponent<Outline>();
                    if (outline == null)
                        outline = label.gameObject.AddComponent<Outline>();
                    outline.enabled = true;
                    outline.effectColor = new Color(0.005f, 0.045f, 0.07f, 0.95f);
                    outline.effectDistance = new Vector2(1.5f, -1.5f);
                    // Outline derives from Shadow, so GetComponents<Shadow> returns outlines too.
                    // The loop skips them to find, or else add, a separate plain drop shadow.
                    Shadow[] shadows = label.GetComponents<Shadow>();
                    Shadow shadow = null;
                    foreach (Shadow existing in shadows)
                    {
                        if (!(existing is Outline))
                        {
                            shadow = existing;
                            break;
                        }
                    }
                    if (shadow == null)
                        shadow = label.gameObject.AddComponent<Shadow>();
                    shadow.enabled = true;
                    shadow.effectColor = new Color(0.16f, 0.85f, 1f, 0.52f);
                    shadow.effectDistance = new Vector2(0f, -2f);
                }
                foreach (Image image in button.GetComponentsInChildren<Image>(true))
                    if (image.name == "Neon Inlay")
                        image.color = new Color(0.23f, 0.78f, 0.9f);

                HomeButtonReferenceFocus focus = button.GetComponent<HomeButtonReferenceFocus>();
                if (focus == null)
                    focus = button.gameObject.AddComponent<HomeButtonReferenceFocus>();
                focus.Initialize(button);
            }
        }

        private static void AddReferenceStrip(Transform parent, Texture texture, string name,
            Vector2 position, Vector2 size, Rect uv)
        {
            // Creation is skipped when a child with that name already exists, so applying the
            // style twice adds no second strip.
            if (parent.Find(name) != null)
                return;

            GameObject obj = new GameObject(name, typeof(RectTransform), typeof(RawImage));
            RectTransform strip = obj.GetComponent<RectTransform>();
            strip.SetParent(parent, false);
            // Anchors and pivot sit at the parent's top-left corner, so position offsets count
            // from there and a negative y moves down.
            Vector2 topEdge = new Vector2(0f, 1f);
            strip.anchorMin = topEdge;
            strip.anchorMax = topEdge;
            strip.pivot = topEdge;
            strip.anchoredPosition = position;
            strip.sizeDelta = size;
            RawImage raw = obj.GetComponent<RawImage>();
            raw.texture = texture;
            raw.uvRect = uv;
            raw.raycastTarget = false;
        }
    }

    public sealed class HomeButtonReferenceFocus : MonoBehaviour,
        IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler,
        IPointerDownHandler, IPointerUpHandler
    {
        private static readonly int FocusProperty = Shader.PropertyToID("_Focus");

        private Button button;
        private Material glowMaterial;
        private bool pointerInside;
        private bool selected;
        private bool pressed;
        private float focus;

        public void Initialize(Button target)
        {
            button = target;
            // The rim and material are built once; later calls only update the button reference.
            // Without the shader no rim is made and Update does nothing.
            if (glowMaterial != null)
                return;

            Shader shader = Resources.Load<Shader>("UI/HomeReferenceGlow");
            if (shader == null)
                return;

            // The size is read once, here. The rim extends 20 units past each edge, so a 300 by 80
            // button gets a 340 by 120 rim placed at (-20, 20) from its top-left corner.
            Vector2 size = ((RectTransform)transform).rect.size;
            RectTransform rim = new GameObject("Focus rim", typeof(RectTransform), typeof(RawImage))
                .GetComponent<RectTransform>();
            rim.SetParent(transform, false);
            rim.pivot = rim.anchorMin = rim.anchorMax = new Vector2(0f, 1f);
            rim.anchoredPosition = new Vector2(-20f, 20f);
            rim.sizeDelta = size + new Vector2(40f, 40f);
            rim.SetAsFirstSibling();
            RawImage raw = rim.GetComponent<RawImage>();
            raw.raycastTarget = false;

            glowMaterial = new Material(shader) { name = "Home Button Focus Rim" };
            glowMaterial.SetVector("_ButtonSize", new Vector4(size.x, size.y, 0f, 0f));
            glowMaterial.SetFloat(FocusProperty, 0f);
            raw.material = glowMaterial;
        }

        private void Update()
        {
            if (glowMaterial == null || button == null)
                return;

            // Hover or selection lights the rim fully and pressing dims it to 0.68. An inactive or
            // non-interactable button fades to 0.
            float target = button.isActiveAndEnabled && button.IsInteractable()
                && (pointerInside || selected) ? (pressed ? 0.68f : 1f) : 0f;
            // At 9 per second a full fade from 0 to 1 takes about 0.11 seconds. When the value
            // doesn't change, the material write is skipped.
            float next = Mathf.MoveTowards(focus, target, Time.unscaledDeltaTime * 9f);
            if (Mathf.Approximately(next, focus)) return;
            focus = next;
            glowMaterial.SetFloat(FocusProperty, focus);
        }

        private void OnDisable()
        {
            // Clears state and glow at once, so a re-enabled button starts unlit instead of
            // resuming an old fade.
            pointerInside = selected = pressed = false;
            focus = 0f;
            if (glowMaterial != null)
                glowMaterial.SetFloat(FocusProperty, 0f);
        }

        private void OnDestroy()
        {
            // Each button owns the material instance created in Initialize and frees it here.
            if (glowMaterial != null) Destroy(glowMaterial);
        }

        public void OnPointerEnter(PointerEventData eventData) { pointerInside = true; }
        /// <summary>
        /// Leaving the button or losing selection also clears pressed, so the dimmed press level
        /// can't linger.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData) { pointerInside = pressed = false; }
        public void OnSelect(BaseEventData eventData) { selected = true; }
        public void OnDeselect(BaseEventData eventData) { selected = pressed = false; }
        public void OnPointerDown(PointerEventData eventData) { pressed = true; }
        public void OnPointerUp(PointerEventData eventData) { pressed = false; }
    }
}
