// UI-15 sponsor/state/platform-gated objects, UI-16 links, UI-17 CrazyGames, UI-18 Poki, UI-19 browser events,
// UI-20 tournament ranks, UI-21 login graph.
using System.Collections.Generic;
using CrazyGames;
using UnityEngine;
using UnityEngine.Events;
using Xunit;
using static Zalritor.Tests.Ui.K;

namespace Zalritor.Tests.Ui
{
    /// <summary>
    /// Checks components that keep, hide or destroy objects by publisher, game state, network
    /// status and platform, and also covers link opening, publisher SDK hooks, ad breaks, the
    /// browser event hub, the tournament rank table and the login graph. Each test resets the
    /// engine host and builds only the objects it needs, mostly inside a scene whose settings
    /// callback picks the publisher or sponsor. The login graph test also starts the server host on
    /// a temporary folder and maps the graph's host name to it. The graph component therefore reads
    /// real HTTP responses.
    /// </summary>
    public class GateTests
    {
        [Fact]
        public void UI_15_ObjectsGatedByPublisherStateAndPlatform()
        {
            EngineHost.Reset();
            GameObject crazyOnly = null, notCrazy = null, battleOnly = null, webOnly = null;
            int enabled = 0;
            // The settings choose Publisher.CrazyGames as the target, and the sponsor gates below
            // compare against that value.
            Scene("Lobby", s => s.targetPublisher = Publisher.CrazyGames, () =>
            {
                crazyOnly = Go("crazyOnly");
                // The included publisher matches, so the object stays active and its enable
                // actions fire exactly once.
                crazyOnly.Add<SponsorExclusiveObj>().Set("includeSponsors", new[] { Publisher.CrazyGames }).Set("excludeSponsors", new Publisher[0])
                    .Set("enableActions", new UnityEvent()).enableActions.AddListener(() => enabled++);
                notCrazy = Go("notCrazy");
                // The excluded publisher matches, and the Destory disable type removes the object
                // instead of hiding it.
                notCrazy.Add<SponsorExclusiveObj>(o => o.disableType = DisableType.Destory).Set("includeSponsors", new Publisher[0])
                    .Set("excludeSponsors", new[] { Publisher.CrazyGames });
                battleOnly = Go("battleOnly");
                // The gate sits on its own object and toggles battleOnly. The object is shown in
                // the Battle state, but not while the status is Offline.
                Go("gate").Add<GameStateExclusiveObj>(o => o.exclusiveObj = battleOnly).Set("includeStates", new List<GameState> { GameState.Battle })
                    .Set("excludeNetStatus", new List<NetStatus> { NetStatus.Offline });
                webOnly = Go("webOnly");
                // Only the WebGL player is included, so on any other platform the object is
                // destroyed.
                webOnly.Add<PlatformExclusiveObj>().Set("excludePlatforms", new RuntimePlatform[0]).Set("includePlatforms", new[] { RuntimePlatform.WebGLPlayer });
            });
            EngineHost.Step();
            Assert.True(crazyOnly.activeSelf);
            Assert.Equal(1, enabled);
            // Unity's overloaded == reports destroyed objects as null, and that is how both
            // destructions are detected.
            Assert.True(notCrazy == null);
            Assert.True(webOnly == null);   // the stand-in runs as a Linux player

            // StartCoroutine runs setGameState at once up to its first yield, so the state's
            // effect is checked without stepping a frame.
            Game.s.StartCoroutine(Game.s.setGameState(GameState.Countdown));
            Assert.False(battleOnly.activeSelf);
            Game.s.StartCoroutine(Game.s.setGameState(GameState.Battle));
            Assert.True(battleOnly.activeSelf);
            // No frame passes here, so the gate has to react as soon as the status is set.
            NetworkStatus.curStatus = NetStatus.Offline;
            Assert.False(battleOnly.activeSelf);
        }

