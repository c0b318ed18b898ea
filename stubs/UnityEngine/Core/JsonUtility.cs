// Stand-in for the engine (not the engine): Core. Only what the game calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    // Field-based JSON as the game's comments describe: public fields of [Serializable] types, arrays and List<T>,
    // nested serializable types; properties and dictionaries are not written. No serialized game type holds an
    // engine object (asset or component), so those fields are left out.
    public static class JsonUtility
    {
        const int MaxDepth = 10;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default;
            JsonDocument doc;
            try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("FromJson: the text is not valid JSON (" + e.Message + ")"); }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("FromJson: the text must hold one JSON object { ... }");
                // Any T is created here with Activator, unlike Unity, which throws for a T that
                // derives from MonoBehaviour or ScriptableObject and sends the caller to
                // FromJsonOverwrite.
                return (T)ReadInto(Activator.CreateInstance(typeof(T), true), doc.RootElement, 0);
            }
        }

        // ---- fields ----
        static FieldInfo[] SerializedFields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var f)) return f;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType) chain.Insert(0, t);
                var list = new List<FieldInfo>();
                // Only public fields pass the test below, so a private field marked
                // [SerializeField] is neither written nor read in this stub, unlike Unity, which
                // serializes such fields too.
                foreach (var t in chain)
                    foreach (var fi in t.GetFields(Fields))
                        if (!fi.IsInitOnly && !fi.IsLiteral && !fi.IsDefined(typeof(NonSerializedAttribute), false) && fi.IsPublic && Supported(fi.FieldType)) list.Add(fi);
                return fieldCache[type] = list.ToArray();
            }
        }
        static bool IsSerializableType(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericType;
        /// <summary>
        /// A field whose type is an engine object (asset or component) fails this test and is left
        /// out of the JSON, unlike Unity's ToJson, which writes such a reference as an object
        /// holding its instance ID.
        /// </summary>
        static bool Supported(Type t)
        {
            if (Scalar(t) || EngineStruct(t) != null) return true;
            var e = ElementType(t);
            if (e != null) return ElementType(e) == null && (Scalar(e) || EngineStruct(e) != null || IsSerializableType(e));
            return IsSerializableType(t) && !t.IsArray;
        }
        static bool Scalar(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);
        static Type ElementType(Type t) => t.IsArray ? (t.GetArrayRank() == 1 ? t.GetElementType() : null) : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        // The engine value types that the game's serialized types hold, written as their parts ("json:field" where
        // the names differ).
        static string[] EngineStruct(Type t)
        {
            if (t == typeof(Vector2)) return new[] { "x", "y" };
            if (t == typeof(Vector3)) return new[] { "x", "y", "z" };
            if (t == typeof(Quaternion)) return new[] { "x", "y", "z", "w" };
            if (t == typeof(Color)) return new[] { "r", "g", "b", "a" };
            if (t == typeof(Bounds)) return new[] { "center:mid", "extents:half" };
            return null;
        }
        static (string json, MemberInfo member) EngineMember(Type t, string spec)
        {
            int c = spec.IndexOf(':');
            string json = c < 0 ? spec : spec.Substring(0, c), name = c < 0 ? spec : spec.Substring(c + 1);
            return (json, (MemberInfo)t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? t.GetProperty(name));
        }

        // ---- writing ----
        static void Indent(StringBuilder sb, bool pretty, int depth) { if (pretty) sb.Append('\n').Append(' ', depth * 4); }
        static void WriteObject(StringBuilder sb, object obj, bool pretty, int depth)
        {
            var t = obj.GetType();
            var names = EngineStruct(t);
            sb.Append('{');
            bool first = true;
            if (names != null)
                foreach (var spec in names)
                {
                    var (json, m) = EngineMember(t, spec);
                    if (m == null) continue;
                    var v = m is FieldInfo fi ? fi.GetValue(obj) : ((PropertyInfo)m).GetValue(obj);
                    WriteMember(sb, json, v, v.GetType(), pretty, depth, ref first);
                }
            else
                foreach (var f in SerializedFields(t))
                {
                    if (depth >= MaxDepth && !Scalar(f.FieldType) && EngineStruct(f.FieldType) == null) continue;
                    WriteMember(sb, f.Name, f.GetValue(obj), f.FieldType, pretty, depth, ref first);
                }
            if (!first) Indent(sb, pretty, depth);
            sb.Append('}');
        }
        static void WriteMember(StringBuilder sb, string name, object value, Type type, bool pretty, int depth, ref bool first)
        {
            if (!first) sb.Append(',');
            first = false;
            Indent(sb, pretty, depth + 1);
            WriteString(sb, name);
            sb.Append(pretty ? ": " : ":");
            WriteValue(sb, value, type, pretty, depth + 1);
        }
        static void WriteValue(StringBuilder sb, object v, Type type, bool pretty, int depth)
        {
            if (type == typeof(string)) { WriteString(sb, (string)v ?? ""); return; }
            if (type == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (type.IsEnum) { sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)); return; }
            if (type == typeof(float)) { sb.Append(Number(((float)v).ToString("R", CultureInfo.InvariantCulture))); return; }
            if (type == typeof(double)) { sb.Append(Number(((double)v).ToString("R", CultureInfo.InvariantCulture))); return; }
            if (type == typeof(char)) { sb.Append((int)(char)v); return; }
            if (type.IsPrimitive) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            var e = ElementType(type);
            if (e != null)
            {
                sb.Append('[');
                int n = 0;
                if (v is IList list)
                    foreach (var item in list)
                    {
                        if (n++ > 0) sb.Append(',');
                        Indent(sb, pretty, depth + 1);
                        WriteValue(sb, item ?? Default(e), e, pretty, depth + 1);
                    }
                if (n > 0) Indent(sb, pretty, depth);
                sb.Append(']');
                return;
            }
            WriteObject(sb, v ?? Default(type), pretty, depth);
        }
        static object Default(Type t) => t == typeof(string) ? "" : Activator.CreateInstance(t, true);
        static string Number(string s) => s == "NaN" || s.Contains("Infinity") || s.IndexOfAny(new[] { '.', 'E' }) >= 0 ? s : s + ".0";
        static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char ch in s)
                switch (ch)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default: if (ch < 0x20) sb.Append("\\u").Append(((int)ch).ToString("x4")); else sb.Append(ch); break;
                }
            sb.Append('"');
        }

        // ---- reading ----
        static object ReadInto(object obj, JsonElement el, int depth)
        {
            var t = obj.GetType();
            var names = EngineStruct(t);
            if (names != null)
            {
                foreach (var spec in names)
                {
                    var (json, m) = EngineMember(t, spec);
                    if (m == null || !el.TryGetProperty(json, out var p)) continue;
                    var mt = m is FieldInfo fi ? fi.FieldType : ((PropertyInfo)m).PropertyType;
                    if (!TryRead(p, mt, depth, out var v)) continue;
                    if (m is FieldInfo f2) f2.SetValue(obj, v); else if (((PropertyInfo)m).CanWrite) ((PropertyInfo)m).SetValue(obj, v);
                }
                return obj;
            }
            foreach (var f in SerializedFields(t))
                if (el.TryGetProperty(f.Name, out var p) && TryRead(p, f.FieldType, depth + 1, out var v)) f.SetValue(obj, v);
            return obj;
        }
        static bool TryRead(JsonElement el, Type type, int depth, out object value)
        {
            value = null;
            try
            {
                if (type == typeof(string)) { if (el.ValueKind != JsonValueKind.String) return false; value = el.GetString(); return true; }
                if (type == typeof(bool)) { if (el.ValueKind == JsonValueKind.True || el.ValueKind == JsonValueKind.False) { value = el.GetBoolean(); return true; } if (el.ValueKind == JsonValueKind.Number) { value = el.GetDouble() != 0; return true; } return false; }
                if (type.IsEnum || (type.IsPrimitive && type != typeof(bool)))
                {
                    if (el.ValueKind != JsonValueKind.Number) return false;
                    var under = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
                    object n = under == typeof(float) || under == typeof(double) ? Convert.ChangeType(el.GetDouble(), under, CultureInfo.InvariantCulture)
                        : el.TryGetInt64(out long l) ? Convert.ChangeType(l, under, CultureInfo.InvariantCulture) : Convert.ChangeType(Math.Round(el.GetDouble()), under, CultureInfo.InvariantCulture);
                    value = type.IsEnum ? Enum.ToObject(type, n) : n;
                    return true;
                }
                var e = ElementType(type);
                if (e != null)
                {
                    if (el.ValueKind != JsonValueKind.Array) return false;
                    var items = new List<object>();
                    foreach (var item in el.EnumerateArray()) items.Add(TryRead(item, e, depth + 1, out var iv) ? iv : Default(e));
                    if (type.IsArray) { var arr = Array.CreateInstance(e, items.Count); for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i); value = arr; }
                    else { var list = (IList)Activator.CreateInstance(type); foreach (var i in items) list.Add(i); value = list; }
                    return true;
                }
                if (el.ValueKind != JsonValueKind.Object || depth > MaxDepth) return false;
                value = ReadInto(Activator.CreateInstance(type, true), el, depth);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidCastException) { return false; }
        }
    }
}
