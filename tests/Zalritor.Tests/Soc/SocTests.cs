// SOC jobs: lobby web chat and moderation against the site stand-in (chat.php, reports, analyses kept in its data file),
// in-room chat, admin commands, report/analyze/block, name and status tags, the speed check, text clean-up.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalritor.Net.Colyseus;
using Zalritor.Server;
using static Zalritor.Tests.Ui.K;
using CK = Zalritor.Tests.Cmb.CmbKit;

namespace Zalritor.Tests.Soc
{
    /// <summary>
    /// Plain serializable pair with public fields, used only by SOC-7 to check that an array
    /// survives a round trip through JsonHelper.ToJson and JsonHelper.FromJson.
    /// </summary>
    [Serializable] public class Row { public int id; public string msg; }

    /// <summary>On player B's copies: the analysis RPCs B's game would answer.</summary>
    public class SocGhost : MonoBehaviour
    {
        /// <summary>
        /// Holds every call in arrival order. Analyze requests are stored as "analyze:" plus the
        /// asking player's ID, and analysis texts are stored unchanged, so tests can wait for an
        /// exact string or a prefix.
        /// </summary>
        public readonly System.Collections.Generic.List<string> Heard = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Keeping the analyzer's ID lets SOC-4 check who asked: "analyze:1" means A, player 1,
        /// sent the request.
        /// </summary>
        [PunRPC] void RPCanalyzePlayer(PhotonPlayer analyzer) => Heard.Add("analyze:" + analyzer.ID);
        [PunRPC] void RPCreceiveAnalysis(string text, string login) => Heard.Add(text);
    }

    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so each test gets its
    /// own temp site and leaves the static game state reset for the next one.
    /// </summary>
    public class SocTests : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder unique, so tests never share or overwrite another test's
        /// site.json.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "soc-" + Guid.NewGuid().ToString("N"));
        WebApplication app;
        /// <summary>
        /// Set by Site from ServerHost.Start. Room points CK.Settings.host at it, and SOC-1 passes
        /// it to the lobby.
        /// </summary>
        string url;

        // The site with accounts (password "pw") and chat lines already posted by others.
        void Site(string chat = "")
        {
            // The folder must exist before site.json is written into it.
            Directory.CreateDirectory(dir);
            // Three accounts share the password "pw", and only "mod" has the moderator flag. The
            // chat argument is pasted raw between the brackets, so callers pass comma-separated
            // JSON objects and the default "" leaves the list empty. With this nextMsgId, SOC-1
            // expects its own posted line to come back as "[3]".
            File.WriteAllText(Path.Combine(dir, "site.json"), "{\"accounts\":{" +
                "\"mod\":{\"nickname\":\"Big Mod\",\"password\":\"pw\",\"moderator\":true}," +
                "\"ann\":{\"nickname\":\"Ann\",\"password\":\"pw\"},\"troll\":{\"nickname\":\"Troll\",\"password\":\"pw\"}}," +
                "\"chat\":[" + chat + "],\"nextMsgId\":2}");
            (app, url) = ServerHost.Start(0, dir);
            // These phpLogin fields are static and outlive a test, so blocks, chat bans and the
            // stored IP are cleared each time a site starts.
            phpLogin.blockedLogins.Clear(); phpLogin.chatBanned = false; phpLogin.loggedWithIP = "";
        }
        /// <summary>
        /// The file is parsed again on every access, so each read sees the server's latest writes.
        /// Tests that check several fields take one snapshot into a local first.
        /// </summary>
        JsonElement Data => JsonDocument.Parse(File.ReadAllText(Path.Combine(dir, "site.json"))).RootElement;

