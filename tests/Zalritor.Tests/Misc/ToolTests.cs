// MISC-24..26: the demo mouse-aimed gun, editor/QA cheats, small toggles and debug prints.
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Zalritor.Tests.Misc
{
    public class ToolTests
    {
        /// <summary>
        /// Game.s is assigned directly, and isPlayLevel is set to true, without the Game's object
        /// ever being activated.
        /// </summary>
        static Zalritor.Game PlayLevelGame()
        {
            var game = M.Go("Game", false).AddComponent<Zalritor.Game>();
            Zalritor.Game.s = game; game.isPlayLevel = true;
            return game;
        }

        [Fact]
        public void MISC_24_GunTurnsTowardTheMouseAndSpawnsProjectiles()
        {
            EngineHost.Reset();
            // The camera looks along +z from z = -10, with the default rotation. The aim ray below
            // is cast from this camera.
            var cam = M.Go("cam"); cam.tag = "MainCamera"; cam.AddComponent<Camera>(); cam.transform.position = new Vector3(0, 0, -10);
            var gun = M.Go("gun", false);
            var barrel = M.Go("barrel", true, gun.transform);
            var shot = EngineHost.MakeAsset(() => new GameObject("shot"));
            // Set fills the gun's fields by name. The barrel is both the object that turns and the
            // launch point, and it turns about its up axis.
            gun.AddComponent<Zalritor.Gun>().Set("rotateObj", barrel).Set("projectileObj", shot).Set("launchPosTF", barrel.transform)
                .Set("rotateObjAxis", Zalritor.Axis.Up);
            gun.SetActive(true);
            // The mouse stays at this screen point with the left button held for the whole turn.
            EngineHost.SetMousePosition(new Vector3(1280, 360, 0));
            EngineHost.SetMouseButton(0, true);
            EngineHost.StepSeconds(6);   // the barrel turns at its own speed
            var ray = cam.GetComponent<Camera>().ScreenPointToRay(new Vector3(1280, 360, 0));
            // The aim is the direction from the world origin toward the point 1000 units along the
            // mouse ray. The barrel is expected to point within 1 degree of it.
            var aim = (cam.transform.position + ray.direction * 1000).normalized;
            Assert.True(Vector3.Angle(aim, barrel.transform.forward) < 1, "barrel " + barrel.transform.forward + " aim " + aim);
            // The spawned shot is expected to face world forward, whatever direction the barrel
            // has turned to.
            Assert.Equal(Vector3.forward, GameObject.Find("shot(Clone)").transform.forward);
            M.NoErrors();
        }

        /// <summary>
        /// PeerEar records each OnEvent message as "first:second" from its argument array, such as
        /// "199:" followed by a timestamp.
        /// </summary>
        class PeerEar : MonoBehaviour { public List<string> heard = new(); void OnEvent(object[] e) => heard.Add(e[0] + ":" + e[1]); }

        /// <summary>
        /// Comparing the serialized JSON checks both the field values and their order in the
        /// cheats' result objects.
        /// </summary>
        static string Json(object o) => Newtonsoft.Json.JsonConvert.SerializeObject(o);

        [Fact]
        public void MISC_25_EditorCheatsGatedAndPingSentThroughTheRoom()
        {
            EngineHost.Reset();
            // Game.s is null, so the spawn cheat below reports "no-game".
            Zalritor.Game.s = null;
            var ed = M.Go("editor").AddComponent<Zalritor.GameEditor>();
            Assert.False(ed.enabled);   // a player build is not the editor and its product name has no "TEST"
            // A product name containing "TEST" enables a newly added GameEditor. The finally block
            // puts the name back.
            EngineHost.ProductName = "Zalritor TEST";
            var qa = M.Go("qa").AddComponent<Zalritor.GameEditor>();
            Assert.True(qa.enabled);
            qa.TogglePretendSlowFPS(); qa.ToggleBotShooting(); qa.ToggleInfiniTurbo();
            Assert.True(qa.pretendSlowFPS && qa.disableBotShooting && qa.infiniTurbo);
            Assert.Equal("{\"spawned\":false,\"reason\":\"no-game\"}", Json(qa.SpawnNetworkBotCheat()));
            // With a play-level game and a game manager present, the reason changes from "no-game"
            // to "not-in-room".
            var gm = PlayLevelGame().gameManager = M.Go("gm", false).AddComponent<Zalritor.GameManager>();
            // The resource "Bot" carries a PhotonView and is loaded by name as the player prefab,
            // which is the prefab the spawn cheat reports.
            EngineHost.RegisterResource("Bot", () => { var b = new GameObject("Bot"); b.AddComponent<PhotonView>(); return b; });
            gm.playerPrefab = (GameObject)Resources.Load("Bot");
            Assert.Equal("{\"spawned\":false,\"reason\":\"not-in-room\"}", Json(qa.SpawnNetworkBotCheat()));
            Assert.Contains("not-in-room", Json(qa.PingPeerCheat()));

            // The server started here is stopped in the finally block, even if an assertion fails.
            var (app, url) = Zalritor.Server.ServerHost.Start();
            try
            {
                var ear = M.Go("ear").AddComponent<PeerEar>();
                // Only the ear's object is a target for mono messages, so it alone receives the
                // ping event.
                PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject> { ear.gameObject };
                var p = new Zalritor.Net.Colyseus.ColyseusProvider(url, null, null);
                NetworkProvider.Current = p;
                PhotonNetwork.ConnectUsingSettings("1");
                PhotonNetwork.CreateRoom("qa", new RoomOptions { MaxPlayers = 2 }, TypedLobby.Default);
                var sw = Stopwatch.StartNew();
                // The loop polls for at most 15 s, stepping the engine and sleeping 1 ms between
                // steps. The same stopwatch is reused for the second wait, so 15 s covers both
                // waits together.
                while (!PhotonNetwork.inRoom && sw.ElapsedMilliseconds < 15000) { EngineHost.Step(); Thread.Sleep(1); }
                // Once in a room, the cheat spawns a "Bot(Clone)" instance at (0, 5, 0).
                Assert.Equal("{\"spawned\":true,\"cmd\":\"spawnNetworkBot\",\"prefab\":\"Bot\",\"instance\":\"Bot(Clone)\",\"pos\":{\"x\":0.0,\"y\":5.0,\"z\":0.0}}",
                    Json(qa.SpawnNetworkBotCheat()));
                var ping = Newtonsoft.Json.Linq.JObject.FromObject(qa.PingPeerCheat());
                Assert.Equal((true, "pingPeer"), ((bool)ping["ok"], (string)ping["cmd"]));
                while (ear.heard.Count == 0 && sw.ElapsedMilliseconds < 15000) { EngineHost.Step(); Thread.Sleep(1); }
                // Exactly one event is expected: code 199, carrying the timestamp that the ping
                // result returned.
                Assert.Equal("199:" + ping["timestamp"], Assert.Single(ear.heard));
            }
            finally
            {
                // These statics would otherwise carry into later tests, so each one is restored
                // here.
                NetworkProvider.Current = null; PhotonNetwork.SendMonoMessageTargets = null; EngineHost.ProductName = "Zalritor";
                // The 200 ms token limits how long the server's shutdown can take.
                app.StopAsync(new CancellationTokenSource(200).Token).Wait();
            }
        }

        [Fact]
        public void MISC_26_TimeScaleToggleKeysSkyAndInfo()
        {
            EngineHost.Reset();
            var game = PlayLevelGame();
            // The scale is applied only on the step after enabling, but it is put back to 1 as
            // soon as the object is deactivated.
            var slow = M.Go("slow", false); slow.AddComponent<Zalritor.TimeScale>().scaleWhileEnabled = 0.5f;
            slow.SetActive(true);
            Assert.Equal(1f, Time.timeScale);
            EngineHost.Step();
            Assert.Equal(0.5f, Time.timeScale);
            slow.SetActive(false);
            Assert.Equal(1f, Time.timeScale);

            var part = M.Go("part");
            var tog = M.Go("tog").AddComponent<Zalritor.ToggleDisable>();
            // Key A turns the listed objects on and key B turns them off.
            tog.keyPressA = KeyCode.A; tog.keyPressB = KeyCode.B; tog.objs = new[] { part };
            var sky = M.Go("sky").AddComponent<Zalritor.SkyMaster>(); sky.toggleKeyHD = KeyCode.H;
            M.Go("info").AddComponent<Zalritor.TestInfo>();
            EngineHost.SetKey(KeyCode.A, true); EngineHost.Step();
            Assert.True(part.activeSelf);
            // H is held for three steps, but the HD flag ends up false, so holding the key does
            // not toggle it again on every step.
            EngineHost.SetKey(KeyCode.B, true); EngineHost.SetKey(KeyCode.H, true); EngineHost.Step(3);
            Assert.False(part.activeSelf);
            Assert.False((bool)sky.Get("_isEnabledHD"));
            // A is released and pressed again, because the objects turn back on only with a fresh
            // press.
            EngineHost.SetKey(KeyCode.A, false); EngineHost.Step();
            EngineHost.SetKey(KeyCode.A, true); EngineHost.Step();
            Assert.True(part.activeSelf);
            // TestInfo is expected to log a line starting with this prefix.
            Assert.Contains(EngineHost.Logs, l => l.StartsWith("assignRecentHitInfo: recentHitInfo="));
            M.NoErrors();
        }
    }
}
