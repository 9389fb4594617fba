// Stand-in for the game's room server: room type "martian" (message protocol of 003's Wire/WireTypes.cs and jobs.md NET)
// as JSON text frames {"type", "body"} over a WebSocket at /matchmake/{create|joinById|joinOrCreate}/{name or id}, plus GET /rooms.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Zalritor.Server
{
    public static class RoomServer
    {
        public static void Map(WebApplication app)
        {
            var rooms = new RoomRegistry();
            app.MapGet("/rooms", () => Results.Content(rooms.Listing(), "application/json"));
            app.Map("/matchmake/{method}/{arg}", async (HttpContext ctx, string method, string arg) =>
            {
                if (!ctx.WebSockets.IsWebSocketRequest) { ctx.Response.StatusCode = 400; return; }
                using var ws = await ctx.WebSockets.AcceptWebSocketAsync();
                JsonObject options = null;
                try { options = JsonNode.Parse(ctx.Request.Query["options"].ToString()) as JsonObject; } catch (JsonException) { }
                await rooms.Serve(ws, method, arg, options ?? new JsonObject());
            });
        }
    }

    /// <summary>One client socket: frames are queued and written in order by one writer task.</summary>
    sealed class Conn
    {
        readonly WebSocket ws;
        readonly Channel<string> outbox = Channel.CreateUnbounded<string>();
        public readonly Task Writer;

        public Conn(WebSocket ws) { this.ws = ws; Writer = Write(); }

        public void Send(string type, JsonNode body)
            => outbox.Writer.TryWrite("{\"type\":" + JsonSerializer.Serialize(type) + ",\"body\":" + (body?.ToJsonString() ?? "{}") + "}");

        public void Complete() => outbox.Writer.TryComplete();

        async Task Write()
        {
            try
            {
                await foreach (var s in outbox.Reader.ReadAllAsync())
                    await ws.SendAsync(Encoding.UTF8.GetBytes(s), WebSocketMessageType.Text, true, CancellationToken.None);
                if (ws.State is WebSocketState.Open or WebSocketState.CloseReceived)
                    await ws.CloseOutputAsync(ws.CloseStatus ?? WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            catch (Exception) { ws.Abort(); }
        }
    }

    sealed class Actor
    {
        public int Id, ViewSeq;
        public string SessionId, Nickname = "";
        public JsonObject Props = new JsonObject();
        public bool Welcomed;
        public Conn Conn;
    }

    sealed class RoomRegistry
    {
        readonly object gate = new object();
        readonly Dictionary<string, MartianRoom> rooms = new Dictionary<string, MartianRoom>();

        public string Listing()
        {
            lock (gate)
                return new JsonArray(rooms.Values.Select(r => (JsonNode)new JsonObject
                {
                    ["roomId"] = r.Id, ["name"] = r.Name, ["clients"] = r.Actors.Count, ["maxClients"] = r.MaxClients,
                    ["locked"] = r.Locked, ["metadata"] = r.Metadata.DeepClone(),
                }).ToArray()).ToJsonString();
        }

        public async Task Serve(WebSocket ws, string method, string arg, JsonObject options)
        {
            var conn = new Conn(ws);
            MartianRoom room = null;
            Actor actor = null;
            lock (gate)
            {
                if (method == "create" || method == "joinOrCreate" && (room = rooms.Values.FirstOrDefault(r => r.Name == arg && !r.Locked)) == null)
                {
                    int max = options["maxClients"] is JsonValue v && v.TryGetValue(out int m) && m > 0 ? m : 16;
                    room = new MartianRoom(NewId(), arg, max);
                    rooms[room.Id] = room;
                }
                else if (method == "joinById" && rooms.TryGetValue(arg, out var byId) && !byId.Locked) room = byId;
                if (room != null) actor = room.Join(conn, NewId());
                else conn.Send("error", new JsonObject
                {
                    ["code"] = 4212,
                    ["message"] = method == "joinById" && rooms.ContainsKey(arg) ? $"room \"{arg}\" is locked" : $"no room \"{arg}\" for {method}",
                });
            }
            if (room != null)
            {
                conn.Send("joined", new JsonObject { ["roomId"] = room.Id, ["name"] = room.Name, ["sessionId"] = actor.SessionId });
                try
                {
                    var buf = new byte[8192];
                    var text = new StringBuilder();
                    while (true)
                    {
                        var r = await ws.ReceiveAsync(buf, CancellationToken.None);
                        if (r.MessageType == WebSocketMessageType.Close) break;
                        text.Append(Encoding.UTF8.GetString(buf, 0, r.Count));
                        if (!r.EndOfMessage) continue;
                        JsonObject frame = null;
                        try { frame = JsonNode.Parse(text.ToString()) as JsonObject; } catch (JsonException) { }
                        text.Clear();
                        if (frame == null) continue;
                        lock (gate) room.Handle(actor, (string)frame["type"], frame["body"] as JsonObject ?? new JsonObject());
                    }
                }
                catch (Exception) { }
                lock (gate)
                {
                    room.Leave(actor);
                    if (room.Actors.Count == 0) rooms.Remove(room.Id);
                }
            }
            conn.Complete();
            await conn.Writer;
        }

        static string NewId()
        {
            const string chars = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            return new string(Enumerable.Range(0, 9).Select(_ => chars[Random.Shared.Next(chars.Length)]).ToArray());
        }
    }

    /// <summary>The "martian" room: actors, master, views, room props, cached events; no synchronised state.</summary>
    sealed class MartianRoom
    {
        public readonly string Id, Name;
        public readonly int MaxClients;
        public readonly SortedDictionary<int, Actor> Actors = new SortedDictionary<int, Actor>();
        public readonly JsonObject Metadata = new JsonObject();
        readonly JsonObject props = new JsonObject();
        readonly SortedDictionary<int, JsonObject> views = new SortedDictionary<int, JsonObject>();
        readonly List<JsonObject> cachedEvents = new List<JsonObject>();
        int nextActorId = 1;
        int? master;

        public MartianRoom(string id, string name, int maxClients) { Id = id; Name = name; MaxClients = maxClients; }

        public bool Locked => Actors.Count >= MaxClients;

        public Actor Join(Conn conn, string sessionId)
        {
            var a = new Actor { Id = nextActorId++, SessionId = sessionId, Conn = conn };
            Actors[a.Id] = a;
            master ??= a.Id;
            return a;
        }

        IEnumerable<Actor> Welcomed => Actors.Values.Where(a => a.Welcomed);

        void Send(IEnumerable<Actor> to, string type, JsonObject body) { foreach (var a in to.ToList()) a.Conn.Send(type, body); }

        // An actor's first message is applied, then answered with its welcome and a roster to the others.
        public void Handle(Actor from, string type, JsonObject body)
        {
            var others = Welcomed.Where(a => a != from);
            switch (type)
            {
                case "instantiate":
                    var spawn = new JsonObject
                    {
                        ["viewId"] = from.Id * 1000 + ++from.ViewSeq, ["ownerActorId"] = from.Id, ["prefabName"] = body["prefabName"]?.DeepClone(),
                        ["position"] = body["position"]?.DeepClone(), ["rotation"] = body["rotation"]?.DeepClone(), ["data"] = body["data"]?.DeepClone(),
                    };
                    views[(int)spawn["viewId"]] = spawn;
                    Send(Welcomed.Append(from).Distinct(), "spawn", spawn);
                    break;
                case "rpc":
                    var rpc = new JsonObject
                    {
                        ["viewId"] = body["viewId"]?.DeepClone(), ["methodName"] = body["methodName"]?.DeepClone(),
                        ["args"] = body["args"]?.DeepClone() ?? new JsonArray(), ["senderActorId"] = from.Id,
                    };
                    var target = (string)body["target"];
                    int? toActor = target == "MasterClient" ? master : target == "TargetActor" ? (int?)body["targetActorId"] : null;
                    Send(target == "AllViaServer" ? Welcomed : toActor.HasValue ? Welcomed.Where(a => a.Id == toActor) : others, "rpc", rpc);
                    break;
                case "stream":
                    int viewId = (int?)body["viewId"] ?? 0;
                    if (views.TryGetValue(viewId, out var v) && (int)v["ownerActorId"] != from.Id) break;
                    Send(others, "stream", new JsonObject { ["viewId"] = viewId, ["payload"] = body["payload"]?.DeepClone(), ["senderActorId"] = from.Id });
                    break;
                case "setRoomProps":
                    foreach (var kv in (body["props"] as JsonObject)?.ToList() ?? new())
                    {
                        props[kv.Key] = kv.Value?.DeepClone();
                        if (kv.Value is JsonValue) Metadata[kv.Key] = kv.Value.DeepClone(); else Metadata.Remove(kv.Key);
                    }
                    Send(Welcomed, "roomState", new JsonObject { ["props"] = props.DeepClone() });
                    break;
                case "setPlayerProps":
                    if (Actors.TryGetValue((int?)body["actorId"] ?? 0, out var owner))
                        foreach (var kv in (body["props"] as JsonObject)?.ToList() ?? new())
                            owner.Props[kv.Key] = kv.Value?.DeepClone();
                    SendRoster(Welcomed);
                    break;
                case "raiseEvent":
                    var ev = new JsonObject { ["code"] = body["code"]?.DeepClone(), ["content"] = body["content"]?.DeepClone(), ["senderActorId"] = from.Id };
                    var to = (string)body["target"];
                    Send(to == "Others" ? others : to == "MasterClient" ? Welcomed.Where(a => a.Id == master) : Welcomed, "event", ev);
                    if ((bool?)body["cache"] == true) cachedEvents.Add(ev);
                    break;
                case "transferOwnership":
                    int tv = (int?)body["viewId"] ?? 0, newOwner = (int?)body["newOwnerActorId"] ?? 0;
                    if (views.TryGetValue(tv, out var view)) view["ownerActorId"] = newOwner;
                    Send(Welcomed, "ownership", new JsonObject { ["viewId"] = tv, ["newOwnerActorId"] = newOwner });
                    break;
                case "ping":
                    from.Conn.Send("pong", new JsonObject());
                    break;
            }
            if (from.Welcomed) return;
            from.Welcomed = true;
            from.Conn.Send("welcome", new JsonObject
            {
                ["actorNumber"] = from.Id, ["isMaster"] = master == from.Id, ["roomProps"] = props.DeepClone(), ["maxPlayers"] = MaxClients,
                ["roster"] = Roster(), ["master"] = master,
                ["viewBacklog"] = new JsonArray(views.Values.Select(s => s.DeepClone()).ToArray()),
                ["cachedEvents"] = new JsonArray(cachedEvents.Select(e => e.DeepClone()).ToArray()),
            });
            SendRoster(others);
        }

        // A leaving master hands over to the lowest actor (masterSwitched before the roster); its views go last.
        public void Leave(Actor a)
        {
            if (!Actors.Remove(a.Id)) return;
            if (master == a.Id)
            {
                master = Actors.Count > 0 ? Actors.Keys.First() : null;
                if (master.HasValue) Send(Welcomed, "masterSwitched", new JsonObject { ["newMasterActorId"] = master.Value });
            }
            SendRoster(Welcomed);
            foreach (var id in views.Where(kv => (int)kv.Value["ownerActorId"] == a.Id).Select(kv => kv.Key).ToList())
            {
                views.Remove(id);
                Send(Welcomed, "despawn", new JsonObject { ["viewId"] = id });
            }
        }

        JsonArray Roster() => new JsonArray(Welcomed.Select(a => (JsonNode)new JsonObject
        {
            ["actorId"] = a.Id, ["sessionId"] = a.SessionId, ["nickname"] = a.Nickname, ["props"] = a.Props.DeepClone(),
        }).ToArray());

        void SendRoster(IEnumerable<Actor> to)
        {
            var list = to.ToList();
            if (list.Count == 0) return;
            var roster = new JsonObject { ["players"] = Roster(), ["master"] = master, ["playerCount"] = Welcomed.Count() };
            foreach (var a in list) a.Conn.Send("roster", roster);
        }
    }
}
