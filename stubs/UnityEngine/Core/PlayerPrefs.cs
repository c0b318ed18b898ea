// Stand-in for the engine (not the engine): Core. Only what the game calls.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    // Kept in persistentDataPath/PlayerPrefs.json; loaded on first use, written on Save and at quit.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> cache;
        /// <summary>
        /// Unity keeps these values in a per-platform store, such as the Windows registry, not in
        /// this JSON file.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Prefs
        {
            get
            {
                if (cache != null) return cache;
                cache = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath) && JsonNode.Parse(File.ReadAllText(FilePath)) is JsonObject o)
                        foreach (var kv in o)
                            if (kv.Value is JsonValue v)
                            {
                                // Numbers that are not integers are dropped on load, so float
                                // values, which Unity's PlayerPrefs does store, do not survive
                                // here.
                                if (v.GetValueKind() == JsonValueKind.String) cache[kv.Key] = v.GetValue<string>();
                                else if (v.TryGetValue(out int i)) cache[kv.Key] = i;
                            }
                }
                catch (System.Exception e) when (e is IOException || e is JsonException) { }
                return cache;
            }
        }

        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteKey(string key) => Prefs.Remove(key);
        public static void SetInt(string key, int value) => Prefs[key] = value;
        public static void SetString(string key, string value) => Prefs[key] = value ?? "";
        public static int GetInt(string key, int defaultValue) => Prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void Save()
        {
            if (cache == null) return;
            var o = new JsonObject();
            foreach (var kv in cache) o[kv.Key] = kv.Value is int i ? JsonValue.Create(i) : JsonValue.Create((string)kv.Value);
            var tmp = FilePath + ".tmp";
            File.WriteAllText(tmp, o.ToJsonString());
            File.Move(tmp, FilePath, true);
        }
        internal static void DropCache() => cache = null;
    }
}
