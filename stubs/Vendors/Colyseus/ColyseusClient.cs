// Stand-in for the Colyseus Unity SDK client (ColyseusClient, ColyseusRoom<T>): JSON frames {type, body} over a WebSocket.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Colyseus
{
    /// <summary>The room state type of rooms without synchronised state.</summary>
    public partial class NoState { }

    /// <summary>A failed matchmaking request (unknown or locked room, refused connection).</summary>
    public partial class MatchMakeException : Exception
    {
        public int Code { get; }
        public MatchMakeException(int code, string message) : base(message) { Code = code; }
    }

    public partial class ColyseusClient
    {
        readonly string endpoint;
        readonly ColyseusDispatcher dispatcher;

        /// <summary>endpoint: http(s)://host:port or ws(s)://host:port.</summary>
        public ColyseusClient(string endpoint)
        {
            var e = (endpoint ?? "").TrimEnd('/');
            if (e.StartsWith("http://")) e = "ws://" + e.Substring(7);
            else if (e.StartsWith("https://")) e = "wss://" + e.Substring(8);
            this.endpoint = e;
            dispatcher = ColyseusDispatcher.Ensure();
        }

        /// <summary>
        /// Every room comes back as ColyseusRoom&lt;NoState&gt; with no state sync, whereas the
        /// Colyseus SDK's Create&lt;T&gt;, JoinOrCreate&lt;T&gt; and JoinById&lt;T&gt; take the
        /// state type and keep the room's State updated from the server.
        /// </summary>
        public Task<ColyseusRoom<NoState>> Create(string roomName, Dictionary<string, object> options = null) => Matchmake("create", roomName, options);
        public Task<ColyseusRoom<NoState>> JoinOrCreate(string roomName, Dictionary<string, object> options = null) => Matchmake("joinOrCreate", roomName, options);
        public Task<ColyseusRoom<NoState>> JoinById(string roomId, Dictionary<string, object> options = null) => Matchmake("joinById", roomId, options);

        // Opens the room's socket; the server's first frame is "joined" {roomId, name, sessionId} or "error" {code, message}.
        async Task<ColyseusRoom<NoState>> Matchmake(string method, string arg, Dictionary<string, object> options)
        {
            var ws = new ClientWebSocket();
            var query = Uri.EscapeDataString(ColyseusJson.Write(options ?? new Dictionary<string, object>()));
            // Matchmaking and the room share this one socket with JSON frames, whereas the
            // Colyseus SDK first makes an HTTP matchmaking request and then joins over a WebSocket
            // that speaks a binary protocol.
            await ws.ConnectAsync(new Uri($"{endpoint}/matchmake/{method}/{Uri.EscapeDataString(arg ?? "")}?options={query}"), CancellationToken.None);
            var first = await ColyseusJson.Receive(ws);
            if (first == null || first.Type != "joined")
            {
                ws.Abort();
                var b = first?.Body ?? new Dictionary<string, object>();
                throw new MatchMakeException(Convert.ToInt32(b.GetValueOrDefault("code") ?? 0L), (string)b.GetValueOrDefault("message") ?? "connection closed");
            }
            var room = new ColyseusRoom<NoState>(ws, (string)first.Body["roomId"], (string)first.Body["name"], (string)first.Body["sessionId"]);
            dispatcher.Add(room);
            _ = room.ReceiveLoop();
            return room;
        }
    }

    /// <summary>A joined room. Handlers and OnLeave/OnError run on the engine's main thread (drained each frame).</summary>
    public partial class ColyseusRoom<T> : ColyseusDispatcher.IInbox
    {
        readonly ClientWebSocket ws;
        readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();
        readonly Dictionary<string, Action<ColyseusJson.Frame>> handlers = new Dictionary<string, Action<ColyseusJson.Frame>>();
        readonly object sendLock = new object();
        Task sendChain = Task.CompletedTask;
        volatile bool leaving;

        internal ColyseusRoom(ClientWebSocket ws, string id, string name, string sessionId) { this.ws = ws; Id = id; Name = name; SessionId = sessionId; }

        public string Id { get; }
        public string RoomId => Id;
        public string Name { get; }
        public string SessionId { get; }
        public bool Closed { get; private set; }

        public event Action<int> OnLeave;
        public event Action<int, string> OnError;

        /// <summary>Registers the handler of one message type (a later one replaces it); messages with no handler are dropped.</summary>
        public void OnMessage<TMessage>(string type, Action<TMessage> handler)
            => handlers[type] = f => handler(f.Body is TMessage m ? m : ColyseusJson.Read<TMessage>(f.Raw));

        /// <summary>Sends one message; sends go out one after another in call order.</summary>
        public Task Send(string type, object message = null)
        {
            var bytes = ColyseusJson.Encode(type, message ?? new Dictionary<string, object>());
            return Chain(() => ws.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None));
        }

        /// <summary>Closes the socket after the queued sends; OnLeave fires when the server has closed too.</summary>
        public Task Leave(bool consented = true)
        {
            leaving = true;
            return Chain(() => ws.CloseOutputAsync(consented ? (WebSocketCloseStatus)4000 : WebSocketCloseStatus.NormalClosure, "leave", CancellationToken.None));
        }

        Task Chain(Func<Task> op)
        {
            lock (sendLock)
                return sendChain = sendChain.ContinueWith(_ => ws.State == WebSocketState.Open ? op() : Task.CompletedTask).Unwrap();
        }

        internal async Task ReceiveLoop()
        {
            int code = 1006;
            try
            {
                ColyseusJson.Frame f;
                while ((f = await ColyseusJson.Receive(ws)) != null)
                {
                    var frame = f;
                    inbox.Enqueue(() => { if (handlers.TryGetValue(frame.Type, out var h)) h(frame); });
                }
                code = (int)(ws.CloseStatus ?? WebSocketCloseStatus.Empty);
                if (ws.State == WebSocketState.CloseReceived)
                    await ws.CloseOutputAsync(ws.CloseStatus ?? WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
            }
            catch (Exception e)
            {
                if (!leaving) inbox.Enqueue(() => OnError?.Invoke(code, e.Message));
            }
            inbox.Enqueue(() => { Closed = true; OnLeave?.Invoke(code); });
        }

        bool ColyseusDispatcher.IInbox.Drain()
        {
            while (inbox.TryDequeue(out var a))
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return Closed;
        }
    }

    /// <summary>Hidden DontDestroyOnLoad object whose Update hands the rooms' incoming messages to their handlers.</summary>
    public partial class ColyseusDispatcher : MonoBehaviour
    {
        internal interface IInbox { bool Drain(); }

        static ColyseusDispatcher current;
        readonly List<IInbox> rooms = new List<IInbox>();

        internal static ColyseusDispatcher Ensure()
        {
            if (current) return current;
            var go = new GameObject("[Colyseus]") { hideFlags = HideFlags.HideInHierarchy };
            DontDestroyOnLoad(go);
            return current = go.AddComponent<ColyseusDispatcher>();
        }

        internal void Add(IInbox room) { lock (rooms) rooms.Add(room); }

        void Update()
        {
            IInbox[] list;
            lock (rooms) list = rooms.ToArray();
            foreach (var r in list)
                if (r.Drain()) lock (rooms) rooms.Remove(r);
        }
    }
}
