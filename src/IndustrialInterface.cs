/*
 * Restyles an already built UI canvas in one pass through Apply. It first normalizes every Text
 * and button label, then gives named images the shared panel material. Next it lays out
 * fixed-pixel HUD, home, pause, result and settings subtrees, handling each subtree only if Find
 * locates its root. Frames made by AddFrame are dark Images that carry the same material and a
 * MetalPanelCoordinates component, and they are moved to the first sibling slot so they draw
 * behind existing content. The help label is hidden near the end, and
 * HomeReferenceStyle.ApplyButtons runs last, after all layout changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RalbeLor {
    internal static class IndustrialInterface {
        /// <summary>
        /// Each call adds new MetalPanelCoordinates components and creates new frame objects rather
        /// than reusing ones made earlier, so the resulting hierarchy depends on how many times
        /// this runs on the same canvas.
        /// </summary>
        public static void Apply(Transform canvasRoot, Material panelMaterial, Text helpLabel) {
            // Passing true includes inactive children, so screens that are hidden at this moment
            // are restyled too.
            foreach (Text text in canvasRoot.GetComponentsInChildren<Text>(true)) {
                text.lineSpacing = 1;
                // Texts carrying ChromeGlyphCoordinates get only the line spacing change and keep
                // their shadows, style and layout.
                if (text.GetComponent<ChromeGlyphCoordinates>() != null) continue;
                foreach (Shadow shadow in text.GetComponents<Shadow>()) shadow.enabled = false;
                // The cyan test needs low red with high green and blue; for example (0.12, 0.9, 1)
                // passes, while white fails on red.
                bool isCyanText = text.color.r < 0.40f && text.color.g > 0.72f && text.color.b > 0.75f;
                Button button = text.GetComponentInParent<Button>(true);
                // Button labels and small non-cyan text (size 21 or less) drop bold, while larger
                // or cyan text outside buttons keeps its font style.
                if (button != null || (text.fontSize <= 21 && !isCyanText)) text.fontStyle = FontStyle.Normal;
                // Text outside buttons that is cyan, sits under a parent with an Image, lies
                // outside HUD and is placed above y = -30 is pushed down to -30; for example y =
                // -12 becomes -30, and x is kept.
                if (button != null) {
                    RectTransform rect = text.rectTransform;
                    // Any RawImage under the button, even an inactive one, marks it as a portrait
                    // card.
                    bool hasPortrait = button.GetComponentInChildren<RawImage>(true) != null;
                    // On portrait cards the label becomes a strip along the bottom edge, 18 px up
                    // and 32 px narrower than the button. Buttons under 150 px tall get a 32 px
                    // strip and 14 pt text; taller ones get a 24 px strip.
                    if (hasPortrait) {
                        rect.anchorMin = new Vector2(0, 0);
                        rect.anchorMax = new Vector2(1, 0);
                        rect.pivot = new Vector2(0.5f, 0);
                        rect.anchoredPosition = new Vector2(0, 18);
                        rect.sizeDelta = new Vector2(-32, ((RectTransform)button.transform).rect.height < 150f ? 32 : 24);
                        text.alignment = TextAnchor.MiddleCenter;
                        if (((RectTransform)button.transform).rect.height < 150f) text.fontSize = 14;
                    }
                    // On plain buttons the label stretches over the whole button, inset 24 px left
                    // and right and 6 px top and bottom.
                    if (!hasPortrait) {
                        rect.anchorMin = Vector2.zero;
                        rect.anchorMax = Vector2.one;
                        rect.pivot = new Vector2(0.5f, 0.5f);
                        rect.offsetMin = new Vector2(24, 6);
                        rect.offsetMax = new Vector2(-24, -6);
                        text.alignment = TextAnchor.MiddleCenter;
                    }
                } else if (isCyanText && text.transform.parent.GetComponent<Image>() != null && !text.transform.IsChildOf(canvasRoot.Find("HUD")) && text.rectTransform.anchoredPosition.y > -30f)
                    text.rectTransform.anchoredPosition = new Vector2(text.rectTransform.anchoredPosition.x, -30);
            }
            // Only images with these exact names are matched. Raycasting is switched off so these
            // panels no longer catch clicks. Score, Energy and the selected portrait frame keep
            // their RGB but are made fully opaque.
            foreach (Image image in canvasRoot.GetComponentsInChildren<Image>(true))
                if (image.name == "Halftime Card" || image.name == "Team effect" ||
                    image.name == "Event Backdrop" || image.name == "Score" ||
                    image.name == "Energy" || image.name == "Portrait Frame" ||
                    image.name == "Selected Athlete Portrait Frame") {
                    image.material = panelMaterial;
                    image.gameObject.AddComponent<MetalPanelCoordinates>();
                    image.raycastTarget = false;
                    if (image.name == "Score" || image.name == "Energy" ||
                        image.name == "Selected Athlete Portrait Frame")
                        image.color = new Color(image.color.r, image.color.g,
                            image.color.b, 1f);
                }
            // The portrait frame is handled only inside the energy block because it is moved under
            // the energy panel.
            RectTransform energy = canvasRoot.Find("HUD/Energy") as RectTransform;
            RectTransform portraitFrame = canvasRoot.Find(
                "HUD/Selected Athlete Portrait Frame") as RectTransform;
            if (energy != null) {
                // Pins the energy panel to the canvas' bottom-left corner, 32 px in, at 638 by
                // 238.
                energy.anchorMin = energy.anchorMax = new Vector2(0, 0);
                energy.pivot = new Vector2(0, 0);
                energy.anchoredPosition = new Vector2(32,32);
                energy.sizeDelta = new Vector2(638, 238);
                // Active Text children are laid out in hierarchy order. Row 0 goes to y = -24,
                // then rows 1 to 3 to -90, -144 and -188 (-24 minus 66, 120, 164). The offset
                // table has four entries, so a fifth active Text would throw
                // IndexOutOfRangeException.
                int row = 0;
                foreach (Text title in energy.GetComponentsInChildren<Text>()) {
                    title.rectTransform.anchoredPosition = new Vector2(196, -24 - new[] { 0, 66, 120, 164 }[row]);
                    title.rectTransform.sizeDelta = new Vector2(418, row == 0 ? 54 : 26);
                    title.fontSize = row == 0 ? 26 : 20;
                    if (row == 0) title.color = new Color(0.12f,0.9f,1f,1f);
                    // Row 3 gets an orange glow and the other rows a cyan one.
                    StyleHudText(title, row == 3 ? new Color(1f,0.65f,0.18f) : new Color(0.06f,0.65f,0.8f));
                    row++;
                }
                // Both bars must exist as direct children, each with its fill Image as child 0.
                // They share the titles' x of 196, with Health at y -120 and Energy at -174.
                foreach (string barName in new[] { "Health Bar", "Energy Bar" }) {
                    RectTransform bar = energy.Find(barName) as RectTransform;
                    bar.anchorMin = bar.anchorMax = new Vector2(0,1);
                    bar.pivot = new Vector2(0,1);
                    bar.anchoredPosition = new Vector2(196, barName=="Health Bar"?-120:-174);
                    bar.sizeDelta = new Vector2(418, 12);
                    bar.GetComponent<Image>().material = panelMaterial;
                    bar.gameObject.AddComponent<MetalPanelCoordinates>();
                    Image fill = bar.GetChild(0).GetComponent<Image>();
                    fill.material = panelMaterial;
                    fill.gameObject.AddComponent<MetalPanelCoordinates>();
                }
                if (portraitFrame != null) {
                    // With worldPositionStays set to false the frame keeps its local values, which
                    // are then replaced. It becomes a 144 px square at (24, 47) from the energy
                    // panel's bottom-left corner. Its own Image is hidden, and the portrait's zero
                    // offsets make it match its anchor rectangle.
                    portraitFrame.SetParent(energy, false);
                    portraitFrame.anchorMin = portraitFrame.anchorMax = Vector2.zero;
                    portraitFrame.pivot = Vector2.zero;
                    portraitFrame.anchoredPosition = new Vector2(24f, 47f);
                    portraitFrame.sizeDelta = new Vector2(144f, 144f);
                    portraitFrame.GetComponent<Image>().enabled = false;
                    RectTransform portrait = portraitFrame.Find(
                        "Selected Athlete Portrait") as RectTransform;
                    portrait.offsetMin = portrait.offsetMax = Vector2.zero;
                }
            }
            RectTransform score = canvasRoot.Find("HUD/Score") as RectTransform;
            if (score != null) {
                // The score bar is anchored to the top center, 32 px down, at 1200 by 112.
                score.anchorMin = score.anchorMax = new Vector2(0.5f,1);
                score.pivot = new Vector2(0.5f,1);
                score.anchoredPosition = new Vector2(0,-32);
                score.sizeDelta = new Vector2(1200,112);
                // Frame positions are measured from the score bar's top-left; the clock window
                // spans x 526 to 674.
                AddFrame(score, "Home score window", new Vector2(300,-24), new Vector2(142,64), panelMaterial);
                AddFrame(score, "Match clock window", new Vector2(526,-24), new Vector2(148,64), panelMaterial);
                AddFrame(score, "Away score window", new Vector2(758,-24), new Vector2(142,64), panelMaterial);
                // After the frames exist, the score image and the Image of the child found under
                // each window name are turned off.
                score.GetComponent<Image>().enabled = false;
                foreach (string compartment in new[] {
                    "Home score window", "Match clock window", "Away score window" })
                    score.Find(compartment).GetComponent<Image>().enabled = false;
                // A stretch-to-fill container is put first among the score bar's children, so the
                // armor plates draw behind the window frames added before it.
                RectTransform armorRoot = new GameObject("HUD compartment armor",
                    typeof(RectTransform)).GetComponent<RectTransform>();
                armorRoot.SetParent(score, false);
                armorRoot.anchorMin = Vector2.zero;
                armorRoot.anchorMax = Vector2.one;
                armorRoot.offsetMin = armorRoot.offsetMax = Vector2.zero;
                armorRoot.SetAsFirstSibling();
                // Five plates lie between consecutive boundaries, so plate 1 spans 294 to 450 and
                // is 156 px wide. Indexes 0 and 4 are named team plates and indexes 1 to 3 well
                // plates.
                float[] segments = { 0, 294, 450, 750, 906, 1200 };
                for (int index = 0; index < 5; index++)
                    AddFrame(armorRoot, "HUD armor " +
                        (index == 0 || index == 4 ? "team " : "well ") + index,
                        new Vector2(segments[index], 0),
                        new Vector2(segments[index + 1] - segments[index], 112),
                        panelMaterial);
                // Active texts are matched to positions by hierarchy order; more than seven would
                // run past the table. Indexes 1 and 4 are clock-sized (108 by 64, 46 pt) and index
                // 3 is 252 by 64 at 34 pt. For example, index 2 becomes 230 by 24 at 20 pt, pale
                // blue, with a cyan glow.
                Text[] texts = score.GetComponentsInChildren<Text>();
                Vector2[] positions = {
                    new Vector2(46,-24), new Vector2(318,-24), new Vector2(46,-64),
                    new Vector2(474,-24), new Vector2(774,-24), new Vector2(944,-24),
                    new Vector2(944,-64)
                };
                for (int i = 0; i < texts.Length; i++) {
                    Text text = texts[i];
                    text.rectTransform.anchoredPosition = positions[i];
                    bool clock = i == 1 || i == 4;
                    bool helpCard = i == 3;
                    text.rectTransform.sizeDelta = clock
                        ? new Vector2(108,64) : helpCard
                        ? new Vector2(252,64)
                        : new Vector2(i < 3 ? 230 : 210, i == 0 || i == 5 ? 34 : 24);
                    text.fontSize = clock ? 46 : helpCard ? 34
                        : i == 0 || i == 5 ? 26 : 20;
                    if (clock || helpCard) text.alignment = TextAnchor.MiddleCenter;
                    if (helpCard) text.lineSpacing = 0.72f;
                    if (i == 2 || i == 6) text.color = new Color(0.78f,0.94f,1f,1f);
                    StyleHudText(text, i >= 4 ? new Color(1f,0.5f,0.08f) : new Color(0.04f,0.72f,0.9f));
                }
                // The event backdrop is a sibling of the score bar and moves to y = -162. Direct
                // HUD child texts, other than the help label, that sit exactly at y = -157 move to
                // -170. The comparison is exact, so a value like -157.5 is left alone.
                Transform hud = score.parent;
                (hud.Find("Event Backdrop") as RectTransform)
                    .anchoredPosition = new Vector2(0,-162);
                foreach (Text item in hud.GetComponentsInChildren<Text>(true)) {
                    if (item.transform.parent != hud || item == helpLabel) continue;
                    if (item.rectTransform.anchoredPosition.y == -157)
                        item.rectTransform.anchoredPosition =
                            new Vector2(item.rectTransform.anchoredPosition.x, -170);
                }
                // The team effect strip is anchored to the bottom-right, 32 px in, at 890 by 64,
                // and its first Text is inset 24 px inside it.
                RectTransform teamEffect = hud.Find("Team effect") as RectTransform;
                teamEffect.anchorMin = teamEffect.anchorMax = new Vector2(1,0);
                teamEffect.pivot = new Vector2(1,0);
                teamEffect.anchoredPosition = new Vector2(-32,32);
                teamEffect.sizeDelta = new Vector2(890,64);
                Text effectLabel = teamEffect.GetComponentInChildren<Text>(true);
                effectLabel.rectTransform.anchoredPosition = new Vector2(24,-20);
                effectLabel.rectTransform.sizeDelta = new Vector2(842,24);
            }
            Transform home = canvasRoot.Find("Home/Menu Content");
            if (home != null) {
                // Texts inside buttons become 24 pt, and the two lines with the known opening
                // words go into centered 566 by 28 boxes at y -342 and -398, one under each
                // housing frame added below.
                foreach (Text text in home.GetComponentsInChildren<Text>()) {
                    if (text.GetComponentInParent<Button>(true) != null) text.fontSize = 24;
                    if (text.text.StartsWith("BALLSPORT.") || text.text.StartsWith("Neun gegen neun.")) {
                        text.rectTransform.anchoredPosition = new Vector2(28,text.text.StartsWith("BALLSPORT.")?-342:-398);
                        text.rectTransform.sizeDelta=new Vector2(566,28);
                        text.alignment=TextAnchor.MiddleCenter;
                    }
                }
                AddFrame(home, "Title housing", new Vector2(-14,-50), new Vector2(658,276), panelMaterial);
                AddFrame(home, "Tagline housing", new Vector2(-12,-330), new Vector2(650,49), panelMaterial);
                AddFrame(home, "League motto housing", new Vector2(-12,-386), new Vector2(650,52), panelMaterial);
                // Runs after the housings are added, so it sees the home content with its frames
                // already in place.
                HomeReferenceStyle.Apply(home);
            }
            RectTransform pause = canvasRoot.Find("Pause/Content") as RectTransform;
            if (pause != null) {
                // The pause panel is centered at 600 by 336, and its first Text is treated as the
                // title. A child named Neon Inlay must exist.
                pause.anchorMin = pause.anchorMax = new Vector2(0.5f,0.5f);
                pause.pivot = new Vector2(0.5f,0.5f);
                pause.anchoredPosition = Vector2.zero;
                pause.sizeDelta = new Vector2(600,336);
                Text title = pause.GetComponentInChildren<Text>(true);
                title.rectTransform.anchoredPosition = new Vector2(40,-32);
                title.rectTransform.sizeDelta = new Vector2(520,44);
                title.fontSize = 32;
                title.alignment = TextAnchor.MiddleCenter;
                RectTransform inlay = pause.Find("Neon Inlay") as RectTransform;
                inlay.anchoredPosition = new Vector2(40,-90);
                inlay.sizeDelta = new Vector2(520,2);
                Button[] buttons = pause.GetComponentsInChildren<Button>(true);
                // Buttons are stacked every 68 px from y = -112, so button 2 lands at -248.
                for (int i=0;i<buttons.Length;i++) {
                    RectTransform rect = (RectTransform)buttons[i].transform;
                    rect.anchoredPosition = new Vector2(40,-112-i*68);
                    rect.sizeDelta = new Vector2(520,54);
                }
            }
            RectTransform result = canvasRoot.Find("Result/Content") as RectTransform;
            if (result != null) {
                // The action label starts as the first Text, but the last Text found at exactly y
                // = -92 replaces it. At least two buttons must exist, since the first two are
                // handed to CompactResultLayout.
                CenterDialog(result, 380);
                Text action = result.GetComponentInChildren<Text>(true);
                foreach (Text text in result.GetComponentsInChildren<Text>(true))
                    if (text.rectTransform.anchoredPosition.y == -92) action = text;
                action.rectTransform.anchoredPosition = new Vector2(40,-112);
                Button[] resultButtons = result.GetComponentsInChildren<Button>(true);
                result.gameObject.AddComponent<CompactResultLayout>().Initialize(
                    action,
                    (RectTransform)resultButtons[0].transform,
                    (RectTransform)resultButtons[1].transform);
            }
            RectTransform settings = canvasRoot.Find("Settings/Content") as RectTransform;
            if (settings != null) {
                CenterDialog(settings, 336);
                Button[] buttons = settings.GetComponentsInChildren<Button>(true);
                // Button i goes to row i, so more than three buttons would run past the table.
                float[] rows = { 122, 190, 258 };
                for (int i = 0; i < buttons.Length; i++)
                    ((RectTransform)buttons[i].transform).anchoredPosition = new Vector2(40,-rows[i]);
            }
            // Hidden only after the HUD loop has used it as an exclusion.
            if (helpLabel != null) helpLabel.gameObject.SetActive(false);
            HomeReferenceStyle.ApplyButtons(canvasRoot);
        }
        /// <summary>
        /// Centers the dialog at 600 wide with the given height, and resizes its first Text, taken
        /// to be the title, to 520 by 65.
        /// </summary>
        private static void CenterDialog(RectTransform content, float height) {
            content.anchorMin = content.anchorMax = new Vector2(0.5f,0.5f);
            content.pivot = new Vector2(0.5f,0.5f);
            content.anchoredPosition = Vector2.zero;
            content.sizeDelta = new Vector2(600,height);
            content.GetComponentInChildren<Text>(true).rectTransform.sizeDelta = new Vector2(520,65);
        }
        /// <summary>
        /// Re-enables effects that the first loop in Apply turned off. Outline derives from Shadow,
        /// so GetComponent&lt;Shadow&gt; can return the Outline itself; in that case a separate
        /// Shadow is added. The glow uses the given color at 0.16 alpha, 1 px down.
        /// </summary>
        private static void StyleHudText(Text text, Color glow) {
            text.fontStyle = FontStyle.Bold;
            Outline outline = text.GetComponent<Outline>();
            if (outline == null) outline = text.gameObject.AddComponent<Outline>();
            outline.enabled = true;
            outline.effectColor = new Color(0.003f,0.012f,0.018f,0.95f);
            outline.effectDistance = new Vector2(0.5f,-0.5f);
            Shadow shadow = text.GetComponent<Shadow>();
            if (shadow == null || shadow is Outline) shadow = text.gameObject.AddComponent<Shadow>();
            shadow.enabled = true;
            shadow.effectColor = new Color(glow.r,glow.g,glow.b,0.16f);
            shadow.effectDistance = new Vector2(0,-1);
        }
        /// <summary>
        /// Builds a dark, non-clickable Image anchored to the parent's top-left corner, so negative
        /// y values go downward. Each new frame is moved to the first slot, so frames created later
        /// draw behind earlier ones.
        /// </summary>
        private static void AddFrame(Transform parent, string name, Vector2 position, Vector2 size, Material material) {
            RectTransform rect=new GameObject(name,typeof(RectTransform),typeof(Image)).GetComponent<RectTransform>();
            rect.SetParent(parent,false);
            rect.anchorMin=rect.anchorMax=new Vector2(0,1);
            rect.pivot=new Vector2(0,1);
            rect.anchoredPosition=position;
            rect.sizeDelta=size;
            Image image=rect.GetComponent<Image>();
            image.color=new Color(0.035f,0.065f,0.08f,1);
            image.raycastTarget=false;
            image.material=material;
            rect.gameObject.AddComponent<MetalPanelCoordinates>();
            rect.SetAsFirstSibling();
        }
    }
}
