// Stand-in for the engine (not the engine): rendering, textures, render targets, screenshots. Only what the game calls.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32, RGBAHalf }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum CubemapFace { PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }
    public enum RenderTextureFormat { Default, ARGB32 }

    public class Texture : Object
    {
        internal int w, h;
        public int width => w;
        public int height => h;
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int mipmapCount { get; private protected set; } = 1;

        internal static int MipCount(int w, int h, bool chain) { int n = 1, s = Math.Max(w, h); if (chain) while (s > 1) { s >>= 1; n++; } return n; }

        // Pixels this texture holds for readers (row 0 at the bottom), or null where only the GPU would have them.
        internal virtual Color[] Pixels => null;

        /// <summary>
        /// Samples bilinearly whatever filterMode is set; in Unity, Graphics.Blit reads a
        /// Point-filtered source by nearest pixel. Only GetPixelBilinear is always bilinear there.
        /// </summary>
        internal Color Sample(Color[] px, int pw, int ph, float u, float v)
        {
            float x = u * pw - 0.5f, y = v * ph - 0.5f;
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0;
            Color At(int i, int j) => px[Wrap(j, ph) * pw + Wrap(i, pw)];
            Color L(Color a, Color b, float t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
            return L(L(At(x0, y0), At(x0 + 1, y0), fx), L(At(x0, y0 + 1), At(x0 + 1, y0 + 1), fx), fy);
        }

        internal int Wrap(int i, int n)
        {
            if (wrapMode == TextureWrapMode.Repeat) { i %= n; return i < 0 ? i + n : i; }
            return i < 0 ? 0 : i >= n ? n - 1 : i;
        }
    }

    public sealed class Texture2D : Texture
    {
        Color[] px;
        bool readable = true;
        readonly TextureFormat format;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture2D: width and height must be positive");
            w = width; h = height; format = textureFormat; mipmapCount = MipCount(width, height, mipChain);
            px = new Color[width * height];
        }

        /// <summary>
        /// A texture given up by Apply(makeNoLongerReadable) blits as a blank image in this stub.
        /// In Unity its GPU copy still draws and blits. Edits made with SetPixel(s) reach Blit here
        /// without Apply, but in Unity they reach the GPU only after Apply.
        /// </summary>
        internal override Color[] Pixels => readable ? px : null;
        internal override Object CloneForInstantiate() { var t = (Texture2D)base.CloneForInstantiate(); t.px = (Color[])px.Clone(); return t; }
        void Check() { if (!readable) throw new InvalidOperationException("Texture2D '" + name + "': its pixels were given up by Apply(makeNoLongerReadable)"); }

        internal static Color Store(TextureFormat f, Color c)
        {
            return f == TextureFormat.RGBAHalf ? new Color((float)(Half)c.r, (float)(Half)c.g, (float)(Half)c.b, (float)(Half)c.a)
                : new Color(Q(c.r), Q(c.g), Q(c.b), Q(c.a));
        }
        static float Q(float v) => (float)Math.Round(Math.Clamp(v, 0f, 1f) * 255f) / 255f;

        public void SetPixel(int x, int y, Color color) { Check(); px[Wrap(y, h) * w + Wrap(x, w)] = Store(format, color); }
        public Color GetPixel(int x, int y) { Check(); return px[Wrap(y, h) * w + Wrap(x, w)]; }
        public Color GetPixelBilinear(float u, float v) { Check(); return Sample(px, w, h, u, v); }
        public void SetPixels(Color[] colors) { Check(); SetPixels(0, 0, w, h, colors); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            Check();
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            if (x < 0 || y < 0 || x + blockWidth > w || y + blockHeight > h) throw new ArgumentException("SetPixels: the block does not fit in " + w + "x" + h);
            if (colors.Length < blockWidth * blockHeight) throw new ArgumentException("SetPixels: fewer colours than the block has pixels");
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) px[(y + j) * w + x + i] = Store(format, colors[j * blockWidth + i]);
        }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { Check(); if (makeNoLongerReadable) readable = false; }

        // Copies from RenderTexture.active, or from the screen when none is active; nothing is ever drawn, so the
        // screen reads back blank (opaque black) and a render texture gives whatever was blitted into it.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            Check();
            var rt = RenderTexture.active;
            int sw = rt != null ? rt.width : Screen.width, sh = rt != null ? rt.height : Screen.height;
            Color[] src = rt != null ? rt.Buffer : null;
            int x0 = (int)source.xMin, y0 = (int)source.yMin, rw = (int)source.width, rh = (int)source.height;
            for (int j = 0; j < rh; j++)
                for (int i = 0; i < rw; i++)
                {
                    int sx = x0 + i, sy = y0 + j, dx = destX + i, dy = destY + j;
                    if (sx < 0 || sy < 0 || sx >= sw || sy >= sh || dx < 0 || dy < 0 || dx >= w || dy >= h) continue;
                    px[dy * w + dx] = Store(format, src != null ? src[sy * sw + sx] : Color.black);
                }
        }

        public byte[] EncodeToPNG() { Check(); return Png.Encode(px, w, h); }
    }

    public sealed class Cubemap : Texture
    {
        Color[][] faces = new Color[6][];
        bool readable = true;
        readonly TextureFormat format;

        public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0) throw new ArgumentException("Cubemap: width must be positive");
            w = h = width; format = textureFormat; mipmapCount = MipCount(width, width, mipChain);
            for (int i = 0; i < 6; i++) faces[i] = new Color[width * width];
        }

        internal override Object CloneForInstantiate() { var c = (Cubemap)base.CloneForInstantiate(); c.faces = Array.ConvertAll(faces, f => (Color[])f.Clone()); return c; }
        int Face(CubemapFace face) { if (!readable) throw new InvalidOperationException("Cubemap '" + name + "': its pixels were given up by Apply(makeNoLongerReadable)"); if (face < 0 || (int)face > 5) throw new ArgumentException("Cubemap: no face " + face); return (int)face; }
        public void SetPixels(Color[] colors, CubemapFace face, int miplevel = 0)
        {
            int f = Face(face);
            // Mip levels above 0 are dropped silently in this stub, unlike Unity, which writes the
            // pixels into that mip level.
            if (miplevel != 0) return;
            if (colors == null || colors.Length < w * w) throw new ArgumentException("SetPixels: fewer colours than the face has pixels");
            for (int i = 0; i < w * w; i++) faces[f][i] = Texture2D.Store(format, colors[i]);
        }
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { Face(CubemapFace.PositiveX); if (makeNoLongerReadable) readable = false; }
    }

    public class RenderTexture : Texture
    {
        Color[] buffer;
        public static RenderTexture active { get; set; }

        /// <summary>
        /// Depth and format are ignored here, so every render texture holds plain colours. In Unity
        /// they choose the depth buffer and the colour format.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format = RenderTextureFormat.Default)
        { w = width; h = height; }

        // What a reader gets back: blank (opaque black) until something readable is blitted in.
        internal Color[] Buffer { get { if (buffer == null || buffer.Length != w * h) { buffer = new Color[w * h]; Array.Fill(buffer, Color.black); } return buffer; } }
        internal override Color[] Pixels => Buffer;

        /// <summary>
        /// Always makes a new texture, and ReleaseTemporary destroys it. In Unity, temporary
        /// textures come from a pool and go back to it, so an earlier texture may be handed out
        /// again.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
            => new RenderTexture(width, height, depthBuffer, format);
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) { if (active == temp) active = null; temp.buffer = null; Destroy(temp); } }
    }

    public static class Graphics
    {
        // No GPU: the target receives the source's pixels, resampled bilinearly, where the source's pixels are
        // readable here; otherwise it holds a blank image. A null target is the screen, which shows nothing.
        public static void Blit(Texture source, RenderTexture dest)
        {
            if (dest == null) return;
            Color[] dst = dest.Buffer, src = source != null ? source.Pixels : null;
            int dw = dest.width, dh = dest.height;
            for (int j = 0; j < dh; j++)
                for (int i = 0; i < dw; i++)
                    dst[j * dw + i] = src != null ? source.Sample(src, source.width, source.height, (i + 0.5f) / dw, (j + 0.5f) / dh) : Color.black;
        }
    }

    public static class ScreenCapture
    {
        // Nothing is drawn here, so a screenshot is a blank (opaque black) image the size of the screen.
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            // Writes the file at once, before this call returns. In Unity the screenshot is taken
            // after the frame has rendered, so the file appears later.
            int s = Math.Max(1, superSize);
            string dir = Path.GetDirectoryName(Path.GetFullPath(filename));
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllBytes(filename, Png.Encode(null, Screen.width * s, Screen.height * s));
        }

        public static Texture2D CaptureScreenshotAsTexture(int superSize = 1)
        {
            int s = Math.Max(1, superSize);
            var t = new Texture2D(Screen.width * s, Screen.height * s, TextureFormat.RGBA32, false);
            var px = new Color[t.width * t.height]; Array.Fill(px, Color.black); t.SetPixels(px);
            return t;
        }
    }

    // PNG writer (8-bit RGBA, zlib stream, CRC-32); rows go top first, the texture's row 0 is the bottom. No pixels: opaque black.
    static class Png
    {
        static readonly uint[] crcTable = MakeTable();
        static uint[] MakeTable()
        {
            var t = new uint[256];
            for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; t[n] = c; }
            return t;
        }
        static uint Crc(byte[] data, int start, int count)
        {
            uint c = 0xFFFFFFFFu;
            for (int i = start; i < start + count; i++) c = crcTable[(c ^ data[i]) & 0xFF] ^ (c >> 8);
            return c ^ 0xFFFFFFFFu;
        }
        static void BE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) buf[i] = (byte)type[i];
            Array.Copy(data, 0, buf, 4, data.Length);
            BE(s, (uint)data.Length); s.Write(buf, 0, buf.Length); BE(s, Crc(buf, 0, buf.Length));
        }
        static byte B(float v) => (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);

        public static byte[] Encode(Color[] px, int w, int h)
        {
            var raw = new byte[(w * 4 + 1) * h];
            for (int y = 0, o = 0; y < h; y++)
            {
                raw[o++] = 0;
                int row = (h - 1 - y) * w;
                for (int x = 0; x < w; x++)
                {
                    if (px == null) { o += 3; raw[o++] = 255; continue; }
                    Color c = px[row + x]; raw[o++] = B(c.r); raw[o++] = B(c.g); raw[o++] = B(c.b); raw[o++] = B(c.a);
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Fastest, true)) zs.Write(raw, 0, raw.Length);
            var ihdr = new MemoryStream();
            BE(ihdr, (uint)w); BE(ihdr, (uint)h); ihdr.WriteByte(8); ihdr.WriteByte(6); ihdr.WriteByte(0); ihdr.WriteByte(0); ihdr.WriteByte(0);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            Chunk(png, "IHDR", ihdr.ToArray()); Chunk(png, "IDAT", z.ToArray()); Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
    }
}
