// Stand-in for the engine (not the engine): text, fonts and text measuring. Only what the game calls.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }

    // No glyphs here: a font is a named blank object; text is measured by TextGenerator's own metrics.
    public sealed class Font : Object
    {
        Font() { }
        Font(string name) { this.name = name; }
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
        public int fontSize;
        public FontStyle fontStyle;
        public float lineSpacing;
        public float scaleFactor;
        public HorizontalWrapMode horizontalOverflow;
        public Vector2 generationExtents;
    }

    // Measures with a fixed proportional metric (advance per character class in ems, bold 5% wider, line
    // height 1.15 em of the line's largest size), the same for every font; rich text <b> and <size=n> count.
    // Results are in pixels (units x scaleFactor), as the game expects.
    public class TextGenerator
    {
        internal UI.Text owner;
        static readonly Regex Tags = new Regex("</?(b|i|color|size|material|quad)(=[^>]*)?>");
        const float LineHeight = 1.15f;

        public int characterCountVisible => owner == null ? 0 : owner.VisibleCharacters();
        public float GetPreferredWidth(string str, TextGenerationSettings settings)
        {
            float w = 0f;
            foreach (var line in Lines(str, settings, settings.fontSize)) w = Mathf.Max(w, line.width);
            return w * Scale(settings);
        }
        public float GetPreferredHeight(string str, TextGenerationSettings settings) => Height(Lines(str, settings, settings.fontSize), -1, settings.lineSpacing) * Scale(settings);

        static float Scale(TextGenerationSettings s) => s.scaleFactor > 0f ? s.scaleFactor : 1f;
        internal static string Visible(string str) => Tags.Replace(str ?? "", "");
        // Height of the first n lines (all when n < 0): the first line's height, then each next line's times spacing.
        internal static float Height(List<Line> lines, int n, float spacing)
        {
            float h = 0f;
            for (int i = 0; i < lines.Count && (n < 0 || i < n); i++) h += lines[i].height * LineHeight * (i == 0 ? 1f : spacing);
            return h;
        }
        // The part of a line below its baseline: a line still shows when only that is cut off.
        internal static float Descent(Line line) => .2f * line.height * LineHeight;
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
        // Visible characters with their advance and size, tags applied.
        static List<(char c, float adv, int size)> Glyphs(string str, int size, FontStyle style)
        {
            var list = new List<(char, float, int)>();
            var sizes = new Stack<int>(); int bold = style == FontStyle.Bold || style == FontStyle.BoldAndItalic ? 1 : 0;
            str ??= "";
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '<')
                {
                    var m = Tags.Match(str, i);
                    if (m.Success && m.Index == i)
                    {
                        string tag = m.Groups[1].Value; bool close = str[i + 1] == '/';
                        if (tag == "b") bold += close ? -1 : 1;
                        else if (tag == "size") { if (close) { if (sizes.Count > 0) sizes.Pop(); } else sizes.Push(int.TryParse(m.Groups[2].Value.TrimStart('='), out int n) ? n : size); }
                        i += m.Length - 1; continue;
                    }
                }
                int sz = sizes.Count > 0 ? sizes.Peek() : size;
                list.Add((str[i], Advance(str[i]) * sz * (bold > 0 ? 1.05f : 1f), sz));
            }
            return list;
        }

        internal struct Line { public float width, height; public int end; }
        // Lines as laid out: explicit breaks, plus word wrap at the extents' width when wrapping (a word longer
        // than the width is cut). end is the index just past the line (its break included) in the visible text;
        // height is the line's largest size.
        internal static List<Line> Lines(string str, TextGenerationSettings s, int size)
        {
            var g = Glyphs(str, size, s.fontStyle);
            var lines = new List<Line>();
            if (g.Count == 0) return lines;
            float limit = s.horizontalOverflow == HorizontalWrapMode.Wrap && s.generationExtents.x > 0f ? s.generationExtents.x : float.MaxValue;
            void Add(int from, int last, int end)
            {
                float w = 0f; int h = 0;
                for (int i = from; i < end && i < g.Count && g[i].c != '\n'; i++) h = System.Math.Max(h, g[i].size);
                for (int i = from; i < last; i++) w += g[i].adv;
                lines.Add(new Line { width = w, height = h > 0 ? h : size, end = end });
            }
            for (int start = 0; ; )
            {
                int stop = start; while (stop < g.Count && g[stop].c != '\n') stop++;
                int next = stop < g.Count ? stop + 1 : stop, from = start;
                while (true)
                {
                    int fit = from; float w = 0f;
                    while (fit < stop && w + g[fit].adv <= limit) w += g[fit++].adv;
                    if (fit >= stop) { Add(from, stop, next); break; }
                    int cut = fit;
                    for (int i = fit; i > from; i--) if (g[i].c == ' ') { cut = i; break; }
                    if (cut == from) cut = System.Math.Max(fit, from + 1);
                    int last = cut; while (last > from && g[last - 1].c == ' ') last--;
                    while (cut < stop && g[cut].c == ' ') cut++;
                    if (cut >= stop) { Add(from, last, next); break; }
                    Add(from, last, cut);
                    from = cut;
                }
                if (stop >= g.Count) return lines;
                start = next;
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
        public HorizontalWrapMode horizontalOverflow { get; set; }

        public TextGenerator cachedTextGenerator => generator != null && generator.owner == this ? generator : generator = new TextGenerator { owner = this };
        public TextGenerator cachedTextGeneratorForLayout => layoutGenerator ??= new TextGenerator();
        public float pixelsPerUnit { get { var c = GetComponentInParent<Canvas>(); return c == null ? 1f : c.scaleFactor; } }
        public virtual float preferredWidth => cachedTextGeneratorForLayout.GetPreferredWidth(value, GetGenerationSettings(Vector2.zero)) / pixelsPerUnit;
        public virtual float preferredHeight => cachedTextGeneratorForLayout.GetPreferredHeight(value, GetGenerationSettings(new Vector2(rectTransform.rect.size.x, 0f))) / pixelsPerUnit;

        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            fontSize = fontSize, fontStyle = fontStyle, lineSpacing = lineSpacing, scaleFactor = pixelsPerUnit,
            horizontalOverflow = horizontalOverflow, generationExtents = extents
        };

        // Characters shown in the rect: all of them, unless lines are cut off above their baseline at its bottom.
        internal int VisibleCharacters()
        {
            Vector2 box = rectTransform.rect.size;
            var lines = TextGenerator.Lines(value, GetGenerationSettings(box), fontSize);
            int shown = 0;
            for (int i = 0; i < lines.Count; i++)
            {
                if (TextGenerator.Height(lines, i + 1, lineSpacing) - TextGenerator.Descent(lines[i]) > box.y + .01f) break;
                shown = lines[i].end;
            }
            return shown;
        }
    }
}
