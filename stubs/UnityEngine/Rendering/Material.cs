// Stand-in for the engine (not the engine): rendering, materials and shaders. Only what the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> idNames = new List<string>();
        static readonly Dictionary<string, Shader> builtIn = new Dictionary<string, Shader>();
        // The properties a shader declares, with their defaults (a float, a colour, or null for a texture); HasProperty is
        // true for them on any material using it. The game is built for the high definition pipeline, so its two stock
        // shaders are present. Shaders loaded as assets are blank: they declare nothing.
        static readonly object white = Color.white, black = Color.black;
        static readonly object[] hdLit = { "_BaseColor", white, "_Color", white, "_BaseColorMap", null, "_MaskMap", null, "_NormalMap", null,
            "_NormalScale", 1f, "_Metallic", 0f, "_Smoothness", 0.5f, "_MetallicRemapMin", 0f, "_MetallicRemapMax", 1f, "_SmoothnessRemapMin", 0f,
            "_SmoothnessRemapMax", 1f, "_EmissiveColor", black, "_ReceivesSSR", 1f, "_SurfaceType", 0f };
        static readonly object[] hdUnlit = { "_UnlitColor", white, "_Color", white, "_UnlitColorMap", null, "_EmissiveColor", black, "_SurfaceType", 0f };

        internal readonly Dictionary<string, object> declared = new Dictionary<string, object>();

        internal Shader() { }
        Shader(string name, object[] props) { this.name = name; for (int i = 0; i < props.Length; i += 2) declared[(string)props[i]] = props[i + 1]; }

        public static Shader Find(string name)
        {
            // Only the two pipeline shaders are found by name; any other name gives null in this
            // stub, whereas Unity also finds every other shader included in the build.
            object[] props = name == "HDRP/Lit" ? hdLit : name == "HDRP/Unlit" ? hdUnlit : null;
            if (props == null) return null;
            lock (builtIn)
            {
                if (!builtIn.TryGetValue(name, out var shader) || shader == null) builtIn[name] = shader = new Shader(name, props);
                return shader;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) { id = idNames.Count; ids[name] = id; idNames.Add(name); }
                return id;
            }
        }
        internal static string IDToName(int id) { lock (ids) return id >= 0 && id < idNames.Count ? idNames[id] : "<" + id + ">"; }
    }

    public class Material : Object
    {
        Shader shader_;
        Dictionary<string, float> floats = new Dictionary<string, float>();
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();
        Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>(), offsets = new Dictionary<string, Vector2>();
        HashSet<string> keywords = new HashSet<string>();

        internal Material() { }
        public Material(Shader shader) { if (shader is null) throw new ArgumentNullException(nameof(shader)); shader_ = shader; name = ""; }
        public Material(Material source)
        {
            if (source is null) throw new ArgumentNullException(nameof(source));
            name = source.name; enableInstancing = source.enableInstancing; CopyFrom(source);
        }
        void CopyFrom(Material s)
        {
            shader_ = s.shader_; floats = new Dictionary<string, float>(s.floats); colors = new Dictionary<string, Color>(s.colors);
            vectors = new Dictionary<string, Vector4>(s.vectors); textures = new Dictionary<string, Texture>(s.textures);
            scales = new Dictionary<string, Vector2>(s.scales); offsets = new Dictionary<string, Vector2>(s.offsets); keywords = new HashSet<string>(s.keywords);
        }
        internal override Object CloneForInstantiate() { var m = (Material)base.CloneForInstantiate(); m.CopyFrom(this); return m; }

        public Shader shader => shader_;
        public bool enableInstancing { get; set; }

        object Default(string name) => shader_ != null && shader_.declared.TryGetValue(name, out var d) ? d : null;
        /// <summary>
        /// This is also true here for a name that was only set on the material, even when its
        /// shader does not declare it; Unity's HasProperty looks at the shader's properties only.
        /// </summary>
        public bool HasProperty(string name) => (shader_ != null && shader_.declared.ContainsKey(name))
            || floats.ContainsKey(name) || colors.ContainsKey(name) || vectors.ContainsKey(name) || textures.ContainsKey(name);

        public void SetFloat(string name, float value) => floats[name] = value;
        public void SetFloat(int id, float value) => SetFloat(Shader.IDToName(id), value);
        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : Default(name) is float f ? f : 0f;
        public int GetInt(string name) => (int)GetFloat(name);
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out var c) ? c : vectors.TryGetValue(name, out var v) ? new Color(v.x, v.y, v.z, v.w) : Default(name) is Color d ? d : default;
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        /// <summary>
        /// Unlike GetColor, an unset name here gives zero rather than the shader's declared
        /// default, so GetVector("_BaseColor") on a fresh HDRP/Lit material is (0,0,0,0), where
        /// Unity returns the default white.
        /// </summary>
        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out var v) ? v : colors.TryGetValue(name, out var c) ? new Vector4(c.r, c.g, c.b, c.a) : default;
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public Texture GetTexture(string name) => textures.TryGetValue(name, out var t) ? t : null;
        public void SetTextureScale(string name, Vector2 value) => scales[name] = value;
        public Vector2 GetTextureScale(string name) => scales.TryGetValue(name, out var v) ? v : Vector2.one;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public Vector2 GetTextureOffset(string name) => offsets.TryGetValue(name, out var v) ? v : Vector2.zero;

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }
}
