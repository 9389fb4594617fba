// FLOW jobs, match side: intro, create and join a room, enter the match, the timed round and its signed XP save,
// the pause menu, the kicks, the single-player test map and the race. Map scenes come from Mode/ModeScene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Zalritor.Tests.Mode.ModeScene;

namespace Zalritor.Tests.Flow
{
    public class MatchFlowTests : Cmb.ServerTest
    {
        static UnityEngine.UI.Text Txt(GameObject parent, string name) => Go(name, parent).Add<UnityEngine.UI.Text>();

        static Button Btn(GameObject parent, string name)
        {
            var b = Go(name, parent).Add<Button>();
            // Each button gets a child Text, which tests read through GetComponentInChildren.
            Txt(b.gameObject, "Text");
            return b;
        }

        // The results screen with its row prefab (an asset), as the map holds it.
        static void Results(GameObject game)
        {
            var r = Go("ResultsScreen").Add<ResultsScreen>();
            r.mainPanel = Go("mainPanel", r.gameObject);
            r.mainPanel.SetActive(false);
            r.resultsMsgTxt = Txt(r.mainPanel, "resultsMsgTxt");
            r.countdownTxt = Txt(r.mainPanel, "countdownTxt");
            r.playerResultsParentTF = Go("Rows", r.mainPanel).transform;
            r.playerResultPrefab = EngineHost.MakeAsset(() =>
            {
                var row = Go("ResultRow");
                row.Add<Image>();
                Go("Image_Flag", row).Add<Image>();
                foreach (var n in new[] { "Rank", "Name", "Flags", "Goals", "Kills", "XP", "XPTotal", "Level" }) Txt(row, "Text_" + n);
                return row;
            });
            // BaseTeam-red and BaseTeam-blue must already exist in the map scene, so Results is
            // called from the extra callback after the map is built.
            foreach (var b in new[] { "red", "blue" }) { Go("Fireworks", GameObject.Find("BaseTeam-" + b)).Add<FinishBox>(); Go("eventCamPos", GameObject.Find("BaseTeam-" + b)); }
            Go("eventCam", GameObject.Find("Main Camera")).Add<Camera>();
        }

        // The pause menu with its graphics and report panels on the same object.
        static PauseMenuPanel Pause(GameObject game)
        {
            game.Add<Optimizer>();
            var g = Go("PauseMenu");
            var graphics = g.Add<GraphicsPanel>();
            graphics.panel = Go("graphicsPanel", g);
            graphics.toggleBtnsContainer = Go("toggles", graphics.panel).transform;
            graphics.slidersContainer = Go("sliders", graphics.panel).transform;
            graphics.btnContinue = Btn(graphics.panel, "btnGraphicsDone");
            graphics.panel.SetActive(false);
            var report = g.Add<ReportPanel>();
            report.panel = Go("reportPanel", g);
            report.selectPlayerPanel = Go("selectPlayer", report.panel);
            report.confirmPanel = Go("confirm", report.panel);
            report.btnsContainer = Go("players", report.panel).transform;
            report.btnCancel = Btn(report.panel, "btnReportCancel");
            report.panel.SetActive(false);
            var p = g.Add<PauseMenuPanel>(x => x.pauseTime = true);
            p.btnsPanel = Go("btnsPanel", g);
            // The buttons are assigned by field name through reflection, so each name must be a
            // public field of PauseMenuPanel.
            foreach (var n in new[] { "btnContinue", "btnGraphics", "btnSwitchTeam", "btnSelfDestruct", "btnSteeringInvert", "btnLobby" })
                typeof(PauseMenuPanel).GetField(n).SetValue(p, Btn(p.btnsPanel, n));
            // The graphics button starts hidden.
            p.btnGraphics.gameObject.SetActive(false);
            p.playerInfoPanel = Go("playerInfoPanel", g);
            p.tLevel = Txt(p.playerInfoPanel, "tLevel"); p.tXP = Txt(p.playerInfoPanel, "tXP"); p.tNeed = Txt(p.playerInfoPanel, "tNeed");
            return p;
        }

        /// <summary>
        /// The key is held for one frame and released in the next, so the game sees exactly one
        /// press.
        /// </summary>
        static void Key(KeyCode k) { EngineHost.SetKey(k, true); EngineHost.Step(); EngineHost.SetKey(k, false); EngineHost.Step(); }

