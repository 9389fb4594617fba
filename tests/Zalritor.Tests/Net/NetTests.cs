// NET part (003): two ColyseusProviders against the room server stand-in (stubs/Server, in-process on loopback), one test per NET job.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;
using Zalritor.Net.Colyseus;
using Zalritor.Server;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Zalritor.Tests.Net
{
    /// <summary>Callback target (in SendMonoMessageTargets): records what the providers dispatch.</summary>
    public class NetCallbacks : MonoBehaviour
    {
        public static readonly List<string> Heard = new List<string>();
        void OnConnectedToPhoton() => Heard.Add("OnConnectedToPhoton");
        void OnConnectedToMaster() => Heard.Add("OnConnectedToMaster");
        void OnReceivedRoomListUpdate() => Heard.Add("OnReceivedRoomListUpdate");
        void OnJoinedRoom() => Heard.Add("OnJoinedRoom");
        void OnLeftRoom() => Heard.Add("OnLeftRoom");
        void OnDisconnectedFromPhoton() => Heard.Add("OnDisconnectedFromPhoton");
        void OnFailedToConnectToPhoton(DisconnectCause cause) => Heard.Add("OnFailedToConnectToPhoton:" + cause);
        void OnPhotonJoinRoomFailed(object[] codeAndMsg) => Heard.Add("OnPhotonJoinRoomFailed:" + codeAndMsg[0]);
        void OnConnectionFail(DisconnectCause cause) => Heard.Add("OnConnectionFail:" + cause);
        void OnPhotonPlayerConnected(PhotonPlayer p) => Heard.Add("OnPhotonPlayerConnected:" + p.ID);
        void OnPhotonPlayerDisconnected(PhotonPlayer p) => Heard.Add("OnPhotonPlayerDisconnected:" + p.ID);
        void OnMasterClientSwitched(PhotonPlayer p) => Heard.Add("OnMasterClientSwitched:" + p?.ID);
        void OnPhotonCustomRoomPropertiesChanged(Hashtable props) => Heard.Add("OnPhotonCustomRoomPropertiesChanged");
        void OnEvent(object[] e) => Heard.Add($"OnEvent:{e[0]}:{e[1]}:{e[2]}");
        void OnOwnershipTransfered(PhotonView pv) => Heard.Add("OnOwnershipTransfered:" + pv.ownerId);
    }

    /// <summary>A callback target that leaves the room as soon as it is in it.</summary>
    public class NetLeaver : MonoBehaviour { void OnJoinedRoom() => PhotonNetwork.LeaveRoom(); }

    /// <summary>The networked prefab's script: RPC, stream and spawn messages.</summary>
    public class NetCube : MonoBehaviour
    {
        public List<string> Heard = new List<string>();
        public Vector3 streamedPos;
        public float streamedSpeed;
        void OnPhotonInstantiate(PhotonMessageInfo info) => Heard.Add("Instantiate:" + info.sender?.ID);
        void OnPhotonViewIdRebound(int id) => Heard.Add("Rebound:" + id);
        [PunRPC] void Hit(int n, string s, Vector3 v, PhotonMessageInfo info) => Heard.Add($"Hit:{n}:{s}:{v}:{info.sender?.ID}");
        [PunRPC] void Hurt(float d, PlayerEntity.InjuryCause c) => Heard.Add($"Hurt:{d}:{c}");
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting) { stream.SendNext(transform.position); stream.SendNext(2.5f); }
            else { streamedPos = (Vector3)stream.ReceiveNext(); streamedSpeed = (float)stream.ReceiveNext(); }
        }
    }

    public class NetTests : IDisposable
    {
        readonly WebApplication app;
        readonly string url;
        static List<string> Heard => NetCallbacks.Heard;

        public NetTests() { (app, url) = ServerHost.Start(); }

        public void Dispose()
        {
            NetworkProvider.Current = null;
            PhotonNetwork.SendMonoMessageTargets = null;
            app.StopAsync(new CancellationTokenSource(200).Token).Wait();
        }

        // ---- helpers ----
        void Start()
        {
            EngineHost.Reset();
            Heard.Clear();
            PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject> { new GameObject("callbacks").AddComponent<NetCallbacks>().gameObject };
            EngineHost.RegisterResource("NetCube", () =>
            {
                var go = new GameObject("NetCube");
                var pv = go.AddComponent<PhotonView>();
                pv.ObservedComponents = new Component[] { go.AddComponent<NetCube>() };
                return go;
            });
        }

        ColyseusProvider Connected()
        {
            var p = new ColyseusProvider(url, null, null);
            As(p, () => PhotonNetwork.ConnectUsingSettings("1"));
            return p;
        }

        static T As<T>(ColyseusProvider p, Func<T> act) { NetworkProvider.Current = p; return act(); }
        static void As(ColyseusProvider p, Action act) { NetworkProvider.Current = p; act(); }

        static void Until(Func<bool> done)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(sw.ElapsedMilliseconds < 15000, "timed out");
                EngineHost.Step();
                Thread.Sleep(1);
            }
        }

        static void Settle() { for (int i = 0; i < 30; i++) { EngineHost.Step(); Thread.Sleep(2); } }

        // A creates a room (master), B finds it in the list and joins it by id.
        (ColyseusProvider a, ColyseusProvider b) Pair(Hashtable props = null)
        {
            var a = Connected();
            As(a, () => PhotonNetwork.CreateRoom("r", new RoomOptions { MaxPlayers = 4, CustomRoomProperties = props }, TypedLobby.Default));
            Until(() => a.LocalPlayer != null);
            var b = Connected();
            Until(() => b.GetRoomList().Length == 1);
            As(b, () => PhotonNetwork.JoinRoom(b.GetRoomList()[0].Name));
            Until(() => b.LocalPlayer != null && a.PlayerList.Length == 2);
            return (a, b);
        }

        // The owner's object, re-bound to the server's id, and the other player's copy of it.
        static (GameObject mine, GameObject theirs) Spawn(ColyseusProvider owner, Vector3 at)
        {
            var mine = As(owner, () => PhotonNetwork.Instantiate("NetCube", at, Quaternion.identity, 0, null));
            var pv = mine.GetComponent<PhotonView>();
            Until(() => pv.viewID > 0 && UnityEngine.Object.FindObjectsOfType<PhotonView>().Any(v => v.viewID == pv.viewID && v != pv));
            return (mine, UnityEngine.Object.FindObjectsOfType<PhotonView>().Single(v => v.viewID == pv.viewID && v != pv).gameObject);
        }

        // ---- NET-1 ----
        [Fact]
        public void Net1_ConnectIsReportedAtOnce()
        {
            Start();
            Assert.False(PhotonNetwork.ConnectUsingSettings("1"));   // no provider yet
            var a = Connected();
            Assert.True(PhotonNetwork.connected && PhotonNetwork.connectedAndReady);
            Assert.Equal(ConnectionState.Connected, PhotonNetwork.connectionState);
            Assert.False(PhotonNetwork.inRoom);
            Assert.Equal(new[] { "OnConnectedToPhoton", "OnConnectedToMaster" }, Heard.Take(2));
        }

        // ---- NET-2 ----
        [Fact]
        public void Net2_RoomListShowsRoomsWithScalarMetadata()
        {
            Start();
            var props = new Hashtable { ["levelName"] = "Arena", ["netVersion"] = 3, ["countdownToRace"] = 5.5, ["curGameState"] = 0 };
            var (a, b) = Pair(props);
            Until(() => b.GetRoomList().Length == 1 && b.GetRoomList()[0].PlayerCount == 2);
            var r = As(b, () => PhotonNetwork.GetRoomList())[0];
            Assert.Equal(4, r.MaxPlayers);
            Assert.True(r.IsOpen);
            Assert.Equal("Arena", r.CustomProperties["levelName"]);
            Assert.Equal(3, r.CustomProperties["netVersion"]);
            Assert.Equal(5.5, r.CustomProperties["countdownToRace"]);
            Assert.Equal(2, PhotonNetwork.countOfPlayers);
            Assert.Contains("OnReceivedRoomListUpdate", Heard);
        }

        // ---- NET-3 ----
        [Fact]
        public void Net3_CreateJoinByIdAndJoinOrCreateMeetInOneRoom()
        {
            Start();
            var (a, b) = Pair(new Hashtable { ["levelName"] = "Arena" });
            Assert.True(a.IsMasterClient);
            Assert.False(b.IsMasterClient);
            Assert.Equal((1, 2), (a.LocalPlayer.ID, b.LocalPlayer.ID));
            Assert.Equal(4, b.CurrentRoom.MaxPlayers);
            Assert.Equal("Arena", b.CurrentRoom.CustomProperties["levelName"]);
            Assert.Equal(b.GetRoomList()[0].Name, a.CurrentRoom.Name);   // the room's name is the id others join by
            Assert.Equal(2, Heard.Count(h => h == "OnJoinedRoom"));
            Assert.Contains("OnPhotonPlayerConnected:2", Heard);

            var c = Connected();
            As(c, () => c.JoinRandomRoom());
            Until(() => c.LocalPlayer != null && a.PlayerList.Length == 3);
            Assert.Equal(3, c.LocalPlayer.ID);
            Assert.Equal(3, b.PlayerList.Length);
        }

        // GameManager.connectToRoom asks again each second while the room is not there yet: a slow join is asked twice.
        [Fact]
        public void Net3_AJoinAskedAgainWhileInFlightIsOneSession()
        {
            Start();
            var (a, b) = Pair();
            var c = Connected();
            Until(() => c.GetRoomList().Length == 1);
            Heard.Clear();
            As(c, () => PhotonNetwork.JoinRoom(c.GetRoomList()[0].Name));
            As(c, () => PhotonNetwork.JoinRoom(c.GetRoomList()[0].Name));
            Until(() => c.LocalPlayer != null && a.PlayerList.Length >= 3);
            Settle(); Settle();
            Assert.Equal(new[] { 1, 2, 3 }, As(b, () => PhotonNetwork.playerList).Select(p => p.ID).OrderBy(i => i));
            Assert.Equal(3, c.LocalPlayer.ID);
            Assert.Single(Heard, h => h == "OnJoinedRoom");
        }

        [Fact]
        public void Net3_JoiningAnUnknownRoomFails()
        {
            Start();
            var a = Connected();
            Assert.True(PhotonNetwork.JoinRoom("nosuchroom"));
            Until(() => Heard.Contains("OnPhotonJoinRoomFailed:4212"));   // the server's refusal, not a lost connection
            Assert.DoesNotContain(Heard, h => h.StartsWith("OnFailedToConnectToPhoton"));
            Assert.False(PhotonNetwork.inRoom);
        }

        // ---- NET-4 ----
        [Fact]
        public void Net4_SpawnIsSeenByBothAndReboundToTheServerId()
        {
            Start();
            var (a, b) = Pair();
            var mine = As(a, () => PhotonNetwork.Instantiate("NetCube", new Vector3(1, 2, 3), Quaternion.identity, 0, new object[] { "red", 1 }));
            var pv = mine.GetComponent<PhotonView>();
            Assert.True(pv.viewID < 0);
            Assert.Equal(new[] { "Instantiate:1" }, mine.GetComponent<NetCube>().Heard);
            Until(() => UnityEngine.Object.FindObjectsOfType<PhotonView>().Count(v => v.viewID == 1001) == 2);
            var theirs = UnityEngine.Object.FindObjectsOfType<PhotonView>().Single(v => v.viewID == 1001 && v != pv).gameObject;
            Assert.Contains("Rebound:1001", mine.GetComponent<NetCube>().Heard);
            Assert.Equal(new Vector3(1, 2, 3), theirs.transform.position);
            Assert.Equal(1, theirs.GetComponent<PhotonView>().ownerId);
            Assert.Equal(new object[] { "red", 1 }, theirs.GetComponent<PhotonView>().instantiationData);
            Assert.Contains(theirs, PhotonNetwork.SendMonoMessageTargets);
            Assert.Equal(new[] { "Instantiate:1" }, theirs.GetComponent<NetCube>().Heard);
            Assert.True(As(a, () => pv.isMine));
            Assert.False(As(b, () => theirs.GetComponent<PhotonView>().isMine));
        }

        // ---- NET-5 ----
        [Fact]
        public void Net5_RpcReachesItsTargets()
        {
            Start();
            var (a, b) = Pair();
            var (mine, theirs) = Spawn(a, Vector3.zero);
            List<string> onA = mine.GetComponent<NetCube>().Heard, onB = theirs.GetComponent<NetCube>().Heard;
            onA.Clear(); onB.Clear();
            var v = new Vector3(1, 2, 3);
            As(a, () => mine.GetPhotonView().RPC("Hit", PhotonTargets.All, 1, "all", v));
            Assert.Equal(new[] { $"Hit:1:all:{v}:1" }, onA);                 // run locally at once
            As(a, () => mine.GetPhotonView().RPC("Hit", PhotonTargets.Others, 2, "others", v));
            As(b, () => theirs.GetPhotonView().RPC("Hit", PhotonTargets.MasterClient, 3, "master", v));
            As(a, () => mine.GetPhotonView().RPC("Hit", a.GetPlayerById(2), 4, "one", v));
            Until(() => onB.Count == 3 && onA.Count == 2);
            Assert.Equal(new[] { $"Hit:1:all:{v}:1", $"Hit:2:others:{v}:1", $"Hit:4:one:{v}:1" }, onB);
            Assert.Equal($"Hit:3:master:{v}:2", onA[1]);
            As(a, () => mine.GetPhotonView().RPC("Hurt", PhotonTargets.Others, -5f, PlayerEntity.InjuryCause.CarCrush));
            Until(() => onB.Count == 4);
            Assert.Equal("Hurt:-5:CarCrush", onB[3]);
        }

        [Fact]
        public void Net5_RpcOnASceneViewReachesTheMaster()
        {
            Start();
            var (a, b) = Pair();
            var scene = new GameObject("GameManager");
            var pv = scene.AddComponent<PhotonView>();
            pv.viewID = 5;
            var cube = scene.AddComponent<NetCube>();
            As(b, () => pv.RPC("Hit", PhotonTargets.MasterClient, 7, "scene", Vector3.zero));
            Until(() => cube.Heard.Count == 1);
            Assert.Equal($"Hit:7:scene:{Vector3.zero}:2", cube.Heard[0]);
        }

        // ---- NET-6 ----
        [Fact]
        public void Net6_StreamCarriesTheOwnersObservedValues()
        {
            Start();
            var (a, b) = Pair();
            var (mine, theirs) = Spawn(a, Vector3.zero);
            mine.transform.position = new Vector3(4, 5, 6);
            var remote = theirs.GetComponent<NetCube>();
            Until(() => remote.streamedPos == new Vector3(4, 5, 6));
            Assert.Equal(2.5f, remote.streamedSpeed);
            Assert.Equal(Vector3.zero, mine.GetComponent<NetCube>().streamedPos);   // nothing streams back to the owner
        }

        // ---- NET-7 ----
        [Fact]
        public void Net7_RoomPropertiesReachTheOthersAndTheListing()
        {
            Start();
            var (a, b) = Pair(new Hashtable { ["redKills"] = 0 });
            As(a, () => PhotonNetwork.room.SetCustomProperties(new Hashtable { ["redKills"] = 3, ["curTimeLeft"] = 90 }));
            Assert.Equal(3, a.CurrentRoom.CustomProperties["redKills"]);      // the local copy at once
            Until(() => Equals(b.CurrentRoom.CustomProperties["redKills"], 3));
            Assert.Equal(90.0, b.CurrentRoom.CustomProperties["curTimeLeft"]);
            Assert.Contains("OnPhotonCustomRoomPropertiesChanged", Heard);
            Until(() => Equals(b.GetRoomList()[0].CustomProperties["redKills"], 3));
        }

        // ---- NET-8 ----
        [Fact]
        public void Net8_PlayerPropertiesTravelInTheRoster()
        {
            Start();
            var (a, b) = Pair();
            As(b, () => PhotonNetwork.player.SetCustomProperties(new Hashtable { ["nickname"] = "Bee", ["chosenCarNum"] = "2", ["carNum"] = 5 }));
            Assert.Equal("Bee", b.LocalPlayer.CustomProperties["nickname"]);   // the local copy at once
            Until(() => Equals(a.GetPlayerById(2).CustomProperties["nickname"], "Bee"));
            Assert.Equal("2", a.GetPlayerById(2).CustomProperties["chosenCarNum"]);
            Assert.Equal(5, a.GetPlayerById(2).CustomProperties["carNum"]);
            Assert.Null(a.GetPlayerById(2).CustomProperties["xp"]);
        }

        // ---- NET-9 ----
        [Fact]
        public void Net9_EventsReachReceiversAndCachedOnesLateJoiners()
        {
            Start();
            var (a, b) = Pair();
            As(a, () => NetworkProvider.Current.RaiseEvent(199, 1234, RaiseEventTarget.All, false));
            As(a, () => NetworkProvider.Current.RaiseEvent(7, "hi", RaiseEventTarget.Others, true));
            Until(() => Heard.Count(h => h.StartsWith("OnEvent")) == 3);
            Assert.Equal(2, Heard.Count(h => h == "OnEvent:199:1234:1"));
            Assert.Equal(1, Heard.Count(h => h == "OnEvent:7:hi:1"));
            var c = Connected();
            Until(() => c.GetRoomList().Length == 1);
            As(c, () => PhotonNetwork.JoinRoom(c.GetRoomList()[0].Name));
            Until(() => Heard.Count(h => h == "OnEvent:7:hi:1") == 2);   // replayed in the late joiner's welcome
        }

        // ---- NET-10 ----
        [Fact]
        public void Net10_OwnershipTransferReachesBoth()
        {
            Start();
            var (a, b) = Pair();
            var (mine, theirs) = Spawn(a, Vector3.zero);
            As(a, () => a.OnOwnershipTransferred(mine.GetPhotonView(), 2));
            Until(() => Heard.Count(h => h == "OnOwnershipTransfered:2") == 2);
            Assert.False(As(a, () => mine.GetPhotonView().isMine));
            Assert.True(As(b, () => theirs.GetPhotonView().isMine));
        }

        // ---- NET-11 ----
        [Fact]
        public void Net11_MasterLeavesAndTheOtherTakesOver()
        {
            Start();
            var (a, b) = Pair();
            var (mine, theirs) = Spawn(a, Vector3.zero);
            Heard.Clear();
            Assert.True(As(a, () => PhotonNetwork.LeaveRoom()));
            Assert.False(a.InRoom);
            Assert.Equal(0, a.SpawnedViewCount);
            Until(() => !theirs);                                            // despawned after the roster
            Assert.True(b.IsMasterClient);
            Assert.Equal(b.LocalPlayer, As(b, () => PhotonNetwork.masterClient));
            Assert.Single(b.PlayerList);
            Settle();
            Assert.Equal(new[] { "OnLeftRoom", "OnMasterClientSwitched:2", "OnPhotonPlayerDisconnected:1" }, Heard.Where(h => h != "OnReceivedRoomListUpdate"));
        }

        // A callback that leaves the room: the other targets still hear the message it came from.
        [Fact]
        public void Net11_LeavingFromACallbackStillReachesTheOthers()
        {
            Start();
            PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject> { new GameObject("leaver").AddComponent<NetLeaver>().gameObject, PhotonNetwork.SendMonoMessageTargets.Single() };
            var a = Connected();
            As(a, () => PhotonNetwork.CreateRoom("r", new RoomOptions(), TypedLobby.Default));
            Until(() => Heard.Contains("OnLeftRoom"));
            Settle();
            Assert.Contains("OnJoinedRoom", Heard);
            Assert.False(a.InRoom);
        }

        [Fact]
        public void Net11_DisconnectLeavesTheRoom()
        {
            Start();
            var (a, b) = Pair();
            Heard.Clear();
            As(b, () => PhotonNetwork.Disconnect());
            Assert.False(PhotonNetwork.connected);
            Assert.False(PhotonNetwork.inRoom);
            Until(() => a.PlayerList.Length == 1);
            Settle();
            Assert.Equal(1, Heard.Count(h => h == "OnDisconnectedFromPhoton"));
            Assert.Contains("OnPhotonPlayerDisconnected:2", Heard);
        }

        [Fact]
        public void Net11_ALostServerIsAConnectionFailTheGameLogs()
        {
            Cmb.CmbKit.Map();                                                // its GameManager hears the callbacks
            Heard.Clear();
            PhotonNetwork.SendMonoMessageTargets.Add(new GameObject("callbacks").AddComponent<NetCallbacks>().gameObject);
            var a = Connected();
            As(a, () => PhotonNetwork.CreateRoom("r", new RoomOptions(), TypedLobby.Default));
            Until(() => a.LocalPlayer != null);
            app.StopAsync(new CancellationTokenSource(200).Token).Wait();
            Until(() => Heard.Contains("OnDisconnectedFromPhoton"));
            Assert.Equal(new[] { "OnConnectionFail:ServerTimeout", "OnLeftRoom", "OnDisconnectedFromPhoton" }, Heard.SkipWhile(h => h != "OnConnectionFail:ServerTimeout"));
            Assert.Equal("ConnectionFail: ServerTimeout", phpLogin.disconnectCause);
            phpLogin.disconnectCause = "";
        }

        // ---- NET-12 ----
        [Fact]
        public void Net12_PingIsTheTimeToThePong()
        {
            Start();
            var (a, b) = Pair();
            Until(() => As(a, () => PhotonNetwork.GetPing()) > 0);
            Assert.True(a.GetPing() < 1000);
            Assert.Equal(Time.unscaledTimeAsDouble, PhotonNetwork.time);
        }
    }
}