        [Fact]
        public void UI_16_LinksOpenTheirUrls()
        {
            EngineHost.Reset();
            GameObject sponsorBtn = null;
            // This sponsor setting later supplies the sponsor button's link.
            Scene("Lobby", s => s.sponsor = "sponsor.example", () =>
            {
                // open is called while the scene is being built, so this link is the first one
                // recorded.
                Go("url").Add<OpenURL>(o => o.URL = "https://a.example").open();
                Go("link").Add<Zalritor.UI.LinksWebGL.Link>(l => l.url = "https://b.example").OpenLinkJSPlugin();
                sponsorBtn = Go("sponsor");
                sponsorBtn.Art();
                sponsorBtn.Add("BtnSponsorLink");
            });
            EngineHost.Step();
            sponsorBtn.SendMessage("OnMouseUp");
            // The URLs appear in call order. The sponsor link is the sponsor host with an https
            // scheme in front.
            Assert.Equal(new[] { "https://a.example", "https://b.example", "https://sponsor.example" }, EngineHost.OpenedUrls);
            NoErrors();
        }

        [Fact]
        public void UI_17_CrazyGamesLoadsNextSceneAndSkipsGameplayStopAfterGarage()
        {
            EngineHost.Reset();
            EngineHost.RegisterScene("Next", () => { });
            // With the SDK loading component present, the loading scene moves straight on to the
            // scene it names.
            Scene("Loading", s => s.targetPublisher = Publisher.CrazyGames, () => Go("sdk").Add<CrazySDKLoadingScene>(c => c.nextSceneName = "Next"));
            EngineHost.Step();
            Assert.Equal("Next", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);

            Scene("Lobby", null, () => { Go("Tracking").Add<PlayerActionTracking>(); Go("ad").Add<CrazyLobbyAd>(); });   // GameData stays from the first scene
            EngineHost.Step();
            Assert.Contains(EngineHost.Logs, l => l.Contains("timeSinceStartup"));   // GameplayStop sent
            PlayerActionTracking.s.AddAction(PlayerActionTracking.ActionType.ClickedReturnToLobbyFromGarage);
            // The logs are cleared so that the abort message can only come from the second ad,
            // which is created after the garage-exit action is recorded.
            EngineHost.Logs.Clear();
            Go("ad2").Add<CrazyLobbyAd>();
            EngineHost.Step();
            Assert.Contains(EngineHost.Logs, l => l.Contains("Aborting ad request"));
            NoErrors();
        }

        [Fact]
        public void UI_18_PokiBreakMutesThenRestoresAudio()
        {
            EngineHost.Reset();
            var poki = Go("Poki").Add<Poki>();
            // Starting at 0.5 shows that the break ends with the volume at 1, not at the earlier
            // value.
            AudioListener.volume = 0.5f;
            poki.RequestAd();
            Assert.Equal(1f, AudioListener.volume);   // the stand-in's break ends at once and unmutes
            Assert.Contains(EngineHost.Logs, l => l.Contains("Muting music"));
            poki.leaveRoom();
            Assert.True(poki.finishedRound);
        }

        [Fact]
        public void UI_19_BrowserEventsReachSubscribers()
        {
            EngineHost.Reset();
            var hub = BrowserEventManager.Instance;
            var got = new List<string>();
            System.Action<GameContextPayload> ctx = p => got.Add(p.mode + "/" + p.map);
            System.Action started = () => got.Add("started");
            // Both events are subscribed, raised once each, then unsubscribed. The final raise
            // must add nothing, so the list holds exactly two entries in raise order.
            hub.OnGameContextChanged.Subscribe(ctx);
            hub.OnGameplayStarted.Subscribe(started);
            hub.OnGameContextChanged.Raise(new GameContextPayload { mode = "CaptureTheFlag", map = "Mars" });
            hub.OnGameplayStarted.Raise();
            hub.OnGameContextChanged.Unsubscribe(ctx);
            hub.OnGameplayStarted.Unsubscribe(started);
            hub.OnGameplayStarted.Raise();
            Assert.Equal(new[] { "CaptureTheFlag/Mars", "started" }, got);
        }