        // ---- FLOW-1 ----
        [Fact]
        public void FLOW_1_IntroShowsLogoThenLoadsNextScene()
        {
            EngineHost.Reset();
            GameObject logo = null;
            EngineHost.RegisterScene("Preload", () =>
            {
                var cam = Go("Main Camera", null, 3000, 0, -100);   // far out, just short of z = 0: the orbit passes z = 10
                cam.tag = "MainCamera";
                cam.Add<Camera>();
                Go("prelogo", cam);
                Go("Sunlight").Add<Light>();
                logo = Go("logoIntro");
                // Components are attached and their logo and planet fields set by name, as the
                // intro scene wires them.
                Zalritor.Tests.Ui.K.Set(Zalritor.Tests.Ui.K.Add(cam, "Preload"), "logoIntro", logo);
                Zalritor.Tests.Ui.K.Set(Zalritor.Tests.Ui.K.Add(cam, "mgMarsCamOrbit"), "mars", Go("Mars"));
            });
            EngineHost.RegisterScene("PreloadNext", () => Go("Next"));
            SceneManager.LoadScene("Preload");
            // The logo starts hidden and must appear during the intro.
            Assert.False(logo.activeSelf);
            // The intro runs time at 3.5× and sets the highest quality level; it puts timeScale
            // back to 1 when the next scene loads.
            Until(() => Time.timeScale == 3.5f);
            Assert.Equal(QualitySettings.names.Length - 1, QualitySettings.GetQualityLevel());
            // Timeouts of 60 s because the intro's timing drives these steps.
            Until(() => logo.activeSelf, 60000);
            Until(() => SceneManager.GetActiveScene().name == "PreloadNext", 60000);
            Assert.Equal(1f, Time.timeScale);
            NoErrors();
        }

        // ---- FLOW-12, FLOW-13: the lobby's room choice, the garage and the map ----
        static void Common(GameSettings s)
        {
            var cam = Go("Main Camera");
            cam.tag = "MainCamera";
            cam.Add<Camera>();
            Zalritor.Tests.Ui.K.Art(Go("infoTxt", cam)).gameObject.Add<TextMesh>();
            // chosenRoomMaxLevel −1 means no maximum, the value FLOW_12 checks stays unchanged.
            Go("GameData").Add<GameData>(d => { d.settings = s; d.choices = new Choices { chosenRoomMaxLevel = -1 }; });
            Go("Game").Add<Game>();
        }

        static MainMenu Lobby(bool garage, Action<GameObject> garageScene = null)
        {
            var map = ScriptableObject.CreateInstance<MapInfo>();
            map.name = "FlowMap"; map.hasTreesOption = true;
            var s = ScriptableObject.CreateInstance<GameSettings>();
            s.title = "Zalritor"; s.maps = new[] { map }; s.hasGarage = garage; s.startCash = 100; s.bucksPerLevel = 10;
            EngineHost.RegisterScene("FlowLobby", () =>
            {
                Common(s);
                // SplashUI and phpLogin are disabled, so their own startup does not run; the tests
                // drive MainMenu directly.
                var ui = Go("SplashUI").Add<SplashUI>(x => x.enabled = false);
                ui.panel_createRoom = Go("panel_createRoom", ui.gameObject);
                ui.panel_RoomListing = Go("panel_RoomListing", ui.gameObject);
                ui.loadingObj = Go("loading", ui.gameObject);
                ui.loadingObj.SetActive(false);
                ui.panel_PlayerInfo = Go("panel_PlayerInfo", ui.gameObject);
                foreach (var t in new[] { "tNickname", "tLevel", "tRank", "tXP", "tNeed" }) typeof(SplashUI).GetField(t).SetValue(ui, Txt(ui.panel_PlayerInfo, t));
                Go("Menu").Add<MainMenu>().gameObject.Add<phpLogin>(x => x.enabled = false);
            });
            EngineHost.RegisterScene("Garage", () => { Common(s); garageScene?.Invoke(Go("Garage")); Go("Menu").Add<MainMenu>(); });
            EngineHost.RegisterScene("FlowMap", () => Go("FlowMapRoot"));
            SceneManager.LoadScene("FlowLobby");
            EngineHost.Step();
            return MainMenu.s;
        }

        static InputField Field(string name, string text)
        {
            var f = Go(name).Add<InputField>();
            f.textComponent = Txt(f.gameObject, "Text");
            f.text = text;
            return f;
        }

