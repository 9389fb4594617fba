// Stand-in for the Colyseus SDK's message encoding: JSON text frames {"type":..., "body":{...}} (bodies as plain CLR values).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Colyseus
{
    public static partial class ColyseusJson
    {
        public sealed class Frame
        {
            public string Type;
            public Dictionary<string, object> Body;
            public string Raw;
        }

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
            Converters = { new Vector3Json(), new QuaternionJson() },
        };

        public static string Write(object value) => JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), Options);
        public static T Read<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);

        internal static byte[] Encode(string type, object body)
            => Encoding.UTF8.GetBytes("{\"type\":" + JsonSerializer.Serialize(type) + ",\"body\":" + Write(body) + "}");

        /// <summary>Reads one whole text frame; null once the socket is closing.</summary>
        internal static async Task<Frame> Receive(WebSocket ws)
        {
            var buf = new byte[8192];
            using var ms = new MemoryStream();
            while (true)
            {
                var r = await ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None);
                if (r.MessageType == WebSocketMessageType.Close) return null;
                ms.Write(buf, 0, r.Count);
                if (r.EndOfMessage) break;
            }
            using var doc = JsonDocument.Parse(ms.ToArray());
            var root = doc.RootElement;
            var body = root.TryGetProperty("body", out var b) ? b : default;
            return new Frame
            {
                Type = root.GetProperty("type").GetString(),
                Body = ToClr(body) as Dictionary<string, object> ?? new Dictionary<string, object>(),
                Raw = body.ValueKind == JsonValueKind.Undefined ? "{}" : body.GetRawText(),
            };
        }

        /// <summary>Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, integers long, other numbers double.</summary>
        static object ToClr(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) d[p.Name] = ToClr(p.Value);
                    return d;
                case JsonValueKind.Array:
                    var l = new List<object>();
                    foreach (var x in e.EnumerateArray()) l.Add(ToClr(x));
                    return l;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: return e.TryGetInt64(out var i) ? (object)i : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        sealed class Vector3Json : JsonConverter<Vector3>
        {
            public override Vector3 Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
            {
                var d = JsonSerializer.Deserialize<Dictionary<string, float>>(ref r, o);
                return new Vector3(d.GetValueOrDefault("x"), d.GetValueOrDefault("y"), d.GetValueOrDefault("z"));
            }
            public override void Write(Utf8JsonWriter w, Vector3 v, JsonSerializerOptions o)
            {
                w.WriteStartObject(); w.WriteNumber("x", v.x); w.WriteNumber("y", v.y); w.WriteNumber("z", v.z); w.WriteEndObject();
            }
        }

        sealed class QuaternionJson : JsonConverter<Quaternion>
        {
            public override Quaternion Read(ref Utf8JsonReader r, Type t, JsonSerializerOptions o)
            {
                var d = JsonSerializer.Deserialize<Dictionary<string, float>>(ref r, o);
                return new Quaternion(d.GetValueOrDefault("x"), d.GetValueOrDefault("y"), d.GetValueOrDefault("z"), d.GetValueOrDefault("w"));
            }
            public override void Write(Utf8JsonWriter w, Quaternion q, JsonSerializerOptions o)
            {
                w.WriteStartObject(); w.WriteNumber("x", q.x); w.WriteNumber("y", q.y); w.WriteNumber("z", q.z); w.WriteNumber("w", q.w); w.WriteEndObject();
            }
        }
    }
}
