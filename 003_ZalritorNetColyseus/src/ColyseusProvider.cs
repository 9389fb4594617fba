/*
 * Implements the game's network-provider interface on top of a Colyseus room, so code written
 * against Photon's callback and PhotonView model runs unchanged. Connecting only creates the
 * client and starts a room-list poll. Joining starts the per-room coroutines, and the server's
 * welcome message fills the roster, room properties, cached events and existing views. Outbound
 * calls become typed messages through SendAsync, which silently drops them when no room is joined.
 * Inbound messages rebuild players and views in the shared maps and are turned into Unity
 * SendMessage callbacks on every registered target, all on the main thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using Zalritor.Net;
using Zalritor.Net.Colyseus.Wire;
using SOA;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Colyseus;

namespace Zalritor.Net.Colyseus
{
    /// <summary>
    /// INetworkProvider impl that wraps the Colyseus Unity SDK. Drop-in
    /// alternative to the Photon provider.
    /// 
    /// A PhotonView-shaped object is reconstructed locally for each
    /// Spawn message from the server: GameObject instantiated from the
    /// shared prefab registry (else Resources), attached <see cref="PhotonView"/> with
    /// matching viewID + ownerId, dispatched via
    /// <c>SendMessage("OnPhotonInstantiate", PhotonMessageInfo)</c> so
    /// existing MonoBehaviours run their normal init path. Outbound
    /// Instantiate has symmetric behavior: spawn locally + announce.
    /// </summary>
    public class ColyseusProvider : INetworkProvider
    {
        private const string TAG = "[ColyseusProvider]";
        /// <summary>
        /// Room type name that Create and JoinOrCreate ask the server for; JoinById uses the
        /// caller's room id instead.
        /// </summary>
        private const string ROOM_NAME = "martian";

        private readonly string _endpoint;
        private readonly NetworkPrefabRegistry _prefabs;
        private readonly IntVar _sendRateVar;

        // Colyseus client + room state
        private global::Colyseus.ColyseusClient _client;
        private global::Colyseus.ColyseusRoom<global::Colyseus.NoState> _room;
        /// <summary>
        /// _connecting and _connected together drive ConnectionState. _connecting is true only
        /// between ConnectUsingSettings and the end of ConnectFlow.
        /// </summary>
        private bool _connecting;
        private bool _connected;
        /// <summary>
        /// Set while a join coroutine is in flight, so repeated join calls are ignored until the
        /// task completes or fails.
        /// </summary>
        private bool _joining;

        // Local identity
        private int _localActorId;
        /// <summary>
        /// Null until a welcome or roster names a master; while null, IsMasterClient is false for
        /// everyone.
        /// </summary>
        private int? _masterActorId;
        private int _lastPingMs;
        /// <summary>
        /// Unscaled time in seconds when the latest ping went out. OnPong measures against this, so
        /// a late pong is timed from the newest ping.
        /// </summary>
        private double _lastPingSentAt;

        // Driving coroutines
        private MonoBehaviour _coroutineHost;
        /// <summary>
        /// Guards against running two room-list poll loops. The loop clears it when it exits after
        /// a disconnect, so a later connect restarts polling.
        /// </summary>
        private bool _roomListPolling;

        // Cached state
        private readonly Room _currentRoom = new Room("", 16);

        // Two-way viewId↔PhotonView maps. Pending locals key is negative on creator,
        // on server-confirmation we rebind to the real id (positive).
        private readonly Dictionary<int, PhotonView> _viewsById = new Dictionary<int, PhotonView>();
        /// <summary>
        /// Declared for backlog entries, but the welcome handler spawns backlog views directly
        /// through SpawnViewFromBacklog.
        /// </summary>
        private readonly List<KeyValuePair<int, ViewBacklogEntry>> _pendingBacklog =
            new List<KeyValuePair<int, ViewBacklogEntry>>();
        /// <summary>
        /// Counts upward so each local Instantiate gets a fresh negative id: -1, then -2, and so
        /// on. It is never reset, so ids stay unique across rooms.
        /// </summary>
        private int _pendingLocalViewSeq = 1;
        /// <summary>
        /// Local spawns awaiting the server's spawn echo, kept in creation order;
        /// TryRebindLocalView consumes them first-in, first-out per prefab name.
        /// </summary>
        private readonly List<PendingLocalView> _pendingLocalViews = new List<PendingLocalView>();

        /// <summary>
        /// Pairs a temporary negative view id with the prefab name that the server's spawn message
        /// will echo back.
        /// </summary>
        internal readonly struct PendingLocalView
        {
            public readonly int PendingViewId;
            public readonly string PrefabName;
            public PendingLocalView(int pendingViewId, string prefabName)
            {
                PendingViewId = pendingViewId;
                PrefabName = prefabName;
            }
        }

        /// <summary>
        /// Players keyed by actor number, rebuilt wholesale by each roster update. Enumeration
        /// order follows the dictionary, not actor id.
        /// </summary>
        private readonly Dictionary<int, PhotonPlayer> _players = new Dictionary<int, PhotonPlayer>();
        /// <summary>
        /// Last successfully parsed room list. A failed poll or parse leaves the previous array in
        /// place.
        /// </summary>
        private RoomInfo[] _roomListCache = Array.Empty<RoomInfo>();

        /// <summary>
        /// Throttle the "stream miss" warn per remote viewId to once
        /// every 2 seconds. Otherwise the serializeTickLoop floods
        /// the log at 30+ Hz when an OnPhotonInstantiate didn't run
        /// (e.g. spawn message arrived too late, or prefab registry
        /// lacks the prefab so the receiver skipped its own
        /// instantiate path).
        /// </summary>
        private readonly Dictionary<int, double> _streamMissLastWarn
            = new Dictionary<int, double>();

        /// <summary>
        /// Reusable scratch for DispatchPunMessage. Avoids a per-dispatch
        /// list allocation. Process is single-main-thread for the provider
        /// so reuse is safe; a nested dispatch uses the part past the outer one's.
        /// </summary>
        private readonly List<GameObject> _dispatchScratch = new List<GameObject>();

        /// <summary>
        /// Only stores its dependencies; nothing connects until ConnectUsingSettings. Both the
        /// prefab registry and the send-rate variable may be null.
        /// </summary>
        public ColyseusProvider(string endpoint, NetworkPrefabRegistry prefabs, IntVar sendRateVar)
        {
            _endpoint = endpoint;
            _prefabs = prefabs;
            _sendRateVar = sendRateVar;
        }

        // ─── INetworkProvider — connection ──────────────────────────
        public void ConnectUsingSettings(string gameVersion)
        {
            // A second call while connecting or connected does nothing; gameVersion is only logged
            // by ConnectFlow.
            if (_connected || _connecting) return;
            _connecting = true;
            EnsureCoroutineHost();
            // ConnectFlow has no yield before its end, so StartCoroutine runs it to completion
            // right here and _client exists when this returns.
            _coroutineHost.StartCoroutine(ConnectFlow(gameVersion));
        }

        /// <summary>
        /// LeaveRoom first fires OnLeftRoom, then clearing _connected makes the room-list poll exit
        /// at its next check. _client is kept, and a later connect replaces it.
        /// </summary>
        public void Disconnect()
        {
            if (_room != null) LeaveRoom();
            _connected = false;
            _connecting = false;
            DispatchPunMessage("OnDisconnectedFromPhoton");
        }

        public bool IsConnected => _connected;
        /// <summary>
        /// Ready is reported the moment the client object exists. ConnectionStateDetailed likewise
        /// says Joined whenever connected, even outside a room.
        /// </summary>
        public bool IsConnectedAndReady => _connected;
        public ConnectionState ConnectionState
            => !_connected ? (_connecting ? ConnectionState.Connecting : ConnectionState.Disconnected)
                            : ConnectionState.Connected;
        public ClientState ConnectionStateDetailed
            => _connected ? ClientState.Joined : ClientState.Disconnected;

        // ─── Rooms ──────────────────────────────────────────────────
        public void CreateRoom(string roomName, RoomOptions options, TypedLobby lobby)
            => JoinInternal(JoinMode.Create, roomName, options);

        public void JoinRoom(string roomName)
            => JoinInternal(JoinMode.JoinById, roomName, null);

        public void JoinRandomRoom()
            => JoinInternal(JoinMode.JoinOrCreate, null, null);

        public void JoinOrCreateRoom(string roomName, RoomOptions options, TypedLobby lobby)
            => JoinInternal(JoinMode.JoinOrCreate, roomName, options);

        /// <summary>
        /// Drops views, pending local spawns and players from the maps without destroying their
        /// GameObjects. Nulling _room before the server's leave callback lets that callback see the
        /// mismatch and skip the connection-failure messages.
        /// </summary>
        public void LeaveRoom()
        {
            // Leave is not awaited; nulling _room here is what ends the serialize and ping loops
            // on their next iteration.
            _room?.Leave();
            _room = null;
            _viewsById.Clear();
            _pendingLocalViews.Clear();
            _players.Clear();
            DispatchPunMessage("OnLeftRoom");
        }

        public RoomInfo[] GetRoomList() => _roomListCache;

        // ─── Room / player state ────────────────────────────────────
        public Room CurrentRoom => _room != null ? _currentRoom : null;
        public bool InRoom => _room != null;
        public bool IsMasterClient => _masterActorId.HasValue && _masterActorId.Value == _localActorId;
        /// <summary>
        /// Returns null until the welcome roster contains the local actor number.
        /// </summary>
        public PhotonPlayer LocalPlayer => _players.TryGetValue(_localActorId, out var p) ? p : null;

        /// <summary>
        /// Allocates a new array on every read, in dictionary order, and excludes the local actor.
        /// </summary>
        public PhotonPlayer[] OtherPlayers
        {
            get
            {
                var list = new List<PhotonPlayer>(_players.Count);
                foreach (var kv in _players)
                    if (kv.Key != _localActorId) list.Add(kv.Value);
                return list.ToArray();
            }
        }

        public PhotonPlayer[] PlayerList
        {
            get
            {
                var arr = new PhotonPlayer[_players.Count];
                int i = 0;
                foreach (var kv in _players) arr[i++] = kv.Value;
                return arr;
            }
        }

        public PhotonPlayer GetPlayerById(int actorId)
            => _players.TryGetValue(actorId, out var p) ? p : null;

        public int SpawnedViewCount => _viewsById.Count;

        // ─── Instantiate ────────────────────────────────────────────
        public GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation,
            byte group, object[] data)
        {
            GameObject go = null;
            // The registry wins over Resources; with no registry, only Resources is tried.
            var prefab = _prefabs != null ? _prefabs.Resolve(prefabName) : null;
            if (prefab == null) prefab = Resources.Load<GameObject>(prefabName);
            if (prefab != null)
            {
                go = UnityEngine.Object.Instantiate(prefab, position, rotation);
                var pv = go.GetComponent<PhotonView>();
                if (pv == null) pv = go.AddComponent<PhotonView>();
                // Example: with the counter at 3, the view gets -3 and the counter becomes 4.
                // OnPhotonInstantiate below therefore sees the negative id, and
                // OnPhotonViewIdRebound reports the real id later.
                var pendingId = -_pendingLocalViewSeq++;
                pv.viewID = pendingId;
                pv.ownerId = _localActorId;
                pv.instantiationData = data;
                _viewsById[pendingId] = pv;
                _pendingLocalViews.Add(new PendingLocalView(pendingId, prefabName));
                var spawnInfo = new PhotonMessageInfo(LocalPlayer, ServerTimestamp, pv);
                go.SendMessage("OnPhotonInstantiate", spawnInfo, SendMessageOptions.DontRequireReceiver);
            }
            else
            {
                // The instantiate message is still sent, so other clients can spawn it. This call
                // returns null, and the echoed spawn here is skipped when SpawnView also fails to
                // find the prefab.
                Debug.LogWarning($"{TAG} prefab '{prefabName}' missing from registry AND Resources; server-spawn only.");
            }

            // The outbound message carries the raw data array; WireArgs is not applied here,
            // unlike RPC arguments.
            SendAsync("instantiate", new InstantiateOut
            {
                prefabName = prefabName,
                position = Vec3.From(position),
                rotation = Quat.From(rotation),
                data = data,
            });

            return go;
        }

        // ─── RPC ─────────────────────────────────────────────────────
        public void SendRpc(PhotonView view, string methodName, PhotonTargets target, object[] parameters)
        {
            // For All and AllBuffered, the sender's own components run the RPC synchronously
            // before the message is sent. The ViaServer targets are not run locally.
            if (view == null) return;
            var targetWire = TargetToWire(target);
            // Local invocation for "boomerang" targets: All, AllBuffered.
            if (target == PhotonTargets.All || target == PhotonTargets.AllBuffered)
                InvokeRpcLocal(view, methodName, parameters, _localActorId);

            SendAsync("rpc", new RpcOut
            {
                viewId = view.viewID,
                methodName = methodName,
                target = targetWire,
                args = WireArgs(parameters),
            });
        }

        /// <summary>
        /// The target is sent as its actor number under the wire target "TargetActor"; a null view
        /// or player sends nothing.
        /// </summary>
        public void SendRpcToPlayer(PhotonView view, string methodName, PhotonPlayer target, object[] parameters)
        {
            if (view == null || target == null) return;
            // No local boomerang for a targeted player — caller is
            // responsible for any self-handling.
            SendAsync("rpc", new RpcOut
            {
                viewId = view.viewID,
                methodName = methodName,
                target = "TargetActor",
                targetActorId = target.ID,
                args = WireArgs(parameters),
            });
        }

        /// <summary>
        /// Only announces the change. The local view's ownerId changes when the server's ownership
        /// message arrives in OnOwnership.
        /// </summary>
        public void OnOwnershipTransferred(PhotonView view, int newOwnerId)
        {
            if (view == null) return;
            SendAsync("transferOwnership", new TransferOwnershipOut
            {
                viewId = view.viewID,
                newOwnerActorId = newOwnerId,
            });
        }

        // ─── Properties ─────────────────────────────────────────────
        public void SetRoomProperties(Hashtable propsToSet)
        {
            SendAsync("setRoomProps", new SetRoomPropsOut
            {
                props = HashtableToDict(propsToSet),
            });
        }

        /// <summary>
        /// Keys are stringified by HashtableToDict; values go out untouched.
        /// </summary>
        public void SetPlayerProperties(int actorId, Hashtable propsToSet)
        {
            SendAsync("setPlayerProps", new SetPlayerPropsOut
            {
                actorId = actorId,
                props = HashtableToDict(propsToSet),
            });
        }

        /// <summary>
        /// The target travels as its enum member name, for example "Others", through ToString.
        /// </summary>
        public void RaiseEvent(byte eventCode, object content, RaiseEventTarget target, bool cache)
        {
            SendAsync("raiseEvent", new RaiseEventOut
            {
                code = eventCode,
                content = content,
                target = target.ToString(),  // matches C# enum names
                cache = cache,
            });
        }

        // ─── Time / ping ────────────────────────────────────────────
        public int ServerTimestamp => Environment.TickCount;
        public double Time => UnityEngine.Time.unscaledTimeAsDouble;

        /// <summary>
        /// Last round trip in whole milliseconds from OnPong, 0 before the first pong.
        /// </summary>
        public int GetPing() => _lastPingMs;

        // ─── Connect ────────────────────────────────────────────────
        private IEnumerator ConnectFlow(string gameVersion)
        {
            Log($"connecting to {_endpoint} (gameVersion={gameVersion})");
            _client = new global::Colyseus.ColyseusClient(_endpoint);
            _connecting = false;
            _connected = true;
            DispatchPunMessage("OnConnectedToPhoton");
            DispatchPunMessage("OnConnectedToMaster");

            // Begin polling for the room list once we're connected.
            EnsureCoroutineHost();
            if (!_roomListPolling)
            {
                _roomListPolling = true;
                _coroutineHost.StartCoroutine(RoomListPollLoop());
            }
            yield break;
        }

        /// <summary>
        /// Runs only while _connected. Each request is disposed before the 2-second wait, and
        /// failed requests are skipped without a log, keeping the old cache.
        /// </summary>
        private IEnumerator RoomListPollLoop()
        {
            // Hit the Colyseus matchmaking REST endpoint:
            //   GET <endpoint>/rooms
            var url = _endpoint.TrimEnd('/') + "/rooms";
            var wait = new WaitForSeconds(2.0f);
            while (_connected)
            {
                using (var req = UnityEngine.Networking.UnityWebRequest.Get(url))
                {
                    yield return req.SendWebRequest();
                    if (req.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
                        TryParseRoomList(req.downloadHandler.text);
                }
                yield return wait;
            }
            _roomListPolling = false;
        }

        /// <summary>
        /// Rebuilds the whole cache from the matchmaking JSON array. Only rooms with at least one
        /// client are listed, and OnReceivedRoomListUpdate fires once per successful parse.
        /// </summary>
        private void TryParseRoomList(string json)
        {
            try
            {
                var arr = JArray.Parse(json);
                var rooms = new List<RoomInfo>(arr.Count);
                foreach (var entry in arr)
                {
                    // Rooms with no clients field or zero clients are dropped; for example, an
                    // entry with clients 0 never shows up.
                    var clients = (int?)entry["clients"] ?? 0;
                    if (clients <= 0) continue;
                    var room = new RoomInfo
                    {
                        Name = (string)(entry["roomId"] ?? entry["name"]) ?? "",
                        PlayerCount = clients,
                        MaxPlayers = (int?)entry["maxClients"] ?? 16,
                        IsOpen = !((bool?)entry["locked"] ?? false),
                        IsVisible = true,
                    };
                    if (entry["metadata"] is JObject md)
                    {
                        foreach (var prop in md.Properties())
                        {
                            if (prop.Value == null || prop.Value.Type == JTokenType.Null) continue;
                            // Unbox the JToken so callers can compare with typed constants;
                            // integral values that fit are stored as int.
                            object value = ((JValue)prop.Value).Value;
                            // Example: a metadata value of 4 parses as long 4 and is stored as int
                            // 4; 5000000000 stays long.
                            if (value is long l && l >= int.MinValue && l <= int.MaxValue)
                                value = (int)l;
                            room.CustomProperties[prop.Name] = value;
                        }
                    }
                    rooms.Add(room);
                }
                _roomListCache = rooms.ToArray();
                DispatchPunMessage("OnReceivedRoomListUpdate");
            }
            catch (Exception ex)
            {
                // Any exception, including a non-scalar metadata value failing the JValue cast,
                // abandons this update and leaves _roomListCache unchanged.
                LogWarn($"room-list parse failed: {ex.Message}");
            }
        }

        /// <summary>
        /// Funnels all four public join variants into JoinFlow. A call made before connecting
        /// connects first; that runs synchronously, so JoinFlow finds _client set.
        /// </summary>
        private void JoinInternal(JoinMode mode, string roomId, RoomOptions options)
        {
            if (_client == null)
            {
                LogWarn("JoinOrCreate before ConnectUsingSettings; auto-connecting");
                ConnectUsingSettings("0");
            }
            if (_joining) return;   // the game asks again each second while a slow join is still in flight
            _joining = true;
            EnsureCoroutineHost();
            _coroutineHost.StartCoroutine(JoinFlow(mode, roomId, options));
        }

        /// <summary>
        /// Starts the Colyseus join task and polls it once per frame, since a coroutine cannot
        /// await. On success it stores the room, registers the message handlers and starts the
        /// serialize and ping loops that live as long as _room.
        /// </summary>
        private IEnumerator JoinFlow(JoinMode mode, string roomId, RoomOptions options)
        {
            var args = BuildJoinOptions(options);
            // Awaiting the returned Task gives us the room after the
            // handshake completes.
            Task<ColyseusRoom<NoState>> joinTask;
            switch (mode)
            {
                case JoinMode.Create:
                    joinTask = _client.Create(ROOM_NAME, args);
                    break;
                // A null or empty id falls through to JoinOrCreate on the named room type.
                case JoinMode.JoinById when !string.IsNullOrEmpty(roomId):
                    joinTask = _client.JoinById(roomId, args);
                    break;
                default:
                    joinTask = _client.JoinOrCreate(ROOM_NAME, args);
                    break;
            }

            while (!joinTask.IsCompleted) yield return null;
            _joining = false;

            // IsFaulted is checked first, so Result is read only on a completed, non-faulted task.
            if (joinTask.IsFaulted || joinTask.Result == null)
            {
                LogWarn($"JoinOrCreate failed: {joinTask.Exception?.GetBaseException()?.Message}");
                // Picks the callback from how the join was asked: Create gives the create failure,
                // a null roomId from JoinRandomRoom gives the random-join failure, and any named
                // join gives the join failure. Each receives the server's code as short plus its
                // message.
                if (joinTask.Exception?.GetBaseException() is MatchMakeException refused)   // the server answered no
                    DispatchPunMessage(mode == JoinMode.Create ? "OnPhotonCreateRoomFailed" : roomId == null ? "OnPhotonRandomJoinFailed" : "OnPhotonJoinRoomFailed",
                        new object[] { (short)refused.Code, refused.Message });
                else DispatchPunMessage("OnFailedToConnectToPhoton", DisconnectCause.ServerTimeout);
                yield break;
            }
            // Capacity set here is provisional; OnWelcome overwrites it with the server's
            // maxPlayers.
            _room = joinTask.Result;
            _currentRoom.Name = _room.Id;
            _currentRoom.MaxPlayers = options?.MaxPlayers ?? 16;
            // Forward initial custom props the caller asked for at creation.
            if (options?.CustomRoomProperties != null)
            {
                // The creator's property values go into the local copy before the server confirms
                // them, and are then pushed to the server.
                foreach (System.Collections.DictionaryEntry de in options.CustomRoomProperties)
                    _currentRoom.CustomProperties[de.Key] = de.Value;
                SetRoomProperties(options.CustomRoomProperties);
            }
            // Handlers are registered after the join task completes, just before this coroutine
            // ends.
            WireRoomCallbacks(_room);

            // Start the serialize tick loop. PhotonServerSendRate is
            // application-owned; respect it.
            _coroutineHost.StartCoroutine(SerializeTickLoop());
            _coroutineHost.StartCoroutine(PingLoop());
        }

        /// <summary>
        /// Only the capacity is forwarded to the server; other RoomOptions fields are not sent.
        /// </summary>
        private Dictionary<string, object> BuildJoinOptions(RoomOptions options)
        {
            var d = new Dictionary<string, object>();
            if (options != null)
            {
                d["maxClients"] = (int)options.MaxPlayers;
            }
            return d;
        }

        /// <summary>
        /// Maps each server message type to its handler. The leave and error callbacks are bound to
        /// this specific room instance.
        /// </summary>
        private void WireRoomCallbacks(ColyseusRoom<global::Colyseus.NoState> room)
        {
            room.OnMessage<Dictionary<string, object>>("welcome",          OnWelcome);
            room.OnMessage<Dictionary<string, object>>("roster",           OnRoster);
            room.OnMessage<Dictionary<string, object>>("roomState",        OnRoomState);
            room.OnMessage<Dictionary<string, object>>("spawn",            OnSpawn);
            room.OnMessage<Dictionary<string, object>>("despawn",          OnDespawn);
            room.OnMessage<Dictionary<string, object>>("rpc",              OnRpc);
            room.OnMessage<Dictionary<string, object>>("stream",           OnStream);
            room.OnMessage<Dictionary<string, object>>("event",            OnEvent);
            room.OnMessage<Dictionary<string, object>>("ownership",        OnOwnership);
            room.OnMessage<Dictionary<string, object>>("masterSwitched",   OnMasterSwitched);
            room.OnMessage<Dictionary<string, object>>("pong",             OnPong);
            // An unexpected close clears views and pending spawns but keeps _players, then fires
            // connection-fail, left-room and disconnected in that order.
            room.OnLeave += code =>
            {
                Log($"room.OnLeave code={code}");
                if (_room != room) return;   // left on purpose, or an older room closing late
                _room = null;
                _viewsById.Clear();
                _pendingLocalViews.Clear();
                DispatchPunMessage("OnConnectionFail", DisconnectCause.ServerTimeout);
                DispatchPunMessage("OnLeftRoom");
                DispatchPunMessage("OnDisconnectedFromPhoton");
            };
            room.OnError += (code, msg) =>
            {
                LogWarn($"room.OnError code={code} msg={msg}");
            };
        }

        // ─── Inbound message handlers ───────────────────────────────
        private void OnWelcome(Dictionary<string, object> dict)
        {
            var w = JObject.FromObject(dict).ToObject<WelcomeIn>();
            _localActorId = w.actorNumber;
            _masterActorId = w.master;
            // Suppressing callbacks keeps the players already in the room from being reported as
            // fresh connections.
            UpdateRoster(w.roster, w.master, suppressCallbacks: true);
            ApplyRoomProps(w.roomProps);
            _currentRoom.MaxPlayers = w.maxPlayers;

            // Replay cached events (PhotonTargets.AllBuffered), then any
            // viewBacklog spawns so views exist before receiver
            // handlers fire.
            if (w.cachedEvents != null)
            {
                foreach (var ev in w.cachedEvents)
                    DispatchEvent((byte)ev.code, ev.content, ev.senderActorId);
            }
            if (w.viewBacklog != null)
            {
                foreach (var entry in w.viewBacklog)
                    SpawnViewFromBacklog(entry);
            }

            Log($"welcome actor={_localActorId} master={_masterActorId} roster={w.roster?.Length ?? 0}");
            DispatchPunMessage("OnJoinedRoom");
        }

        /// <summary>
        /// UpdateRoster overwrites _masterActorId, so the previous value is captured first. A
        /// roster without a master clears it without a switch callback.
        /// </summary>
        private void OnRoster(Dictionary<string, object> dict)
        {
            var r = JObject.FromObject(dict).ToObject<RosterIn>();
            var prevMaster = _masterActorId;
            UpdateRoster(r.players, r.master);
            if (r.master.HasValue && r.master != prevMaster)
                DispatchPunMessage("OnMasterClientSwitched", GetPlayerById(r.master.Value));
        }

        /// <summary>
        /// Receivers get the whole property table, not just the keys that changed.
        /// </summary>
        private void OnRoomState(Dictionary<string, object> dict)
        {
            var rs = JObject.FromObject(dict).ToObject<RoomStateIn>();
            ApplyRoomProps(rs.props);
            DispatchPunMessage("OnPhotonCustomRoomPropertiesChanged", _currentRoom.CustomProperties);
        }

        private void OnSpawn(Dictionary<string, object> dict)
        {
            var s = JObject.FromObject(dict).ToObject<SpawnIn>();
            SpawnView(s.viewId, s.ownerActorId, s.prefabName, s.position.ToUnity(), s.rotation.ToUnity(), s.data);
        }

        /// <summary>
        /// Unknown ids are ignored. Destroy is deferred by Unity until the end of the frame, while
        /// the map entry goes away at once.
        /// </summary>
        private void OnDespawn(Dictionary<string, object> dict)
        {
            var d = JObject.FromObject(dict).ToObject<DespawnIn>();
            if (_viewsById.TryGetValue(d.viewId, out var pv) && pv != null)
            {
                // Kill the GameObject locally. Don't respawn, don't
                // re-announce.
                UnityEngine.Object.Destroy(pv.gameObject);
                _viewsById.Remove(d.viewId);
            }
        }

        private void OnRpc(Dictionary<string, object> dict)
        {
            var r = JObject.FromObject(dict).ToObject<RpcIn>();
            // Spawned views are looked up first. Otherwise ids 1 to 999 are searched among scene
            // PhotonViews, so an RPC for view 5 can reach a scene object, while one for view 1500
            // is dropped.
            if (!_viewsById.TryGetValue(r.viewId, out var pv) || pv == null)
                pv = r.viewId > 0 && r.viewId < 1000   // scene views (ids 1-999) are found in the scene
                    ? Array.Find(UnityEngine.Object.FindObjectsOfType<PhotonView>(), v => v.viewID == r.viewId) : null;
            if (pv == null)
            {
                LogWarn($"rpc miss viewId={r.viewId} method={r.methodName} (likely race; dropping)");
                return;
            }
            InvokeRpcLocal(pv, r.methodName, r.args, r.senderActorId);
        }

        /// <summary>
        /// One decoded stream is shared by every observed component in ObservedComponents order.
        /// That mirrors the order the owner wrote in SerializeTickLoop, so each component reads
        /// back what it wrote.
        /// </summary>
        private void OnStream(Dictionary<string, object> dict)
        {
            var s = JObject.FromObject(dict).ToObject<StreamIn>();
            if (!_viewsById.TryGetValue(s.viewId, out var pv) || pv == null)
            {
                WarnStreamMiss(s.viewId);
                return;
            }
            var bytes = StreamSerializer.Decode(s.payload);
            var stream = new PhotonStream(false, bytes);
            var info = new PhotonMessageInfo(GetPlayerById(s.senderActorId), ServerTimestamp, pv);
            // Route OnPhotonSerializeView to every observed component.
            var observed = pv.ObservedComponents;
            if (observed == null) return;
            foreach (var obs in observed)
            {
                if (obs == null) continue;
                var method = obs.GetType().GetMethod("OnPhotonSerializeView",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                if (method == null) continue;
                try { method.Invoke(obs, new object[] { stream, info }); }
                catch (Exception ex) { LogWarn($"OnPhotonSerializeView throw {obs.GetType().Name}: {ex.Message}"); }
            }
        }

        private void OnEvent(Dictionary<string, object> dict)
        {
            var e = JObject.FromObject(dict).ToObject<EventIn>();
            DispatchEvent((byte)e.code, e.content, e.senderActorId);
        }

        /// <summary>
        /// Unknown ids are ignored. Otherwise the owner changes before the ownership-transfer
        /// callback fires with the view.
        /// </summary>
        private void OnOwnership(Dictionary<string, object> dict)
        {
            var o = JObject.FromObject(dict).ToObject<OwnershipIn>();
            if (_viewsById.TryGetValue(o.viewId, out var pv) && pv != null)
            {
                pv.ownerId = o.newOwnerActorId;
                DispatchPunMessage("OnOwnershipTransfered", pv);
            }
        }

        /// <summary>
        /// The new master can be looked up as null if the roster does not contain that actor yet.
        /// </summary>
        private void OnMasterSwitched(Dictionary<string, object> dict)
        {
            var m = JObject.FromObject(dict).ToObject<MasterSwitchedIn>();
            _masterActorId = m.newMasterActorId;
            DispatchPunMessage("OnMasterClientSwitched", GetPlayerById(m.newMasterActorId));
        }

        private void OnPong(Dictionary<string, object> dict)
        {
            // Example: a ping sent at 10.000 s and a pong at 10.085 s give 85 ms, since the
            // difference in seconds is truncated after scaling to milliseconds.
            _lastPingMs = (int)((UnityEngine.Time.unscaledTimeAsDouble - _lastPingSentAt) * 1000.0);
        }

        // ─── View reconstruction ────────────────────────────────────
        private void SpawnView(int viewId, int ownerActorId, string prefabName,
            Vector3 pos, Quaternion rot, object data)
        {
            if (_viewsById.ContainsKey(viewId)) return;
            if (ownerActorId == _localActorId
                && TryRebindLocalView(viewId, prefabName))
                return;
            var prefab = _prefabs != null ? _prefabs.Resolve(prefabName) : null;
            if (prefab == null) prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                LogWarn($"spawn skipped: no prefab '{prefabName}' in registry AND Resources (viewId={viewId})");
                return;
            }
            var go = UnityEngine.Object.Instantiate(prefab, pos, rot);
            var pv = go.GetComponent<PhotonView>();
            if (pv == null) pv = go.AddComponent<PhotonView>();
            pv.viewID = viewId;
            pv.ownerId = ownerActorId;
            data = FromWire(data);
            // Instantiation data is normalized: an array is kept, a single value becomes a
            // one-element array, and null stays null.
            pv.instantiationData = data is object[] arr ? arr : data != null ? new object[] { data } : null;
            _viewsById[viewId] = pv;

            PhotonNetwork.SendMonoMessageTargets?.Add(go);

            // Let MonoBehaviour's OnPhotonInstantiate run with a synthesized
            // PhotonMessageInfo so existing init code paths fire.
            var info = new PhotonMessageInfo(GetPlayerById(ownerActorId), ServerTimestamp, pv);
            go.SendMessage("OnPhotonInstantiate", info, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Look for an unbound local-create view (negative viewID)
        /// matching the prefabName and rebind it to the real viewID the
        /// server assigned, instead of spawning a duplicate. Notifies the
        /// GameObject via OnPhotonViewIdRebound.
        /// </summary>
        private bool TryRebindLocalView(int realViewId, string prefabName)
        {
            var idx = SelectPendingLocalViewIndex(_pendingLocalViews, prefabName);
            if (idx < 0) return false;

            var entry = _pendingLocalViews[idx];
            _pendingLocalViews.RemoveAt(idx);

            if (!_viewsById.TryGetValue(entry.PendingViewId, out var pv) || pv == null)
            {
                _viewsById.Remove(entry.PendingViewId);
                return false;
            }

            _viewsById.Remove(entry.PendingViewId);
            pv.viewID = realViewId;
            _viewsById[realViewId] = pv;
            pv.gameObject.SendMessage("OnPhotonViewIdRebound", realViewId,
                SendMessageOptions.DontRequireReceiver);
            return true;
        }

        /// <summary>
        /// Pick the FIRST pending entry whose prefabName matches the
        /// server-spawn's prefabName. Maintains FIFO order among
        /// pending entries — a second local-create with the same
        /// prefab gets matched by the second remote spawn rather than
        /// riding the first-created entry. Returns -1 if no match.
        /// </summary>
        internal static int SelectPendingLocalViewIndex(
            System.Collections.Generic.IReadOnlyList<PendingLocalView> pending,
            string prefabName)
        {
            if (pending == null) return -1;
            for (int i = 0; i < pending.Count; i++)
            {
                if (pending[i].PrefabName == prefabName) return i;
            }
            return -1;
        }

        /// <summary>
        /// Backlog entries follow the same path as live spawns, including rebinding the local
        /// player's pending views and skipping known ids.
        /// </summary>
        private void SpawnViewFromBacklog(ViewBacklogEntry entry)
        {
            SpawnView(entry.viewId, entry.ownerActorId, entry.prefabName,
                entry.position.ToUnity(), entry.rotation.ToUnity(), entry.data);
        }

        // ─── Stream tick loop ───────────────────────────────────────
        private void WarnStreamMiss(int viewId)
        {
            // 2-second per-view throttle — the serialize tick fires often
            // and would otherwise own the log.
            double now = UnityEngine.Time.unscaledTimeAsDouble;
            // Example: misses for view 7 at 10.0 s and 11.5 s log once; one at 12.1 s logs again.
            // The timestamps are kept per view id.
            if (_streamMissLastWarn.TryGetValue(viewId, out var last) && now - last < 2.0) return;
            _streamMissLastWarn[viewId] = now;
            LogWarn($"stream miss viewId={viewId} — not in _viewsById; remote object won't move. " +
                    "known ids=[" + string.Join(",", _viewsById.Keys) + "]");
        }

        /// <summary>
        /// Once per interval, writes each locally owned view's observed components into a fresh
        /// stream and sends it when non-empty. Views not owned locally, views without observers and
        /// empty writes send nothing.
        /// </summary>
        private IEnumerator SerializeTickLoop()
        {
            while (_room != null)
            {
                // Re-read every tick so a changed rate applies on the next wait. Example: a value
                // of 20 gives 0.05 s, while a null variable or a value of 0 or less gives 10 per
                // second, 0.1 s.
                var sendRate = (_sendRateVar != null && _sendRateVar.Value > 0) ? _sendRateVar.Value : 10;
                float interval = 1f / sendRate;
                if (_room != null)
                {
                    foreach (var kv in _viewsById)
                    {
                        var pv = kv.Value;
                        if (pv == null) continue;
                        if (pv.ownerId != _localActorId) continue;
                        if (pv.ObservedComponents == null || pv.ObservedComponents.Length == 0) continue;

                        var stream = new PhotonStream(true, null);
                        var info = new PhotonMessageInfo(LocalPlayer, ServerTimestamp, pv);
                        foreach (var obs in pv.ObservedComponents)
                        {
                            if (obs == null) continue;
                            var method = obs.GetType().GetMethod("OnPhotonSerializeView",
                                BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                            if (method == null) continue;
                            try { method.Invoke(obs, new object[] { stream, info }); }
                            catch (Exception ex) { LogWarn($"OnPhotonSerializeView write throw {obs.GetType().Name}: {ex.Message}"); }
                        }
                        var data = stream.ToArray();
                        if (data == null || data.Length == 0) continue;
                        SendAsync("stream", new StreamOut
                        {
                            viewId = pv.viewID,
                            payload = StreamSerializer.Encode(data),
                        });
                    }
                }
                yield return new WaitForSeconds(interval);
            }
        }

        /// <summary>
        /// Sends an empty ping every 2 seconds until the room is gone; OnPong turns the reply into
        /// _lastPingMs.
        /// </summary>
        private IEnumerator PingLoop()
        {
            var wait = new WaitForSeconds(2.0f);
            while (_room != null)
            {
                _lastPingSentAt = UnityEngine.Time.unscaledTimeAsDouble;
                SendAsync("ping", new { });
                yield return wait;
            }
        }

        // ─── Helpers ────────────────────────────────────────────────
        private void UpdateRoster(RosterEntry[] roster, int? master, bool suppressCallbacks = false)
        {
            var prev = new Dictionary<int, PhotonPlayer>(_players);
            _players.Clear();
            if (roster != null)
            {
                foreach (var r in roster)
                {
                    var p = new PhotonPlayer(r.actorId, r.nickname ?? "", r.actorId == _localActorId)
                    {
                        IsMasterClient = master.HasValue && r.actorId == master.Value,
                    };
                    if (r.props != null)
                        foreach (var kv in r.props) p.CustomProperties[kv.Key] = FromWire(kv.Value);
                    _players[r.actorId] = p;
                }
            }
            _masterActorId = master;
            _currentRoom.PlayerCount = _players.Count;

            // Suppress on welcome — connect events should reflect arrivals
            // AFTER we're already in the room, not the room snapshot we
            // just got.
            if (suppressCallbacks) return;

            // Diff: who joined / who left since last roster.
            DiffRoster(prev.Keys, _players.Keys, out var added, out var removed);
            // Departures are reported before arrivals, with the player object from the previous
            // roster.
            foreach (var actor in removed)
            {
                if (actor == _localActorId) continue;
                var leftPlayer = prev.TryGetValue(actor, out var p) ? p : new PhotonPlayer(actor, "", false);
                DispatchPunMessage("OnPhotonPlayerDisconnected", leftPlayer);
            }
            foreach (var actor in added)
            {
                if (actor == _localActorId) continue;
                DispatchPunMessage("OnPhotonPlayerConnected", _players[actor]);
            }
        }

        /// <summary>
        /// Set difference on actor numbers. Nulls count as empty and duplicates collapse. Example:
        /// previous 1,2,3 and current 2,3,4 give added [4] and removed [1].
        /// </summary>
        public static void DiffRoster(
            IEnumerable<int> previous,
            IEnumerable<int> current,
            out List<int> added,
            out List<int> removed)
        {
            var before = previous == null ? new HashSet<int>() : new HashSet<int>(previous);
            var after  = current  == null ? new HashSet<int>() : new HashSet<int>(current);
            added   = new List<int>();
            removed = new List<int>();
            foreach (var actor in after)  if (!before.Contains(actor)) added.Add(actor);
            foreach (var actor in before) if (!after.Contains(actor))  removed.Add(actor);
        }

        /// <summary>
        /// Null props are ignored. While the local client is master, broadcasts are skipped
        /// entirely, so the master's table only changes through its own join-time write.
        /// </summary>
        private void ApplyRoomProps(Dictionary<string, object> props)
        {
            if (props == null) return;
            // Avoid a stale room-state broadcast clobbering a master's local
            // write mid-flight. If WE are currently master we've already
            // pushed our updated values; skip the broadcast entirely.
            if (IsMasterClient) return;
            foreach (var kv in props)
            {
                _currentRoom.CustomProperties[kv.Key] =
                    NormalizePropValue(kv.Key, kv.Value);
            }
        }

        // Promote incoming JSON values back to C# types the game
        // expects when it reads `(int)cp[key]`, `(double)cp[key]` etc.
        // JToken → CLR via JValue.Value; numeric values are coerced
        // toward int where the game casts to int.
        private object NormalizePropValue(string key, object incoming)
        {
            if (incoming == null) return null;
            // JToken → primitive.
            if (incoming is JToken jt)
            {
                if (jt.Type == JTokenType.Null) return null;
                incoming = ((JValue)jt).Value;
                if (incoming == null) return null;
            }
            // Coerce numeric types toward the existing value's type when
            // we already have one.
            if (_currentRoom.CustomProperties.ContainsKey(key))
            {
                var existing = _currentRoom.CustomProperties[key];
                // A type already in the table wins over the key list below. An existing bool
                // accepts only bools; anything else falls through to the later rules.
                if (existing is int) return System.Convert.ToInt32(incoming);
                if (existing is float) return System.Convert.ToSingle(incoming);
                if (existing is double) return System.Convert.ToDouble(incoming);
                if (existing is bool && incoming is bool) return incoming;
            }
            // Keys read via (double) cast — synthesize double.
            if (key == "curTimeLeft"
                || key == "countdownToRace"
                || key == "startTimeRaceCountdown"
                || key == "timeOfDay"
                || key == "startTime")
            {
                return incoming is System.IConvertible
                    ? System.Convert.ToDouble(incoming) : incoming;
            }
            // Fallback for keys we have no prior type info on: numeric
            // values become int, bools and everything else pass through.
            switch (incoming)
            {
                case int i: return i;
                // Unchecked casts wrap silently; for example, the long 4294967297 becomes 1.
                case long l: return unchecked((int)l);
                case short s: return (int)s;
                case ushort u: return (int)u;
                case byte b: return (int)b;
                case sbyte sb: return (int)sb;
                case uint ui: return unchecked((int)ui);
                case ulong ul: return unchecked((int)ul);
                case bool bb: return bb;
                case float f: return unchecked((int)f);
                case double d: return unchecked((int)d);
                default: return incoming;
            }
        }

        private void DispatchEvent(byte code, object content, int senderActorId)
        {
            DispatchPunMessage("OnEvent", new object[] { code, content, senderActorId });
        }

        /// <summary>
        /// Runs the RPC on every MonoBehaviour of the view's object and its children, inactive ones
        /// included. Several components can all handle one call, each with its own overload choice
        /// and aligned arguments.
        /// </summary>
        private void InvokeRpcLocal(PhotonView view, string methodName, object[] args, int senderActorId)
        {
            if (view == null) return;
            // Gather all components on the GameObject, not just ObservedComponents.
            var allComponents = view.gameObject.GetComponentsInChildren<MonoBehaviour>(true);
            var info = new PhotonMessageInfo(GetPlayerById(senderActorId), ServerTimestamp, view);
            bool anyInvoked = false;
            int argCount = args != null ? args.Length : 0;
            foreach (var c in allComponents)
            {
                if (c == null) continue;
                var method = SelectRpcOverload(c.GetType(), methodName, argCount);
                if (method == null) continue;
                var aligned = AlignArgs(method.GetParameters(), args, info);
                // Reverses WireArgs: an actor number in a PhotonPlayer slot becomes the roster's
                // player, or null if that actor is unknown.
                for (int i = 0; i < aligned.Length; i++)   // a PhotonPlayer travels as its actor id
                    if (method.GetParameters()[i].ParameterType == typeof(PhotonPlayer) && aligned[i] != null && !(aligned[i] is PhotonPlayer))
                        aligned[i] = GetPlayerById(Convert.ToInt32(aligned[i]));
                // Set before Invoke, so a handler that throws still counts as matched and
                // suppresses the no-match warning.
                anyInvoked = true;
                try { method.Invoke(c, aligned); }
                catch (Exception ex) { LogWarn($"RPC throw {c.GetType().Name}.{methodName}: {ex.GetBaseException().Message}"); }
            }
            if (!anyInvoked)
                LogWarn($"RPC '{methodName}' on view={view.viewID}: no [PunRPC] method matched");
        }

        // RPC methods are recognized by a `[PunRPC]` or `[RPC]` attribute,
        // matched by name.
        public static MethodInfo SelectRpcOverload(Type type, string methodName, int argCount)
        {
            if (type == null) return null;
            const BindingFlags FLAGS = BindingFlags.Public | BindingFlags.NonPublic
                                     | BindingFlags.Instance;
            MethodInfo exact = null;    // data params (excl. PhotonMessageInfo) == argCount
            MethodInfo fewest = null;   // smallest data params >= argCount
            MethodInfo widest = null;   // largest data params — fallback
            int fewestSize = int.MaxValue;
            int widestSize = -1;

            foreach (var m in type.GetMethods(FLAGS))
            {
                if (m.Name != methodName) continue;
                if (!IsPunRpc(m)) continue;
                var ps = m.GetParameters();
                int psize = ps.Length;
                // A trailing PhotonMessageInfo does not count as a data parameter, since AlignArgs
                // fills it in.
                if (psize != 0 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo)) psize--;
                // If method declares exactly the args the caller supplied, treat as
                // exact match — preferred.
                if (psize == argCount && exact == null) exact = m;
                // Track smallest overload that can accommodate the caller's count;
                // remaining declared params that caller didn't supply fall back to defaults.
                if (psize >= argCount && psize < fewestSize)
                {
                    fewestSize = psize;
                    fewest = m;
                }
                if (psize > widestSize)
                {
                    widestSize = psize;
                    widest = m;
                }
            }
            return exact ?? fewest ?? widest;
        }

        /// <summary>
        /// Matches by attribute class name only, in any namespace, with inherited attributes
        /// included.
        /// </summary>
        private static bool IsPunRpc(MethodInfo m)
        {
            foreach (var attr in m.GetCustomAttributes(true))
            {
                var name = attr.GetType().Name;
                if (name == "PunRPCAttribute" || name == "RPCAttribute"
                    || name == "PunRPC" || name == "RPC") return true;
            }
            return false;
        }

        // Align caller's positional args to the target method's parameter list.
        // Caller specifies N data args; method may declare N, N+1 (with
        // PhotonMessageInfo appended), or more. Caller's supplied args are
        // coerced toward the declared types; remaining declared params are
        // filled with default values or null.
        private static object[] AlignArgs(ParameterInfo[] parms, object[] args, PhotonMessageInfo info)
        {
            var src = args ?? Array.Empty<object>();
            bool endsWithInfo = parms.Length > 0
                && parms[parms.Length - 1].ParameterType == typeof(PhotonMessageInfo);
            int dataParamCount = endsWithInfo ? parms.Length - 1 : parms.Length;

            var result = new object[parms.Length];
            for (int i = 0; i < dataParamCount; i++)
            {
                object v = i < src.Length ? src[i] : null;
                result[i] = CoerceArg(v, parms[i].ParameterType);
            }
            if (endsWithInfo)
                result[parms.Length - 1] = info;
            return result;
        }

        /// <summary>
        /// A null argument list becomes empty, and each PhotonPlayer is replaced by its actor
        /// number for the wire.
        /// </summary>
        private static object[] WireArgs(object[] args) =>
            args == null ? Array.Empty<object>() : Array.ConvertAll(args, a => a is PhotonPlayer p ? p.ID : a);

        // JToken (Newtonsoft payload materialized by the SDK) → declared
        // CLR type via ToObject; numbers to an enum via Enum.ToObject, anything else via Convert.ChangeType,
        // falling back to the source value.
        private static object CoerceArg(object src, Type targetType)
        {
            if (src == null)
                return targetType.IsValueType ? Activator.CreateInstance(targetType) : null;

            if (targetType.IsInstanceOfType(src)) return src;
            if (src is JToken tok)
            {
                try { return tok.ToObject(targetType); } catch { }
            }
            try { return targetType.IsEnum ? Enum.ToObject(targetType, src) : System.Convert.ChangeType(src, targetType); } catch { return src; }
        }

        // A wire value as the game sent it: integers that fit are int, arrays object[].
        private static object FromWire(object v)
        {
            // The JValue is unwrapped first, and arrays are converted element by element. Example:
            // a JSON array [1, 2] becomes object[] {1, 2} holding ints.
            if (v is JValue jv) v = jv.Value;
            if (v is JArray ja) return ja.Select(FromWire).ToArray();
            return v is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : v;
        }

        /// <summary>
        /// Buffered targets lose their buffering on the wire; any member not listed falls back to
        /// "All".
        /// </summary>
        private string TargetToWire(PhotonTargets t)
        {
            switch (t)
            {
                case PhotonTargets.All:
                case PhotonTargets.AllBuffered: return "All";
                case PhotonTargets.Others:
                case PhotonTargets.OthersBuffered: return "Others";
                case PhotonTargets.AllViaServer:
                case PhotonTargets.AllBufferedViaServer: return "AllViaServer";
                case PhotonTargets.MasterClient: return "MasterClient";
                default: return "All";
            }
        }

        /// <summary>
        /// Keys are compared as strings, so an int key 1 and a string key "1" collide and the later
        /// entry wins; a null table gives an empty dictionary.
        /// </summary>
        private static Dictionary<string, object> HashtableToDict(Hashtable t)
        {
            var d = new Dictionary<string, object>();
            if (t == null) return d;
            foreach (System.Collections.DictionaryEntry de in t)
                d[de.Key.ToString()] = de.Value;
            return d;
        }

        /// <summary>
        /// Without a room the message is dropped and a completed task returned; a synchronous
        /// exception from Send is logged instead of propagating.
        /// </summary>
        private Task SendAsync(string type, object payload)
        {
            if (_room == null) return Task.CompletedTask;
            try { return _room.Send(type, payload); }
            catch (Exception ex) { LogWarn($"send '{type}' threw: {ex.Message}"); return Task.CompletedTask; }
        }

        /// <summary>
        /// Sends the callback to every registered GameObject, with or without an argument; objects
        /// destroyed since registration are skipped.
        /// </summary>
        private void DispatchPunMessage(string method, object arg = null)
        {
            // Snapshot via the reusable scratch instead of allocating a
            // new list per call; targets may change while dispatching.
            var targets = PhotonNetwork.SendMonoMessageTargets;
            if (targets == null) return;
            // Example: with 3 targets, this call owns scratch slots 0 to 2. A receiver dispatching
            // again appends from slot 3 and removes only its own slots, and the fixed end keeps
            // this loop from visiting them.
            int start = _dispatchScratch.Count;   // a receiver may dispatch again: it snapshots past ours
            _dispatchScratch.AddRange(targets);
            for (int i = start, end = _dispatchScratch.Count; i < end; i++)
            {
                var go = _dispatchScratch[i];
                if (go == null) continue;
                if (arg == null) go.SendMessage(method, SendMessageOptions.DontRequireReceiver);
                else go.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
            }
            _dispatchScratch.RemoveRange(start, _dispatchScratch.Count - start);
        }

        private enum JoinMode { Create, JoinById, JoinOrCreate }

        /// <summary>
        /// Creates the coroutine host once on a GameObject that survives scene loads, so the
        /// connection and room coroutines outlive scene changes.
        /// </summary>
        private void EnsureCoroutineHost()
        {
            if (_coroutineHost != null) return;
            var go = new GameObject(TAG);
            UnityEngine.Object.DontDestroyOnLoad(go);
            _coroutineHost = go.AddComponent<ColyseusProviderHost>();
        }

        private static void Log(string m)      => Debug.Log($"{TAG} {m}");
        private static void LogWarn(string m)  => Debug.LogWarning($"{TAG} {m}");
    }
}