        [Fact]
        public void FLOW_12_CreateRoomThenGarageGoLoadsTheMap()
        {
            EngineHost.Reset();
            // A player at level 3 sets the bounds the room-level inputs are clamped to.
            phpLogin.curLevel = 3;
            GameObject left = null, go = null;
            var menu = Lobby(true, g =>
            {
                var ui = g.Add<GarageUI>();
                ui.loadingObj = Go("loading", g); ui.loadingObj.SetActive(false);
                ui.upgradesPanel = Go("upgradesPanel", g);
                GameObject Clickable(string n) { var c = Go(n, g); Zalritor.Tests.Ui.K.Art(c); c.Add<BoxCollider>(); return c; }
                left = Clickable("ArrowLeft");
                go = Clickable("btnGo");
                Zalritor.Tests.Ui.K.Add(go, "btn_garage_Go").Set("leftArrow", left).Set("rightArrow", Clickable("ArrowRight"));
            });
            var levels = Go("ReqLevel").Add<ReqLevelInput>();
            // Minimum 7 is above the player's level and maximum 1 is below the minimum, so both
            // must be clamped.
            InputField min = Field("min", "7"), max = Field("max", "1");
            levels.setRoomMinLevel(min);
            EngineHost.Step();
            Assert.Equal(-1, menu.SetRoomMaxLevel(-1));        // no maximum stays none above a minimum
            levels.setRoomMaxLevel(max);
            EngineHost.Step();
            Assert.Equal("3", min.text);                       // no higher than one's own level
            Assert.Equal("3", max.text);                       // no lower than the minimum
            menu.createRoom(0);
            Assert.True(GameData.s.choices.isHost);
            // A created room is named "Room " plus four digits.
            Assert.Matches("^Room \\d{4}$", GameData.s.chosenRoomName);
            Assert.True(SplashUI.s.loadingObj.activeSelf);
            Until(() => SceneManager.GetActiveScene().name == "Garage");
            // OnMouseUp is sent directly to the Go button, as a mouse click on its collider would
            // trigger.
            go.SendMessage("OnMouseUp");
            Assert.True(GarageUI.s.loadingObj.activeSelf);
            Assert.False(GarageUI.s.upgradesPanel.activeSelf || left.GetComponent<Renderer>().enabled);
            // After 1.5 s the garage is still shown: the map loads only after a delay.
            EngineHost.StepSeconds(1.5f);
            Assert.Equal("Garage", SceneManager.GetActiveScene().name);
            Until(() => SceneManager.GetActiveScene().name == "FlowMap");
            Assert.Equal("FlowMap", GameData.s.choices.chosenMap.name);
            // The clamped minimum and maximum of 3 are carried into the map as the room's chosen
            // levels.
            Assert.Equal(3, GameData.s.choices.chosenRoomMinLevel);
            Assert.Equal(3, GameData.s.choices.chosenRoomMaxLevel);
            Zalritor.Tests.Ui.K.NoErrors();
        }

        [Fact]
        public void FLOW_13_JoinRoomCapsLevelAndLoadsTheMap()
        {
            EngineHost.Reset();
            // 250,000 XP is level 10, above the room's maximum of 5.
            phpLogin.formLogin = "pilot"; phpLogin.curXP = 250000;   // level 10
            var menu = Lobby(false);
            // joinRoom is called through reflection with room name, map, min level 2, max level 5
            // and trees off.
            Zalritor.Tests.Ui.K.Call(menu, "joinRoom", "Room 1234", "FlowMap", 2, 5, false);
            Assert.False(GameData.s.choices.isHost);
            Assert.Equal("Room 1234", GameData.s.chosenRoomName);
            // The room's trees option is saved per map as the text "false".
            Assert.Equal("false", PlayerPrefs.GetString(Zalritor.Core.Keys.PlayerPrefsKeys.RoomOptionTreesEnabled("FlowMap")));
            // The expected value is built from the scene's startCash 100 and bucksPerLevel 10,
            // with the level held to the room's cap.
            Assert.Equal(100 + 15 * 10, phpLogin.totalMotorBucks);   // level capped at the room's max 5
            Until(() => SceneManager.GetActiveScene().name == "FlowMap");
            Assert.Equal(2, GameData.s.choices.chosenRoomMinLevel);
            Zalritor.Tests.Ui.K.NoErrors();
        }

