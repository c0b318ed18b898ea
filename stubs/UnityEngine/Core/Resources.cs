// Stand-in for the engine (not the engine): Core. Only what the game calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal TextAsset(string text) { this.text = text ?? ""; }
        public string text { get; }
    }

    public class ScriptableObject : Object
    {
        protected ScriptableObject() { }
    }

    // Finds <dir of the game assembly>/Resources/<path>.<ext> and builds a blank asset of the asked type from it.
    public static class Resources
    {
        internal static string gameDirectory;
        internal static string GameDirectory => gameDirectory ?? AppContext.BaseDirectory;
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static T Load<T>(string path) where T : Object
        {
            var type = typeof(T);
            if (loaded.TryGetValue((path, type), out var cached) && cached) return (T)cached;
            var file = Find(path);
            if (file == null) return null;
            var asset = Build(file, type);
            if (asset != null) { if (asset.name == "") asset.name = Path.GetFileNameWithoutExtension(file); loaded[(path, type)] = asset; }
            return (T)asset;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Object.AllLoaded()) if (o is T t) list.Add(t);
            return list.ToArray();
        }

        static string Find(string path)
        {
            var full = Path.Combine(GameDirectory, "Resources", path.Replace('\\', '/'));
            var dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            var name = Path.GetFileName(full);
            foreach (var f in Directory.GetFiles(dir))
                if (Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) return f;
            return null;
        }

        static Object Build(string file, Type type)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            if (type == typeof(TextAsset) || type == typeof(Object)) return new TextAsset(File.ReadAllText(file));
            if (type == typeof(Texture2D))
            {
                var b = File.ReadAllBytes(file);
                // PNG: width and height are big-endian ints at bytes 16 and 20 of the IHDR chunk.
                if (b.Length < 24 || b[0] != 0x89 || b[1] != (byte)'P') return null;
                return new Texture2D(BigEndian(b, 16), BigEndian(b, 20));
            }
            if (type == typeof(AudioClip)) return Wav(file, name);
            // The ScriptableObject is made fresh with default field values, while Unity returns
            // the asset with the values saved in it.
            if (typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract) return (Object)Activator.CreateInstance(type, true);
            // Prefabs are never loaded here: a GameObject or component type gives null, whereas
            // Unity's Resources.Load returns the stored prefab.
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject)) return null;
            var blank = Blank(type, name);
            if (type.Name == "Shader" && blank != null && Regex.Match(File.ReadAllText(file), "^\\s*Shader\\s+\"([^\"]+)\"", RegexOptions.Multiline) is var m && m.Success) blank.name = m.Groups[1].Value;
            return blank;
        }

        // Other assets: a blank object of the type, made with its parameterless constructor, or one whose
        // parameters are engine objects (each a blank of its own type).
        static Object Blank(Type type, string name)
        {
            if (type.IsAbstract) return null;
            ConstructorInfo best = null;
            foreach (var c in type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (Array.TrueForAll(c.GetParameters(), p => typeof(Object).IsAssignableFrom(p.ParameterType) && p.ParameterType != type) && (best == null || c.GetParameters().Length < best.GetParameters().Length)) best = c;
            }
            if (best == null) return null;
            var args = Array.ConvertAll(best.GetParameters(), p => (object)Blank(p.ParameterType, name));
            var o = (Object)best.Invoke(args);
            o.name = name;
            return o;
        }

        static int BigEndian(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];

        // WAV: the fmt chunk gives channels, rate and bits; the data chunk's size gives the length. Samples stay silent.
        static Object Wav(string file, string name)
        {
            using var r = new BinaryReader(File.OpenRead(file));
            if (r.BaseStream.Length < 12 || new string(r.ReadChars(4)) != "RIFF") return null;
            r.ReadInt32();
            if (new string(r.ReadChars(4)) != "WAVE") return null;
            int channels = 0, rate = 0, bits = 16; long dataBytes = -1;
            while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
            {
                var id = new string(r.ReadChars(4)); long size = r.ReadUInt32(); long next = r.BaseStream.Position + size + (size & 1);
                if (id == "fmt ") { r.ReadInt16(); channels = r.ReadInt16(); rate = r.ReadInt32(); r.ReadInt32(); r.ReadInt16(); bits = r.ReadInt16(); }
                else if (id == "data") { dataBytes = Math.Min(size, r.BaseStream.Length - r.BaseStream.Position); break; }
                r.BaseStream.Position = next;
            }
            if (channels <= 0 || rate <= 0 || dataBytes < 0 || bits < 8) return null;
            int samples = (int)(dataBytes / (channels * (bits / 8)));
            return AudioClip.Create(name, samples, channels, rate);
        }

        internal static void Reset() => loaded.Clear();
    }
}