        [Fact]
        public void UI_20_TournamentRankTable()
        {
            EngineHost.Reset();
            var t = ScriptableObject.CreateInstance<TournamentSettings>();
            // OnValidate is called by name; it is the step that fills the rank list.
            t.Call("OnValidate");
            // The table has 22 ranks. Index 20 is the last Grand Champion rank and index 21 is the
            // final entry; the two lowest ranks are 90 MMR apart.
            Assert.Equal(22, t.ranks.Count);
            Assert.Equal("Bronze 1", t.ranks[0].name);
            Assert.Equal("Grand Champion 3", t.ranks[20].name);
            Assert.Equal("Tank Legend 1", t.ranks[21].name);
            Assert.Equal(90, t.ranks[1].MMR - t.ranks[0].MMR);
        }

        // The graph's outside host answers here (the site stand-in keeps the logins); a column per half hour, a colour per game.
        [Fact]
        public void UI_21_LoginGraphStacksEachHalfHoursLoginsByGame()
        {
            EngineHost.Reset();
            // A new temporary folder for each run keeps any earlier site.json away from the
            // server.
            var dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "mcp-" + System.Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            // Builds one login record as JSON. The time argument begins with the day digit, so 1
            // and 2 select the two days the graph covers.
            string L(int id, string time, string game) => $"{{\"id\":{id},\"time\":\"2020-12-0{time}\",\"game\":\"{game}\",\"fields\":{{}}}}";
            // Five logins: two AirWars2 in the first half hour of day 1, one MotorWars2 in the
            // second half hour, one TankOff2 after 03:00, and one TankOff2 early on day 2.
            System.IO.File.WriteAllText(System.IO.Path.Combine(dir, "site.json"), "{\"logins\":[" + L(1, "1 00:10:00", "AirWars2") + ","
                + L(2, "1 00:20:00", "AirWars2") + "," + L(3, "1 00:40:00", "MotorWars2") + "," + L(4, "1 03:10:00", "TankOff2") + "," + L(5, "2 00:10:00", "TankOff2") + "]}");
            // Port 0 lets the server take any free port, and the returned URL is mapped to the
            // graph's host name.
            var (app, url) = Zalritor.Server.ServerHost.Start(0, dir);
            EngineHost.Hosts["games-stats.example"] = url;
            var img = Go("graph").Add<UnityEngine.UI.RawImage>();
            img.gameObject.Add<CanvasRenderer>();
            // The object is created inactive so the image and day range are set before the
            // component starts; activating it sets the component going.
            var mcp = Go("MCP", null, false).Add<MCP>(m => { m.img = img; m.dayFrom = 1; m.dayTo = 2; });
            mcp.gameObject.SetActive(true);
            Cmb.CmbKit.Until(() => EngineHost.Logs.Exists(l => l.Contains("[COMPLETED]")));
            var tex = (Texture2D)img.texture;
            // A column is one half hour since the start of the first day. 00:10 and 00:20 both
            // land in column 0 and stack as blue on rows 1 and 2 above the grey row 0. 00:40 lands
            // in column 1 (green), 03:10 in column 6 (3 × 2) and day 2 00:10 in column 48 (24 ×
            // 2).
            Assert.Equal((Color.grey, Color.blue, Color.blue, Color.grey), (tex.GetPixel(0, 0), tex.GetPixel(0, 1), tex.GetPixel(0, 2), tex.GetPixel(0, 3)));   // column 0 starts the day (grey)
            Assert.Equal((Color.green, Color.black), (tex.GetPixel(1, 1), tex.GetPixel(1, 2)));
            Assert.Equal((Color.yellow, Color.grey, Color.yellow), (tex.GetPixel(6, 1), tex.GetPixel(48, 0), tex.GetPixel(48, 1)));   // 03:00, and the next day
            // Each game's total is read from its last matching log line; for example, TankOff2
            // counts one login from each day.
            foreach (var total in new[] { "AirWars2 = 2", "TankOff2 = 2", "MotorWars2 = 1" })
                Assert.EndsWith(total, EngineHost.Logs.FindLast(l => l.Contains("Total " + total.Split(' ')[0] + " ")));
            app.StopAsync().Wait();
        }
    }
}