        // ---- FLOW-14 ----
        [Fact]
        public void FLOW_14_HostCreatesRoomPicksTeamAndSpawnsAtBase()
        {
            EngineHost.Reset();
            var client = Host(Server(), PlayMode.Arena);
            var room = PhotonNetwork.room.CustomProperties;
            Assert.Equal("ModeMap", room["levelName"]);
            // An empty flagOwner_blue means no one holds the blue flag at the start.
            Assert.Equal("", room["flagOwner_blue"]);
            Assert.Equal("red", PhotonNetwork.player.CustomProperties["teamName"]);
            Assert.Equal("red", client.teamName);
            // The host joins red and spawns within 2 units of the red base spawn point.
            Assert.True(Vector3.Distance(Base.red.spawnTF.position, client.curEntity.tf.position) < 2);
            Until(() => Equals(PhotonNetwork.room.CustomProperties["curGameState"], (int)GameState.Battle));
            Assert.Equal(480d, Game.s.beganTimeLeft);
            NoErrors();
        }

        // ---- FLOW-15 ----
        [Fact]
        public void FLOW_15_RoundEndsInResultsThenANewRound()
        {
            EngineHost.Reset();
            Host(Server(), PlayMode.Arena, extra: g =>
            {
                Results(g);
                var s = GameObject.Find("GameData").GetComponent<GameData>().settings;
                // A 3 s round with 1 s between rounds lets the whole cycle run quickly.
                s.totalTimePerRound = 3; s.waitBetweenRounds = 1;
            });
            Until(() => Game.s.gameState == GameState.Battle);
            Game.s.addTeamKill(TeamName.Red);
            // addTeamKill writes the count to the room props, where every client reads it.
            Assert.Equal(1, (int)PhotonNetwork.room.CustomProperties["redKills"]);
            Until(() => ResultsScreen.s.mainPanel.activeSelf);
            Assert.Equal(GameState.Results, Game.s.gameState);
            Assert.Equal("red", Game.s.winningTeam);
            Assert.Equal("RED Won most Kills! (x2 XP)", ResultsScreen.s.resultsMsgTxt.text);
            Assert.Equal("1.", ResultsScreen.s.playerResultsParentTF.GetChild(0).Find("Text_Rank").GetComponent<UnityEngine.UI.Text>().text);
            Until(() => !ResultsScreen.s.mainPanel.activeSelf);
            Until(() => Game.s.gameState == GameState.Battle);
            // The kill count is reset to 0 for the new round.
            Assert.Equal(0, Game.s.teamRedKills);
            NoErrors();
        }

