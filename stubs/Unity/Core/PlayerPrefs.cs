// Stand-in for UnityEngine.PlayerPrefs (kept in a file: $ZALRITOR_PLAYERPREFS or zalritor-playerprefs.json in the temp dir).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static partial class PlayerPrefs
    {
        static Dictionary<string, object> data;
        static string FilePath => Environment.GetEnvironmentVariable("ZALRITOR_PLAYERPREFS") is { Length: > 0 } p ? p : Path.Combine(Path.GetTempPath(), "zalritor-playerprefs.json");
        static Dictionary<string, object> D
        {
            get
            {
                if (data != null) return data;
                data = new Dictionary<string, object>();
                try
                {
                    var raw = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath));
                    foreach (var kv in raw)
                        data[kv.Key] = kv.Value[0] == "i" ? int.Parse(kv.Value[1], CultureInfo.InvariantCulture)
                            : kv.Value[0] == "f" ? float.Parse(kv.Value[1], CultureInfo.InvariantCulture) : kv.Value[1];
                }
                catch (Exception) { }
                return data;
            }
        }
        static void Save()
        {
            var raw = new Dictionary<string, string[]>();
            foreach (var kv in D)
                raw[kv.Key] = kv.Value switch
                {
                    int i => new[] { "i", i.ToString(CultureInfo.InvariantCulture) },
                    float f => new[] { "f", f.ToString("R", CultureInfo.InvariantCulture) },
                    _ => new[] { "s", (string)kv.Value },
                };
            File.WriteAllText(FilePath, JsonSerializer.Serialize(raw));
        }
        internal static void Clear() { data = new Dictionary<string, object>(); try { File.Delete(FilePath); } catch (Exception) { } }
        /// <summary>
        /// Every set, and every DeleteKey that removes a key, writes the whole file at once,
        /// whereas Unity keeps changes in memory until PlayerPrefs.Save or a normal quit.
        /// </summary>
        static void Set(string key, object v) { D[key] = v; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) => D.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => D.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => D.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void DeleteKey(string key) { if (D.Remove(key)) Save(); }
    }
}
