using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Zalritor.Net.Colyseus
{
    /// <summary>
    /// Type-by-type encoding of argument arrays into a Newtonsoft JToken JSON
    /// tree, wrapped in base64.
    ///
    /// <see cref="Encode"/> takes <c>object[]</c> of scalars / Unity types /
    /// null and produces a base64 JSON-array string; <see cref="Decode"/>
    /// reverses.
    /// </summary>
    public static class StreamSerializer
    {
        /// <summary>
        /// Encode an object array to a base64 JSON string. Each element is
        /// turned into a small <c>{"t": "tag", "v": ...}</c> object so the
        /// receiver can reconstruct exact types on the far side. Null entries
        /// produce <c>{"t":"n"}</c>.
        /// </summary>
        public static string Encode(object[] buffer)
        {
            if (buffer == null || buffer.Length == 0) return "";
            var arr = new JArray();
            foreach (var v in buffer) arr.Add(EncodeOne(v));
            return ToBase64(arr.ToString(Formatting.None));
        }

        /// <summary>
        /// Decode a base64 JSON string back to the object array. Returns empty
        /// on any parse error rather than throwing — packet loss / partial
        /// frames shouldn't crash the receiver.
        /// </summary>
        public static object[] Decode(string base64)
        {
            if (string.IsNullOrEmpty(base64)) return Array.Empty<object>();
            string json;
            try { json = FromBase64(base64); }
            catch (FormatException)
            {
                Debug.LogWarning($"[{nameof(StreamSerializer)}] payload was not valid base64; dropping.");
                return Array.Empty<object>();
            }
            JArray arr;
            try { arr = JArray.Parse(json); }
            catch (JsonException) { return Array.Empty<object>(); }
            var result = new object[arr.Count];
            for (int i = 0; i < arr.Count; i++) result[i] = DecodeOne(arr[i]);
            return result;
        }

        private static JObject EncodeOne(object v)
        {
            switch (v)
            {
                case null:    return new JObject { ["t"] = "n" };
                case int i:   return new JObject { ["t"] = "i", ["v"] = i };
                case long l:  return new JObject { ["t"] = "l", ["v"] = l };
                case float f: return new JObject { ["t"] = "f", ["v"] = f };
                case double d:return new JObject { ["t"] = "d", ["v"] = d };
                case bool b:  return new JObject { ["t"] = "b", ["v"] = b };
                case string s:return new JObject { ["t"] = "s", ["v"] = s };
                case Vector3 v3:
                    return new JObject { ["t"] = "v3", ["x"] = v3.x, ["y"] = v3.y, ["z"] = v3.z };
                case Quaternion q:
                    return new JObject { ["t"] = "q", ["x"] = q.x, ["y"] = q.y, ["z"] = q.z, ["w"] = q.w };
                case byte[] bytes:
                    return new JObject { ["t"] = "ba", ["v"] = Convert.ToBase64String(bytes) };
                default:
                    Debug.LogWarning($"[{nameof(StreamSerializer)}] unsupported type {v.GetType()}; " +
                                     "encoding as string.");
                    return new JObject { ["t"] = "s", ["v"] = v.ToString() };
            }
        }

        private static object DecodeOne(JToken t)
        {
            if (!(t is JObject o)) return null;
            string tag = (string)o["t"];
            switch (tag)
            {
                case "n":  return null;
                case "i":  return (int)o["v"];
                case "l":  return (long)o["v"];
                case "f":  return (float)o["v"];
                case "d":  return (double)o["v"];
                case "b":  return (bool)o["v"];
                case "s":  return (string)o["v"];
                case "v3":
                    return new Vector3((float)o["x"], (float)o["y"], (float)o["z"]);
                case "q":
                    return new Quaternion((float)o["x"], (float)o["y"], (float)o["z"], (float)o["w"]);
                case "ba":
                    string b64 = (string)o["v"];
                    return string.IsNullOrEmpty(b64)
                        ? Array.Empty<byte>()
                        : Convert.FromBase64String(b64);
                default:
                    Debug.LogWarning($"[{nameof(StreamSerializer)}] unknown tag '{tag}'; returning null.");
                    return null;
            }
        }

        private static string ToBase64(string s)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(s));
        }

        private static string FromBase64(string base64) =>
            System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64));
    }
}
