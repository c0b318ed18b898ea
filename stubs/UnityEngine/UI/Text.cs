// Stand-in for the engine (not the engine): text, fonts and text measuring. Only what the game calls.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    // No glyphs here: a font is a named blank object; text is measured by TextGenerator's own metrics.
    public sealed class Font : Object
    {
        public Font() { }
        public Font(string name) { this.name = name; }
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "");
    }

    // 3D text in the world: keeps its settings, draws nothing.
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; }
        public float characterSize { get; set; } = 1f;
        public TextAnchor anchor { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public struct TextGenerationSettings
    {
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public float lineSpacing;
        public bool richText;
        public float scaleFactor;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public Vector2 generationExtents;
    }

    // Measures with a fixed proportional metric (advance per character class in ems, line height 1.15 em),
    // the same for every font. Results are in pixels (units x scaleFactor), as the game expects.
    public class TextGenerator
    {
        internal UI.Text owner;
        static readonly Regex Tags = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>");
        internal const float LineHeight = 1.15f;

        public int characterCountVisible => owner == null ? 0 : owner.VisibleCharacters();
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            float w = 0f;
            foreach (var line in Lines(str, settings, settings.fontSize)) w = Mathf.Max(w, line.width);
            return w * Scale(settings);
        }
        public float GetPreferredHeight(string str, TextGenerationSettings settings) => Height(Lines(str, settings, settings.fontSize).Count, settings.fontSize, settings.lineSpacing) * Scale(settings);

        static float Scale(TextGenerationSettings s) => s.scaleFactor > 0f ? s.scaleFactor : 1f;
        internal static string Visible(string str, bool richText) => richText ? Tags.Replace(str ?? "", "") : str ?? "";
        internal static float Height(int lines, int size, float spacing) => lines == 0 ? 0f : size * LineHeight * (1f + (lines - 1) * spacing);
        static float Advance(char c)
        {
            if (c == ' ' || "il.,:;'|!jI".IndexOf(c) >= 0) return .26f;
            if ("frt()[]{}\"-/".IndexOf(c) >= 0) return .36f;
            if (c >= '0' && c <= '9') return .55f;
            if (c == 'M' || c == 'W' || c == '@' || c == '%') return .82f;
            if (c == 'm' || c == 'w') return .76f;
            if (char.IsUpper(c)) return .62f;
            if (char.IsLower(c)) return .5f;
            return .55f;
        }

        internal struct Line { public float width; public int end; }
        // Lines as laid out: explicit breaks, plus word wrap at the extents' width when wrapping (a word longer
        // than the width is cut). end is the index just past the line (its break included) in the visible text.
        internal static List<Line> Lines(string str, TextGenerationSettings s, int size)
        {
            string text = Visible(str, s.richText);
            var lines = new List<Line>();
            if (text.Length == 0) return lines;
            float limit = s.horizontalOverflow == HorizontalWrapMode.Wrap && s.generationExtents.x > 0f ? s.generationExtents.x : float.MaxValue;
            float em = size * (s.fontStyle == FontStyle.Bold || s.fontStyle == FontStyle.BoldAndItalic ? 1.05f : 1f);
            for (int start = 0; ; )
            {
                int nl = text.IndexOf('\n', start), stop = nl < 0 ? text.Length : nl, from = start;
                while (true)
                {
                    int fit = from; float w = 0f;
                    while (fit < stop && w + Advance(text[fit]) * em <= limit) w += Advance(text[fit++]) * em;
                    if (fit >= stop) { lines.Add(new Line { width = w, end = nl < 0 ? stop : nl + 1 }); break; }
                    int cut = fit;
                    for (int i = fit; i > from; i--) if (text[i] == ' ') { cut = i; break; }
                    if (cut == from) cut = System.Math.Max(fit, from + 1);
                    float lw = 0f; int last = cut; while (last > from && text[last - 1] == ' ') last--;
                    for (int i = from; i < last; i++) lw += Advance(text[i]) * em;
                    while (cut < stop && text[cut] == ' ') cut++;
                    if (cut >= stop) { lines.Add(new Line { width = lw, end = nl < 0 ? stop : nl + 1 }); break; }
                    lines.Add(new Line { width = lw, end = cut });
                    from = cut;
                }
                if (nl < 0) return lines;
                start = nl + 1;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        string value = "";
        TextGenerator generator, layoutGenerator;

        public Text() { color = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f); }

        public virtual string text { get => value; set => this.value = value ?? ""; }
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public float lineSpacing { get; set; } = 1f;
        public bool supportRichText { get; set; } = true;
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
        public HorizontalWrapMode horizontalOverflow { get; set; }
        public VerticalWrapMode verticalOverflow { get; set; }

        public TextGenerator cachedTextGenerator => generator != null && generator.owner == this ? generator : generator = new TextGenerator { owner = this };
        public TextGenerator cachedTextGeneratorForLayout => layoutGenerator ??= new TextGenerator();
        public float pixelsPerUnit { get { var c = GetComponentInParent<Canvas>(); return c == null ? 1f : c.scaleFactor; } }
        public virtual float preferredWidth => cachedTextGeneratorForLayout.GetPreferredWidth(value, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit;
        public virtual float preferredHeight => cachedTextGeneratorForLayout.GetPreferredHeight(value, GetGenerationSettings(new Vector2(rectTransform.rect.size.x, 0f))) / pixelsPerUnit;

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            font = font, fontSize = fontSize, fontStyle = fontStyle, lineSpacing = lineSpacing, richText = supportRichText,
            scaleFactor = pixelsPerUnit, horizontalOverflow = horizontalOverflow, verticalOverflow = verticalOverflow, generationExtents = extents
        };

        // Characters shown in the rect: all of them, unless lines are cut off at the bottom (Truncate). Best fit
        // picks the largest size in range whose lines fit.
        internal int VisibleCharacters()
        {
            Vector2 box = rectTransform.rect.size;
            var s = GetGenerationSettings(box);
            int size = fontSize;
            if (resizeTextForBestFit)
                for (size = resizeTextMaxSize; size > resizeTextMinSize; size--)
                {
                    var fit = TextGenerator.Lines(value, s, size);
                    float w = 0f; foreach (var l in fit) w = Mathf.Max(w, l.width);
                    if (TextGenerator.Height(fit.Count, size, lineSpacing) <= box.y && (horizontalOverflow == HorizontalWrapMode.Overflow || w <= box.x)) break;
                }
            var lines = TextGenerator.Lines(value, s, size);
            int shown = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                if (verticalOverflow == VerticalWrapMode.Truncate && TextGenerator.Height(i + 1, size, lineSpacing) > box.y + .01f) break;
                shown = lines[i].end;
            }
            return shown;
        }
    }
}