        public void Dispose()
        {
            // Clears the static logged-in flag so the next test starts logged out.
            typeof(phpLogin).Set("_logged", false);
            NetworkProvider.Current = null;
            // Both fields are static, so they are reset here to keep state from one test out of
            // the next.
            PhotonNetwork.SendMonoMessageTargets = null;
            // Waits at most about 200 ms for the server to stop. app stays null in tests that
            // never call Site, such as SOC-7.
            app?.StopAsync(new CancellationTokenSource(200).Token).Wait();
            // DirectoryNotFoundException derives from IOException, so a test that never created
            // the folder is also covered here.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        // ---- a map with two players in one room: A (Ann, red) runs the game, B (Bob, blue) only sends ----
        ColyseusProvider a, b;
        /// <summary>
        /// me is A's own player. other is B's player as it appears on A.
        /// </summary>
        Player me, other;
        mgChat chat;
        CanvasGame canvas;

        /// <summary>
        /// Builds the site, the map, the login state A would have after signing in, and the in-room
        /// chat UI. Spawn calls it unless the test already did.
        /// </summary>
        void Room()
        {
            Site();
            CK.Map();
            CK.Settings.host = url;
            GameData.s.choices.chosenMap = CK.Settings.maps[0];   // the room's map, chosen in the lobby
            CK.Settings.carPrefabs[0].AddComponent<Nametag>();
            // phpLogin is added disabled so it runs no login of its own. The static form values on
            // the next line stand in for the ones it would have set.
            Go("Login").Add<phpLogin>(p => p.enabled = false);
            phpLogin.formLogin = "ann"; phpLogin.formPassword = "pw"; phpLogin.formNickname = "Ann";
            ((System.Collections.Generic.List<string>)typeof(mgChat).Get("blockedNicks")).Clear();
            canvas = CanvasGame.s;
            canvas.dbPanel = Go("dbPanel", canvas.gameObject, false);
            canvas.dbLogTxt = Txt(canvas.gameObject, "dbLogTxt", "log");
            Go("Canvas").Add<Canvas>().gameObject.Add<RectTransform>().sizeDelta = new Vector2(1280, 720);
            // The chat object starts inactive and is only switched on after its fields are set,
            // because mgChat's startup code runs on activation and must already see them.
            var c = Go("Chat", null, false);
            chat = c.Add<mgChat>(m =>
            {
                m.chatText = Txt(c, "chatText"); m.inputField = Go("input", c).Add<InputField>();
                m.scrollRect = c.Add<ScrollRect>(); m.scrollRect.verticalScrollbar = Go("bar", c).Add<Scrollbar>();
            });
            c.SetActive(true);
        }

        /// <summary>
        /// Pass room = false when the test has already called Room, as the speed-hack test does.
        /// </summary>
        void Spawn(bool room = true)
        {
            if (room) Room();
            (a, b) = CK.Room(url);
            // HackOff goes on the prefab before spawning, so every spawned player carries it.
            // SOC-4 calls it directly and SOC-6 relies on it to detect speeding.
            Resources.Load<GameObject>("NetPlayer").AddComponent<HackOff>();
            (me, other, _) = CK.Spawn(a, b, Props("red", "Ann"), Props("blue", "Bob"), 30000);
            // The Cmb.Ghost objects are B's copies. Each one gets a SocGhost so the tests can see
            // which analysis RPCs reached B.
            foreach (var gh in FindObjectsOfType<Cmb.Ghost>()) gh.gameObject.Add<SocGhost>();
        }
        static T[] FindObjectsOfType<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectsOfType<T>();
        static ExitGames.Client.Photon.Hashtable Props(string team, string nick)
        {
            var h = CK.Props(team, 1, nick);
            // The props also carry the upgrades text taken from phpLogin.
            h["upgrades"] = phpLogin.getUpgradesTxt();
            return h;
        }
        // B's player object as B sends from it.
        PhotonView BView => OnB(other);
        /// <summary>
        /// Matches by viewID among B's copies. Single throws unless exactly one copy matches, so a
        /// missing or duplicated spawn fails the test here.
        /// </summary>
        static PhotonView OnB(Player p) => FindObjectsOfType<Cmb.Ghost>().Select(g => g.GetComponent<PhotonView>()).Single(v => v.viewID == p.netPlayer.photonView.viewID);

        // ---- SOC-2 ----
        [Fact]
        public void SOC_2_RoomChatShowsLinesToAllButBlockedLogins()
        {
            EngineHost.Reset();
            Spawn();
            // The tilde is turned into "-", as the assertion on the chat text shows.
            Enter(chat.inputField, "hi ~ all");
            CK.As(b, () => BView.RPC("ReceiveProtectedChatMessage", PhotonTargets.All, "[Bob] yo", "Bob", ""));
            CK.Until(() => chat.messages.Count == 2);
            Assert.Equal("[Ann] hi - all\n[Bob] yo\n", chat.chatText.text);
            // Blocking works on the login argument, not on the text: the "Bob" line is then
            // dropped and the "Bobby" line still shows.
            phpLogin.blockedLogins.Add("Bob");
            CK.As(b, () => BView.RPC("ReceiveProtectedChatMessage", PhotonTargets.All, "[Bob] again", "Bob", ""));
            CK.As(b, () => BView.RPC("ReceiveProtectedChatMessage", PhotonTargets.All, "[Bob] last", "Bobby", ""));
            // The count reaching 3 rather than 4 shows that exactly one of the two lines was
            // dropped, and the next line shows which one.
            CK.Until(() => chat.messages.Count == 3);
            Assert.Equal("[Bob] last", chat.messages[2]);
            NoErrors();
        }

        // ---- SOC-3 ----
        [Fact]
        public void SOC_3_ConsoleCommandsWorkAndAdminCommandsStayGated()
        {
            EngineHost.Reset();
            Room();
            // "/c" opens the debug panel, and "/cc" below empties the debug log.
            Enter(chat.inputField, "/c");
            Assert.True(canvas.dbPanel.activeSelf);
            Enter(chat.inputField, "/cc");
            Assert.Equal("", canvas.dbLogTxt.text);
            // Without admin rights the command is refused and recording never starts.
            Assert.False(Admin.s.processChatCmd("/rec"));   // phpLogin.isAdmin is false
            Assert.False(GameManager.s.isRecording);
            // None of the commands is echoed as a chat line.
            Assert.Empty(chat.messages);
            NoErrors();
        }

        // ---- SOC-4 ----
        ReportPanel Reports()
        {
            // SuperChat is added disabled, so it does no startup work, with the moderator flag
            // already set.
            Go("SuperChat").Add<SuperChat>(x => { x.enabled = false; x.isMod = true; });   // checkIfAdmin answered "true" (SOC-1)
            // The row prefab is a report button holding a Block button and an Analyze button, each
            // carrying its own behaviour.
            var row = EngineHost.MakeAsset(() =>
            {
                var r = Btn(null, "ReportBtn");
                Btn(r.gameObject, "Block", "block").gameObject.Add<BlockChatBtn>();
                Btn(r.gameObject, "Analyze", "ANALYZE").gameObject.Add<AnalyzePlayerBtn>();
                return r;
            });
            var confirm = EngineHost.MakeAsset(() => Btn(null, "ConfirmBtn"));
            // The panel stays inactive until its fields are wired, then it is switched on.
            var panel = Go("ReportPanel", null, false);
            var rp = panel.Add<ReportPanel>(x =>
            {
                x.panel = panel; x.selectPlayerPanel = Go("select", panel); x.confirmPanel = Go("confirm", panel);
                x.btnsContainer = Go("btns", panel).transform; x.btnCancel = Btn(panel, "cancel");
                x.reportPlayerBtnPrefab = row; x.confirmPlayerBtnPrefab = confirm;
            });
            panel.SetActive(true);
            return rp;
        }

        [Fact]
        public void SOC_4_ReportAnalyzeAndBlockAnotherPlayer()
        {
            EngineHost.Reset();
            Spawn();
            var rp = Reports();
            // The chat line is needed because the report later carries B's chat, and blocking
            // turns that line into "[REMOVED]".
            CK.As(b, () => BView.RPC("ReceiveProtectedChatMessage", PhotonTargets.All, "[Bob] yo", "Bob", ""));
            CK.Until(() => chat.messages.Count == 1);
            rp.showMainPanel();
            var row = rp.btnsContainer.GetChild(0);
            Assert.Equal("Bob - [0]", row.GetComponentInChildren<Text>().text);
            // analyze: the owner is asked, and the answer it sends back is logged on the site
            Assert.True(EngineHost.Click(row.Find("Analyze").gameObject));
            CK.Until(() => BView.GetComponent<SocGhost>().Heard.Contains("analyze:1"));
            // B sends A a request naming B, player 2, as the analyzer. A's answer must come back
            // to B starting with A's header line.
            CK.As(b, () => OnB(me).RPC("RPCanalyzePlayer", b.GetPlayerById(1), b.GetPlayerById(2)));   // and A answers B's request
            CK.Until(() => OnB(me).GetComponent<SocGhost>().Heard.Any(t => t.StartsWith("============ Ann ============")));
            // B's answer "dump" goes to A, and A posts it to the site as an analysis.
            CK.As(b, () => BView.RPC("RPCreceiveAnalysis", b.GetPlayerById(1), "dump", "Bob"));
            CK.Until(() => CK.Informed().Contains("Analysis Logged!  Thank You!"));
            // block
            EngineHost.Click(row.Find("Block").gameObject);
            CK.Until(() => CK.Informed().Contains("You will no longer see messages from Bob!"));
            // After blocking, the button reads "blocked" and can't be pressed again.
            Assert.Equal(("blocked", false), (row.Find("Block/Text").GetComponent<Text>().text, row.Find("Block").GetComponent<Button>().interactable));
            // Blocking also rewrites the line already shown, so the report made afterwards carries
            // "[REMOVED]" as its chat.
            Assert.Equal(new[] { "[REMOVED]" }, chat.messages);
            // report
            EngineHost.Click(row.gameObject);
            // One frame passes so the confirm row can be built from its prefab.
            EngineHost.Step();
            var confirm = rp.btnsContainer.GetChild(0);
            Assert.Equal("Bob - [0]\nIs Causing Trouble", confirm.GetComponentInChildren<Text>().text);
            EngineHost.Click(confirm.gameObject);
            CK.Until(() => CK.Informed().Contains("Thank You!"));
            Assert.True(other.reported);
            var d = Data;
            var report = d.GetProperty("reports")[0].GetProperty("fields");
            // The report type is "cheating", and the chat field shows the blocked line as it
            // stands at report time.
            Assert.Equal(("cheating", "Bob", "[REMOVED]"), (report.GetProperty("type").GetString(), report.GetProperty("reportLogin").GetString(), report.GetProperty("chat").GetString()));
            Assert.Equal("dump", d.GetProperty("analyses")[0].GetProperty("fields").GetProperty("analysis").GetString());
            Assert.Equal("Bob", d.GetProperty("accounts").GetProperty("ann").GetProperty("blocked")[0].GetString());
            rp.showMainPanel();
            EngineHost.Step();
            // Once reported, the row swaps its "- [0]" suffix for "  [REPORTED]".
            Assert.Equal("Bob  [REPORTED]", rp.btnsContainer.GetChild(0).GetComponentInChildren<Text>().text);
            var car = me.curEntity;
            // A's entity is swapped for a soldier only for this one call and restored right after,
            // so the answer describes A on foot.
            me.curEntity = Go("Soldier", null, false).Add<mgSoldier>();   // A is out of the car, on foot: still answers
            // Calls HackOff directly with B, player 2, as the analyzer, without going through the
            // network.
            me.GetComponent<HackOff>().Call("RPCanalyzePlayer", a.GetPlayerById(2));
            me.curEntity = car;
            CK.Until(() => OnB(me).GetComponent<SocGhost>().Heard.Contains("============ Ann ============\n on foot"));
            NoErrors();
        }

        // ---- SOC-5 ----
        [Fact]
        public void SOC_5_SidebarNameTagAndDamageSum()
        {
            EngineHost.Reset();
            Spawn();
            // Stepping a little past one second makes sure at least one sidebar redraw has
            // happened.
            EngineHost.StepSeconds(1.1f);   // the sidebar redraws each second
            var side = canvas.infotags;
            Assert.Equal("Ann\nK: 0  F: 0  Lvl: 0", side.panelRedTeam.GetChild(0).GetComponent<Text>().text);
            Assert.Equal("Bob\nK: 0  F: 0  Lvl: 0", side.panelBlueTeam.GetChild(0).GetComponent<Text>().text);
            var tag = other.curEntity.statusTag;
            var follow = tag.GetComponentInChildren<UIFollowObj>();
            var name = follow.GetComponentInChildren<Text>();
            // B is moved 1000 units ahead so the tag's scale depends on distance.
            other.curEntity.tf.position = new Vector3(0, 0, 1000);   // ahead of the camera
            EngineHost.Step(2);
            Assert.Equal("", name.text);   // an enemy not hit lately
            // The range allows for float error around 0.7, from 1 - 1000 × 0.0003.
            Assert.InRange(follow.transform.localScale.x, 0.69f, 0.71f);   // 1 - 1000 * 0.0003
            // Being hit brings back the enemy's name and shows the damage sum.
            other.curEntity.addHealth(-2);
            Assert.Equal("Bob", name.text);
            Assert.Equal("-30", tag.healthRect.parent.Find("Sum").GetComponent<Text>().text);
            // After another second without hits, the sum is cleared.
            EngineHost.StepSeconds(1.1f);
            Assert.Equal("", tag.healthRect.parent.Find("Sum").GetComponent<Text>().text);
            NoErrors();
        }

        // ---- SOC-6 ----
        // HackOff times its samples by the wall clock: frames are stepped in real time while Bob drives 300 per second of it.
        [Fact]
        public void SOC_6_SpeedingPlayerIsReportedToTheSite()
        {
            EngineHost.Reset();
            Spawn();
            // The stopwatch is the wall clock, and t0 marks engine time at the start, so the two
            // can be compared.
            var sw = System.Diagnostics.Stopwatch.StartNew();
            float t0 = Time.time;
            while (!other.reported)
            {
                // Fails the test if 20 wall-clock seconds pass without a report.
                Assert.True(sw.Elapsed.TotalSeconds < 20, "not reported");
                // While engine time is ahead of the wall clock, the loop sleeps instead of
                // stepping, so game frames never run faster than real time.
                if (Time.time - t0 > sw.Elapsed.TotalSeconds) { Thread.Sleep(2); continue; }
                // Places B's car at 300 units per wall-clock second. After 2 s, for example, it
                // sits at z = 600.
                other.drivingCar.tf.position = new Vector3(0, 0, 300 * (float)sw.Elapsed.TotalSeconds);
                EngineHost.Step();
            }
            CK.Until(() => Data.GetProperty("reports").GetArrayLength() == 1);
            var r = Data.GetProperty("reports")[0].GetProperty("fields");
            Assert.Equal(("Speeding", "Bob"), (r.GetProperty("type").GetString(), r.GetProperty("reportLogin").GetString()));
            // The reported speed must land near the driven 300, between 261 and 400.
            Assert.InRange(int.Parse(r.GetProperty("reportSpeed").GetString()), 261, 400);
            // A never moves, so A must not be flagged.
            Assert.False(me.reported);
            NoErrors();
        }

        // A detected speed hack reports the client itself (the site bans the login) and sends it to "Banned",
        // also when detected before the client's player is spawned.
        [Fact]
        public void SOC_6_SpeedHackReportReachesTheSiteAndBans()
        {
            EngineHost.Reset();
            Room();
            // The "Banned" scene is registered empty so the ban's scene load has a target.
            EngineHost.RegisterScene("Banned", () => { });
            var hack = Go("Tools").Add<HackOffSpeed>();
            EngineHost.Step();
            // Detection fires before any player exists. This is the case the test comment above
            // describes.
            hack.OnSpeedHackDetected();
            // Time passes before spawning, then spawning follows with Room already built.
            EngineHost.StepSeconds(0.6f);
            Spawn(false);
            CK.Until(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Banned");
            // The login is still stored as "ann".
            Assert.Equal("ann", PlayerPrefs.GetString("PL"));
            Assert.Equal("SpeedHack", Data.GetProperty("reports")[0].GetProperty("fields").GetProperty("type").GetString());
            Assert.True(Data.GetProperty("accounts").GetProperty("ann").GetProperty("banned").GetBoolean());
        }

        // ---- SOC-7 ----
        [Fact]
        public void SOC_7_CleanUpFiltersOnlyBadWordsAndNicknamesGetBrackets()
        {
            // The bad word gives way to the given mark, and the rest of the text stays.
            Assert.Equal("hey  ♥ k", "hey fuuuck".Clean("♥"));
            // The tag's brackets are removed, but the letter inside stays.
            Assert.Equal("heyyy b", "heyyy <b>".Clean());
            Assert.Equal(">[[ ab ]]<", "ab".VisibleNickname());
            // A run of spaces inside a nickname becomes a single space.
            Assert.Equal(">[[ a b ]]<", "a   b".VisibleNickname());
            // Angle brackets, commas, the tilde and both quote marks are stripped from the
            // nickname.
            Assert.Equal("Joe", "<Jo,e~\"'>".CleanNickname());
            var rows = JsonHelper.FromJson<Row>(JsonHelper.ToJson(new[] { new Row { id = 7, msg = "hi" } }));
            Assert.Equal((7, "hi"), (rows.Single().id, rows.Single().msg));
        }

        // ---- SOC-1 ----
        static SuperChat Lobby(string host)
        {
            // Set inside the scene-building callback and returned once Scene has finished.
            SuperChat chat = null;
            Scene("Lobby", s => s.host = host, () =>
            {
                Go("Login").Add<phpLogin>(p => p.enabled = false);   // logs in through the site; here the test plays its part
                Go("Splash").Add<SplashUI>(x => { x.enabled = false; x.tLobbyNicknames = Txt(x.gameObject, "nicks"); });
                // Each lobby line is built from this prefab. Its options panel (block) and admin
                // panel (delete, kick, ban) start hidden.
                var prefab = EngineHost.MakeAsset(() =>
                {
                    var row = Go("MsgBtn");
                    row.Add<Button>().image = row.Add<Image>();
                    Txt(row, "Msg");
                    GameObject opts = Go("options", row, false), admin = Go("admin", row, false);
                    row.Add<MsgBtn>(m =>
                    {
                        m.optionsPanel = opts; m.adminPanel = admin; m.blockBtn = Btn(opts, "block");
                        m.delBtn = Btn(admin, "delete"); m.kickBtn = Btn(admin, "kick"); m.banBtn = Btn(admin, "ban");
                        m.inputField = Go("text", row).Add<InputField>();
                    });
                    return row;
                });
                var panel = Go("chatPanel");
                chat = Go("SuperChat").Add<SuperChat>(c =>
                {
                    c.chatPanel = panel; c.msgBtnContainer = Go("content", panel); c.msgBtnPrefab = prefab;
                    c.scrollRect = panel.Add<ScrollRect>(); c.inputField = Go("input", panel).Add<InputField>();
                });
            });
            return chat;
        }

        /// <summary>
        /// Acts out the end of a login the site has accepted, then adds the player to the lobby
        /// list.
        /// </summary>
        static void LogIn(string login, string nick, int level)
        {
            phpLogin.formLogin = login; phpLogin.formPassword = "pw"; phpLogin.formNickname = nick; phpLogin.curLevel = level;
            // With splashUI null, the lobby screen handling in phpLogin.Login is left out.
            phpLogin.splashUI = null;   // phpLogin.Login's tail after the site accepted the password (lobby screens aside)
            phpLogin.s.Call("becomeLogged");
            SuperChat.s.startAddLobbyPlayer();
        }

        /// <summary>
        /// Return is pressed in one frame and released in the next, so the UI sees a single key
        /// press and submits the text once.
        /// </summary>
        static void Enter(InputField field, string text)
        {
            field.text = text;
            EngineHost.SetKey(KeyCode.Return, true); EngineHost.Step(); EngineHost.SetKey(KeyCode.Return, false); EngineHost.Step();
        }

        /// <summary>
        /// Clicking the row first opens its panels. Then the chosen button must take the click.
        /// </summary>
        static void Click(MsgBtn row, Func<MsgBtn, Button> button)
        {
            EngineHost.Click(row.gameObject);
            Assert.True(EngineHost.Click(button(row).gameObject));
        }

        [Fact]
        public void SOC_1_LobbyChatPostsAndTheModeratorKicksBlocksAndDeletes()
        {
            EngineHost.Reset();
            // Two earlier lines are already on the site, one by troll and one by ann.
            Site("{\"id\":1,\"login\":\"troll\",\"nickname\":\"Troll\",\"ip\":\"\",\"msg\":\"[1] [Troll] junk\"}," +
                 "{\"id\":2,\"login\":\"ann\",\"nickname\":\"Ann\",\"ip\":\"\",\"msg\":\"[2] [Ann] hi\"}");
            var chat = Lobby(url);
            LogIn("mod", "Big Mod", 3);
            // The nickname appears in the lobby list with its space replaced by "_".
            CK.Until(() => chat.isMod && chat.msgBtns.Count == 2 && SplashUI.s.tLobbyNicknames.text == "Big_Mod\n");
            // Logging out empties the list. Logging in again must show 2 lines, not 4.
            typeof(phpLogin).GetProperty("logged").SetValue(null, false);   // log out and in again: the lines are listed once
            Assert.Empty(chat.msgBtns);
            LogIn("mod", "Big Mod", 3);
            CK.Until(() => chat.msgBtns.Count == 2);
            Enter(chat.inputField, "hey ~ you");
            CK.Until(() => chat.msgBtns.Count == 3);
            // Lines keep the site's order: troll's, then ann's, then the mod's own.
            MsgBtn troll = chat.msgBtns[0], ann = chat.msgBtns[1], mine = chat.msgBtns[2];
            EngineHost.Step();
            Assert.Equal("[3] [Big Mod] hey - you", mine.msgText);
            // The mod's own line offers no kick and no block.
            Assert.False(mine.kickBtn.gameObject.activeSelf);   // no kick or block of oneself
            Click(troll, r => r.kickBtn);
            CK.Until(() => !chat.msgBtns.Contains(troll));
            // Blocking hides ann's line for the mod and stores the block on the mod's account.
            // Ann's line stays on the site.
            Click(ann, r => r.blockBtn);
            CK.Until(() => !chat.msgBtns.Contains(ann));
            Assert.Equal(new[] { "ann" }, phpLogin.blockedLogins);
            Click(mine, r => r.delBtn);
            CK.Until(() => chat.msgBtns.Count == 0);
            var d = Data;
            // Only ann's line is left on the site: the kick removed troll's line and the delete
            // removed the mod's own.
            Assert.Equal(new[] { "[2] [Ann] hi" }, d.GetProperty("chat").EnumerateArray().Select(c => c.GetProperty("msg").GetString()));
            Assert.True(d.GetProperty("accounts").GetProperty("troll").GetProperty("chatBannedUntil").GetInt64() > 0);
            Assert.Equal("ann", d.GetProperty("accounts").GetProperty("mod").GetProperty("blocked")[0].GetString());
            NoErrors();
        }
    }
}
