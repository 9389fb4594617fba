// Stand-in for UnityEngine.JsonUtility (public and [SerializeField] fields, like Unity's serializer; throws ArgumentException on bad JSON).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static partial class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            Write(sb, obj, prettyPrint, 0);
            return sb.ToString();
        }
        static void Write(StringBuilder sb, object v, bool pretty, int ind)
        {
            switch (v)
            {
                case null: sb.Append("{}"); return;
                case string s: sb.Append(JsonSerializer.Serialize(s, relaxed)); return;
                case bool b: sb.Append(b ? "true" : "false"); return;
                case Enum e: sb.Append(Convert.ToInt64(e).ToString(CultureInfo.InvariantCulture)); return;
                case float f: sb.Append(f.ToString("R", CultureInfo.InvariantCulture)); return;
                case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); return;
                case IConvertible c when v.GetType().IsPrimitive: sb.Append(c.ToString(CultureInfo.InvariantCulture)); return;
                case Object o: sb.Append("{\"instanceID\":").Append(o.GetInstanceID()).Append('}'); return;
                case IList l:
                    sb.Append('[');
                    for (int i = 0; i < l.Count; i++) { if (i > 0) sb.Append(','); Line(sb, pretty, ind + 1); Write(sb, l[i], pretty, ind + 1); }
                    if (l.Count > 0) Line(sb, pretty, ind);
                    sb.Append(']'); return;
            }
            sb.Append('{');
            bool first = true;
            foreach (var f in Fields(v.GetType()))
            {
                if (!first) sb.Append(',');
                first = false; Line(sb, pretty, ind + 1);
                sb.Append('"').Append(f.Name).Append(pretty ? "\": " : "\":");
                var x = f.GetValue(v);
                Write(sb, x ?? (f.FieldType == typeof(string) ? "" : typeof(IList).IsAssignableFrom(f.FieldType) ? new object[0] : null), pretty, ind + 1);
            }
            if (!first) Line(sb, pretty, ind);
            sb.Append('}');
        }
        static void Line(StringBuilder sb, bool pretty, int ind) { if (pretty) sb.Append('\n').Append(' ', ind * 4); }
        static IEnumerable<System.Reflection.FieldInfo> Fields(Type t) => EngineHost.SerializedFields(t);
        static readonly JsonSerializerOptions relaxed = new() { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // A MonoBehaviour or ScriptableObject type is created with Activator and filled here,
            // whereas Unity's FromJson throws an ArgumentException for such types.
            var o = Activator.CreateInstance(type, true);
            Fill(o, Parse(json));
            return o;
        }

        static JsonElement Parse(string json)
        {
            JsonElement root;
            try { using var doc = JsonDocument.Parse(json); root = doc.RootElement.Clone(); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
            if (root.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
            return root;
        }
        static void Fill(object o, JsonElement e)
        {
            foreach (var f in Fields(o.GetType()))
                if (e.TryGetProperty(f.Name, out var p))
                    try { f.SetValue(o, Read(p, f.FieldType, f.GetValue(o))); } catch (Exception x) when (x is InvalidOperationException or FormatException or OverflowException) { }
        }
        static object Read(JsonElement p, Type t, object current)
        {
            if (t == typeof(string)) return p.ValueKind == JsonValueKind.String ? p.GetString() : current;
            if (t == typeof(bool)) return p.GetBoolean();
            if (t.IsEnum) return Enum.ToObject(t, p.GetInt64());
            if (t == typeof(float) || t == typeof(double)) return Convert.ChangeType(p.GetDouble(), t, CultureInfo.InvariantCulture);
            if (t.IsPrimitive) return Convert.ChangeType(p.TryGetInt64(out var i) ? i : (long)p.GetDouble(), t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t)) return current;
            if (t.IsArray || typeof(IList).IsAssignableFrom(t))
            {
                if (p.ValueKind != JsonValueKind.Array) return current;
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var items = new List<object>();
                foreach (var x in p.EnumerateArray()) items.Add(Read(x, et, null));
                if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < a.Length; i++) a.SetValue(items[i], i); return a; }
                var l = (IList)Activator.CreateInstance(t); foreach (var x in items) l.Add(x); return l;
            }
            if (p.ValueKind != JsonValueKind.Object) return current;
            var o = current ?? Activator.CreateInstance(t, true);
            Fill(o, p);
            return o;
        }
    }
}