        // ---- FLOW-16 ----
        static Dictionary<string, string> Post(string url, string page, params (string, string)[] form)
        {
            using var http = new HttpClient();
            var body = http.PostAsync($"{url}/g/Zalritor/php/{page}", new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Item1, f.Item2))))
                .Result.Content.ReadAsStringAsync().Result;
            // JSON replies are flattened to string values; any other body is returned under the
            // key "reply".
            return body.StartsWith("{") ? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, System.Text.Json.JsonElement>>(body)
                .ToDictionary(k => k.Key, k => k.Value.ToString()) : new Dictionary<string, string> { ["reply"] = body };
        }

        [Fact]
        public void FLOW_16_EarnedXPIsSavedSignedAndAForgedKeyIsRefused()
        {
            EngineHost.Reset();
            Server();
            Post(url, "playerLogin.php", ("formLogin", "pilot"), ("formPassword", "secret"), ("formNickname", "Pilot"), ("guiMode", "newAccount"));
            // Logging in returns the scoreKey the save must be signed with.
            var login = Post(url, "playerLogin.php", ("formLogin", "pilot"), ("formPassword", "secret"));
            Zalritor.Tests.Ui.K.Scene("FlowSave");
            Game.isSinglePlayer = Game.netOff = false;
            phpLogin.URL_playerUpdate = url + "/g/Zalritor/php/playerUpdate.php";
            // phpLogin statics are set directly to an account session, since no login panel is
            // shown in this scene.
            phpLogin.formLogin = Game.login = "pilot"; phpLogin.loggedWithIP = ""; phpLogin.formNickname = "Pilot"; phpLogin.isGuest = false;
            // initXP 0 is the XP before the match, so saving 150 earns 150.
            phpLogin.scoreKey = login["scoreKey"]; phpLogin.initXP = 0;
            bool saved = false;
            Game.s.updateAndSaveClientXP(150, () => saved = true);
            Until(() => !Game.s.savingData);
            Assert.True(saved, string.Join("\n", EngineHost.Logs));
            Assert.Equal(150, phpLogin.initXP);
            Assert.StartsWith("Pilot,150,", Post(url, "getLeaders.php")["reply"]);
            // The first two characters are replaced, giving a key the site does not accept for
            // this session.
            phpLogin.scoreKey = "00" + login["scoreKey"].Substring(2);   // not the session's key
            saved = false;
            Game.s.updateAndSaveClientXP(300);
            Until(() => !Game.s.savingData);
            Assert.False(saved);                                           // the earlier save's callback is not called again
            // On refusal the key is cleared and initXP kept, and the leaders still show 150.
            Assert.Equal("", phpLogin.scoreKey);
            Assert.Equal(150, phpLogin.initXP);
            Assert.StartsWith("Pilot,150,", Post(url, "getLeaders.php")["reply"]);
            // 100 is below initXP 150, so nothing is earned: the callback runs at once without a
            // request.
            Game.s.updateAndSaveClientXP(100, () => saved = true);        // nothing earned: no request, still called back
            Assert.True(saved);
        }

        // ---- FLOW-18 ----
        [Fact]
        public void FLOW_18_PauseMenuPausesInvertsSteeringAndGoesBackToLobby()
        {
            EngineHost.Reset();
            EngineHost.RegisterScene("Lobby", () => Go("LobbyRoot"));
            // 2,500 XP is level 1, as the menu's level text shows.
            phpLogin.curXP = 2500;   // level 1
            PauseMenuPanel p = null;
            var client = Host(Server(), PlayMode.Arena, extra: g => { p = Pause(g); Results(g); });
            Key(KeyCode.Escape);
            Assert.True(p.isVisible && Game.s.pauseMenuVisible && p.btnsPanel.activeSelf);
            // The menu is built with pauseTime set, so opening it sets timeScale to 0.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal("Level: 1", p.tLevel.text);
            EngineHost.Click(p.btnSteeringInvert.gameObject);
            Assert.Equal(1, PlayerPrefs.GetInt("invertBackwardsSteering"));
            Assert.Equal("Steering Inverted", p.btnSteeringInvert.GetComponentInChildren<UnityEngine.UI.Text>().text);
            // The back-quote key also closes the menu and puts timeScale back to 1.
            Key(KeyCode.BackQuote);
            Assert.False(p.isVisible);
            Assert.Equal(1f, Time.timeScale);
            EngineHost.StepSeconds(5);   // the menu's buttons hidden, a flag is captured: its XP
            // Touching the blue flag and then the red base captures the flag.
            EngineHost.Contact(client.curEntity.gameObject, FlagManager.s.flagBlue.gameObject);
            EngineHost.Contact(client.curEntity.gameObject, Base.red.triggerObj);
            Assert.StartsWith("Flag +", CanvasGame.s.tXPmsg.text);
            Assert.Equal("1", PhotonNetwork.player.CustomProperties["flagsWon"]);
            Key(KeyCode.Escape);
            EngineHost.Click(p.btnLobby.gameObject);
            Until(() => SceneManager.GetActiveScene().name == "Lobby");
            // Leaving for the lobby also leaves the room.
            Assert.False(PhotonNetwork.inRoom);
            NoErrors();
        }

        // Esc while the team choice is still up (no client yet) opens the menu all the same.
        [Fact]
        public void FLOW_18_PauseBeforeTeamChoice()
        {
            EngineHost.Reset();
            PauseMenuPanel p = null;
            Connect(Server(), Registry());
            // No team is picked, so there is no client yet when the key is pressed.
            Build(PlayMode.Arena, extra: g => p = Pause(g), host: true);
            Until(() => CanvasGame.s.chooseTeamPanel.activeSelf);
            Key(KeyCode.F1);
            Assert.True(p.isVisible);
            Assert.Equal(0f, Time.timeScale);
            NoErrors();
        }

        // ---- FLOW-19 ----
        [Fact]
        public void FLOW_19_IdlePlayerIsWarnedThenLeaves()
        {
            EngineHost.Reset();
            EngineHost.RegisterScene("Lobby", () => Go("LobbyRoot"));
            var client = Host(Server(), PlayMode.Arena);
            Until(() => Game.s.gameState == GameState.Battle);
            // Moving the last activity 181 s back makes the player idle, triggering the warning
            // and then the return to the lobby.
            client.timeOfLastActivity = Time.time - 181;
            Until(() => Game.s.lastInformMsg?.StartsWith("[INACTIVE] You will be logged out in:") == true);
            Until(() => SceneManager.GetActiveScene().name == "Lobby", 20000);
            NoErrors();
        }

        // ---- FLOW-21 ----
        static void Race(GameObject game)
        {
            var paths = Go("Paths");
            EngineHost.SetLayerName(Veh.VehWorld.GroundLayer, "Ground");
            // The ground is on the ground layer, so the car's wheels find it.
            Go("Ground", null, 0, -0.5f, 0).Add<BoxCollider>(c => c.size = new Vector3(2000, 1, 2000)).gameObject.layer = Veh.VehWorld.GroundLayer;
            // The first car prefab is replaced by a drivable one with a network car and a gun.
            UnityEngine.Object.FindObjectOfType<GameData>().settings.carPrefabs[0] = Veh.VehWorld.CarPrefab(c => { c.Add<NetCar>(); Go("Gun", c).Add<mgGun>(); });   // a drivable car
            GameObject.Find("Tools").Add<DebriManager>(d => d.skidChunksEnabled = false);
            // Eight path points run along z from −50 to −8 in 6-unit steps at x −15.
            for (int i = 0; i < 8; i++) Go("p" + i, paths, -15, 1, i * 6 - 50);
            paths.Add<Paths>();
            // A bot spawn delay of 1e6 s keeps bots out of this test.
            Go("BotManager").Add<BotManager>(b => b.botSpawnDelay = 1e6f);   // the bots come later
            var start = EngineHost.MakeAsset(() => Go("RaceStart"));
            var finish = EngineHost.MakeAsset(() => { var f = Go("RaceFinish"); Go("FinishBox", f).Add<FinishBox>().gameObject.Add<BoxCollider>(c => c.isTrigger = true); return f; });
            Results(game);
            game.Add<GameManagerRace>(m => { m.raceStartObj = start; m.raceFinishObj = finish; });
        }

        [Fact]
        public void FLOW_21_HostRaceCountsDownDrivesAndFinishes()
        {
            EngineHost.Reset();
            Connect(Server(), Registry());
            Build(PlayMode.Race, extra: Race, host: true);
            Until(() => Game.s.hasClient);
            // In race mode GameManager.s is the race manager.
            Assert.Same(GameManagerRace.s, GameManager.s);
            Until(() => Game.s.gameState == GameState.Countdown);
            // The countdown start must be a positive double in the room props.
            Until(() => PhotonNetwork.room.CustomProperties["startTimeRaceCountdown"] is double t && t > 0);   // the master's start, under the key readers use
            Assert.True(Vector3.Distance(Paths.s.points[0].position, Game.s.client.curEntity.tf.position) < 20);   // lined up at the start
            Until(() => Game.s.gameState == GameState.Racing, 15000);
            Assert.Equal("", CanvasGame.s.txtClock.text);
            var car = Game.s.client.drivingCar;
            var from = car.tf.position;
            // Full throttle for two seconds must move the car over 5 units and past the first path
            // point.
            EngineHost.SetAxis("Vertical", 1);
            EngineHost.StepSeconds(2);
            EngineHost.SetAxis("Vertical", 0);
            Assert.True(Vector3.Distance(from, car.tf.position) > 5 && car.curPathNum > 0, "moved " + Vector3.Distance(from, car.tf.position));
            EngineHost.Contact(car.gameObject, GameObject.Find("FinishBox"));
            Until(() => car.rankWon == 1 && Game.s.gameState == GameState.FinishRace);
            // The winner's XP equals the number of racers.
            Assert.Equal(Game.totalRacers, Game.s.client.getXPearned());   // first of the racers
            NoErrors();
        }

        // ---- FLOW-20 ----
        [Fact]
        public void FLOW_20_TestMapStartsOfflineRoundAndKeepsXPLocally()
        {
            EngineHost.Reset();
            // startInEditorTestMapMode makes the game run offline and single-player with the round
            // already begun.
            var client = SinglePlayer(PlayMode.Arena, extra: g => g.GetComponent<Game>().startInEditorTestMapMode = true);
            Assert.True(Game.netOff && Game.isSinglePlayer && Game.inEditorTestMapMode);
            Assert.Same(client, Game.s.client);
            Assert.Equal(GameState.Battle, Game.s.gameState);
            Game.s.updateAndSaveClientXP(40);
            // Offline, XP is kept in PlayerPrefs and no save to the site starts.
            Assert.Equal(40, PlayerPrefs.GetInt("xp"));
            Assert.False(Game.s.savingData);
            NoErrors();
        }
    }
}
