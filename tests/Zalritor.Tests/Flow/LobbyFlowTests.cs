// FLOW-2..11, 17: the Lobby against the site and room server stand-in, one test per job (and the faults they rest on).
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Microsoft.AspNetCore.Builder;
using Zalritor.Net.Colyseus;
using Zalritor.Server;
using Zalritor.Tests.Ui;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Zalritor.Tests.Flow
{
    public class LobbyFlowTests : LobbyKit
    {
        // An account made at the site as the game's create form posts it.
        string Account(string login, string nick)
        {
            // A new HttpClient is made and disposed for each call, and the post blocks on Result,
            // so the account exists at the site before the caller goes on; the reply body is
            // returned, and callers here ignore it.
            using var http = new HttpClient();
            var form = new FormUrlEncodedContent(new Dictionary<string, string>
                { ["formLogin"] = login, ["formPassword"] = "secret", ["formNickname"] = nick, ["guiMode"] = "newAccount" });
            // The form mirrors the game's new-account post (guiMode newAccount) with the password
            // fixed to "secret", which is why LogIn calls in these tests pass "secret".
            return http.PostAsync(url + "/g/Zalritor/php/playerLogin.php", form).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Guest login: connect, press the guest button, then step frames until phpLogin reports a
        /// session.
        /// </summary>
        void Guest()
        {
            Connected();
            Click(LoginPanel.s.btnPlayAsGuest);
            Until(() => phpLogin.logged);
        }

        // Another player's room on the room server, with the props GameManager.connectToRoom gives it (game running).
        void Room(int displayId, int max, string nicks, Hashtable extra = null)
        {
            // PhotonNetwork calls go through NetworkProvider.Current, so a second ColyseusProvider
            // is swapped in to make the room as a separate player, and the game's own provider is
            // put back before waiting.
            var keep = NetworkProvider.Current;
            var p = new ColyseusProvider(url, null, null);
            NetworkProvider.Current = p;
            var props = new Hashtable { ["levelName"] = "Arena", ["displayId"] = displayId, ["minLevel"] = 0, ["maxLevel"] = -1,
                ["netVersion"] = 1, ["curGameState"] = (int)GameState.Battle, ["roomNicknames"] = nicks };
            // Entries in extra overwrite the default props of the same key, so a test changes only
            // what it needs, such as minLevel or levelName.
            foreach (var k in (extra ?? new Hashtable()).Keys) props[k] = extra[k];
            PhotonNetwork.ConnectUsingSettings("1");
            PhotonNetwork.CreateRoom("r" + displayId, new RoomOptions { MaxPlayers = (byte)max, CustomRoomProperties = props }, TypedLobby.Default);
            // The provider is restored before Until steps frames, so the lobby under test keeps
            // using its own connection while the other client finishes joining.
            NetworkProvider.Current = keep;
            Until(() => p.LocalPlayer != null);
        }

        /// <summary>
        /// First throws if no row shows that room text, so a missing room fails the test at this
        /// call.
        /// </summary>
        static Transform Row(Transform list, string room) => list.Cast<Transform>().First(t => t.Find("Text_Room").GetComponent<Text>().text == room);
        static string Text(Transform row, string name) => row.Find(name).GetComponent<Text>().text;

        [Fact]
        public void FLOW_2_SiteConfigStartsTheRoomServerConnection()
        {
            // The callback runs on the scene's settings before the Lobby loads, so the saved login
            // is already there when LoginPanel fills its field.
            Connected(s => PlayerPrefs.SetString("savedLogin", "ann"));
            // The room-server endpoint resource is expected to hold this server's url, read from
            // the site config at startup, and the provider chosen is the Colyseus one.
            Assert.Equal(url, Resources.Load<SOA.StringVar>("Net/MartianRtEndpoint").Value);
            Assert.IsType<Zalritor.Net.Colyseus.ColyseusProvider>(NetworkProvider.Current);
            Assert.Equal("ann", LoginPanel.s.inputLogin.text);
            Assert.StartsWith("Noob ", PhotonNetwork.playerName);
            Assert.Equal("Welcome to Zalritor !", Info);
        }

        [Fact]
        public void FLOW_2_OlderVersionIsSentToTheDownload()
        {
            // Site.Settings is static and shared with later tests, so the finally block puts
            // fullGameURL back to empty.
            Site.Settings.fullGameURL = "http://get.example/zalritor";
            try
            {
                // The build reports version 99 while the site's current version is 100, as the
                // panel's "Download v100" text shows.
                Lobby(s => s.pcVersion = "99");
                var w = WrongVersionPanel.s;
                Until(() => w.panelObj.activeSelf);
                Assert.Equal("You are using version: 99", w.infoTxt.text);
                Assert.Equal("Download v100", w.downloadBtn.GetComponentInChildren<Text>().text);
                // Three seconds of frames pass to show that the wrong-version path never connects
                // to the room server.
                EngineHost.StepSeconds(3);
                Assert.False(PhotonNetwork.connected);
                Click(w.downloadBtn);
                Assert.Equal("http://get.example/zalritor", EngineHost.OpenedUrls.Single());
            }
            finally { Site.Settings.fullGameURL = ""; }
        }

        [Fact]
        public void FLOW_2_ShortConfigReplyCannotConnect()
        {
            // A second web server answers only the region config page; port 0 lets the OS pick a
            // free port, and Urls is read after StartAsync, so it holds the address actually
            // bound.
            var bad = WebApplication.Create();
            bad.Urls.Add("http://127.0.0.1:0");
            // The reply is not in the shape the client expects, so the connection fails with the
            // malformed-region cause.
            bad.MapGet("/g/Zalritor/php/getPhotonAppIDregion.php", () => "x~us");
            bad.StartAsync().Wait();
            try
            {
                Lobby(s => s.host = bad.Urls.First());
                Until(() => Info.StartsWith("Cannot connect!"));
                Assert.EndsWith("Cause: Malformed photon region data", Info);
            }
            finally { bad.StopAsync().Wait(); }
        }

        [Fact]
        public void FLOW_2_SiteInformStaysOnTheLoginPanel()
        {
            // A non-empty inform message replaces the welcome text, and after a further second of
            // frames it must still be shown.
            Site.Settings.inform = "Back at noon";
            try
            {
                Lobby();
                Until(() => Info == "Back at noon");
                EngineHost.StepSeconds(1);
                Assert.Equal("Back at noon", Info);
            }
            finally { Site.Settings.inform = ""; }
        }

        [Fact]
        public void FLOW_3_DisconnectCauseIsLoggedAtTheSite()
        {
            Connected();
            // Setting a cause makes the lobby send it to the site and clear it; the room
            // connection stays up, and the status is Offline because nobody is logged in.
            phpLogin.disconnectCause = "ConnectionFail: ServerTimeout";
            Until(() => phpLogin.disconnectCause == "");
            Assert.True(PhotonNetwork.connected);
            Assert.Equal(NetStatus.Offline, NetworkStatus.curStatus);
        }

        [Fact]
        public void FLOW_4_LogInWithAnAccount()
        {
            Account("ann", "Ann");
            Connected();
            LogIn("ann", "secret");
            Assert.Equal("ann", Game.login);
            // A non-empty scoreKey is the session key later XP saves are signed with.
            Assert.NotEmpty(phpLogin.scoreKey);
            Assert.Equal(NetStatus.Connected, NetworkStatus.curStatus);
            Assert.Equal("ann", PlayerPrefs.GetString("savedLogin"));
            // The lobby nickname list ends each name with a newline, so one player gives "Ann\n".
            Until(() => SplashUI.s.tLobbyNicknames.text == "Ann\n");
            Assert.False(LoginPanel.s.gameObject.activeSelf);
            Assert.Equal("Ann", SplashUI.s.tNickname.text);
            Assert.Equal("Rank: 1", SplashUI.s.tRank.text);
        }

        [Fact]
        public void FLOW_4_WrongPasswordIsRefused()
        {
            Account("ann", "Ann");
            Connected();
            LogIn("ann", "wrong");
            Assert.False(phpLogin.logged);
            // This exact text is what LogIn's Until waits for when the site refuses a login.
            Assert.Equal("PROBLEM!\nYour Login or Password is wrong!", Info);
        }

        [Fact]
        public void FLOW_5_NewAccountStartsASessionThatCanSaveXp()
        {
            Connected();
            // Passing a nickname makes LogIn open the register form and press create instead of
            // login.
            LogIn("bob", "secret", "Bobby");
            Assert.Equal("bob", Game.login);
            Assert.Equal("Bobby", PlayerPrefs.GetString("nickname"));
            Assert.NotEmpty(phpLogin.scoreKey);
            Until(() => SplashUI.s.tLobbyNicknames.text == "Bobby\n");
        }

        [Fact]
        public void FLOW_5_CancelledNewAccountThenLogInLogsIn()
        {
            Account("ann", "Ann");
            Connected();
            // Register then cancel must return the panel to login mode, so the next LogIn click
            // logs in rather than creating an account.
            Click(LoginPanel.s.btnRegister);
            Click(LoginPanel.s.btnCancelNewAccount);
            LogIn("ann", "secret");
            Assert.True(phpLogin.logged, Info);
        }

        [Fact]
        public void FLOW_6_GuestPlaysOnItsIpAccount()
        {
            Guest();
            Assert.Equal("127.0.0.1", phpLogin.loggedWithIP);
            Assert.Equal("127.0.0.1", Game.login);
            Assert.StartsWith("Guest ", phpLogin.formNickname);
            Assert.False(phpLogin.isGuest);
            Assert.NotEmpty(phpLogin.scoreKey);
        }

        [Fact]
        public void FLOW_7_LogOutEmptiesTheFormsAndShowsTheLogin()
        {
            Account("ann", "Ann");
            Connected();
            LogIn("ann", "secret");
            // The back button only becomes active once the profile is shown after login.
            Until(() => SplashUI.s.bBack.gameObject.activeSelf);
            Click(SplashUI.s.bBack);
            Assert.False(phpLogin.logged);
            Assert.Equal(NetStatus.Offline, NetworkStatus.curStatus);
            Assert.Equal("", Game.login);
            Assert.Equal("", LoginPanel.s.inputPass.text);
            Assert.Equal("ann", LoginPanel.s.inputLogin.text);   // the saved login is offered again
            // guiMode back at "login" means the next submit is a login, not a new account.
            Assert.Equal("login", phpLogin.s.guiMode);
            // The login panel is activated a frame later, so one Step is needed before it is
            // checked.
            EngineHost.Step();
            Assert.True(LoginPanel.s.gameObject.activeSelf);
        }
    
        [Fact]
        public void FLOW_8_ProfileShowsLevelAndKeepsNicknameAndResolution()
        {
            Guest();
            // 22,500 XP is level 3; level 4 needs 40,000 (checked in FLOW_17), so 40,000 − 22,500
            // gives the "Need: 17,500" shown.
            phpLogin.curXP = 22500; phpLogin.updateXPstats();   // level 3
            var s = SplashUI.s;
            Assert.Equal("v100", s.tVersion.text);
            Assert.Equal("Level: 3", s.tLevel.text);
            Assert.Equal("XP: 22,500", s.tXP.text);
            Assert.Equal("Need: 17,500", s.tNeed.text);
            Until(() => s.tRank.text == "Rank: 1");
            s.inputField_NewNickname.SetActive(true);
            // Typing "Al" and ending the edit submits it; the stored nickname is the typed text
            // wrapped in dashes, and the field hides again.
            Type(s.inputField_NewNickname.GetComponent<InputField>(), "Al");
            Assert.Equal("-Al-", phpLogin.formNickname);
            Assert.Equal("-Al-", PlayerPrefs.GetString("nickname"));
            Assert.False(s.inputField_NewNickname.activeSelf);
            Assert.Equal("1920x1080", s.ResolutionD.captionText.text);   // first run: the highest 16:9
            s.ResolutionD.value = 0;
            // The pref stores the dropdown index plus one, so index 0 is saved as 1.
            Assert.Equal(1, PlayerPrefs.GetInt("Zalritor.ScreenResIndexPlusOne"));
        }

        [Fact]
        public void FLOW_8_FullscreenOnADisplayWithNo16By9Resolution()
        {
            EngineHost.Reset();
            // The only resolution offered is 1280×1024, so no 16:9 mode exists, and the call must
            // still switch to full screen.
            EngineHost.Resolutions = new[] { new Resolution { width = 1280, height = 1024 } };
            K.Scene("Flow8");
            Game.s.applyPlayerPreferredScreenResolutionToFullScreen();
            Assert.True(Screen.fullScreen);
        }

        [Fact]
        public void FLOW_9_RoomBrowserListsOpenLockedFullAndRaceRooms()
        {
            Guest();
            Room(7, 10, "Ann [1],");
            // minLevel 5 is above the guest's level, so room 8 is shown as locked; countdownToRace
            // marks it as a race room, and its mode column shows the minimum.
            Room(8, 10, "", new Hashtable { ["minLevel"] = 5, ["countdownToRace"] = 30 });
            // With MaxPlayers 2, room 9 is expected to show as full and its button not clickable.
            Room(9, 2, "Cy [2],");
            // A room whose levelName is not among the settings' maps is left out of the list.
            Room(6, 10, "Di [3],", new Hashtable { ["levelName"] = "Gone" });   // a map this game lacks
            var list = SplashUI.s.roomBtnsParentTF;
            // Four rows are expected: rooms 7, 8 and 9 plus the create-new row, which the
            // GetChild(3) check shows comes last.
            Until(() => list.childCount == 4);
            Assert.DoesNotContain(list.Cast<Transform>(), t => Text(t, "Text_Room") == "6");
            Assert.Equal("1 / 8", Text(Row(list, "7"), "Text_Players"));
            Assert.True(Row(list, "7").GetComponent<Button>().interactable);
            Assert.Equal("[LOCKED]", Text(Row(list, "8"), "Text_Players"));
            Assert.Equal("Min:5 ", Text(Row(list, "8"), "Text_Mode"));
            Assert.Equal("[FULL]", Text(Row(list, "9"), "Text_Players"));
            Assert.False(Row(list, "9").GetComponent<Button>().interactable);
            Assert.Equal("[ CREATE NEW ]", Text(list.GetChild(3), "Text_Room"));
            // The Find tab switches the list to rooms the player can join now, leaving two rows,
            // and puts the player names in the players column.
            Click(SplashUI.s.bFind);
            Until(() => list.childCount == 2);
            Assert.Equal("Cy [2]", Text(list.GetChild(0), "Text_Players"));   // highest level first
            Assert.Equal("[FULL]", Text(Row(list, "9"), "Text_Mode"));
            Assert.False(Row(list, "9").GetComponent<Button>().interactable);
            Assert.True(Row(list, "7").GetComponent<Button>().interactable);
        }

        [Fact]
        public void FLOW_10_LeadersListsTheSitesPlayers()
        {
            Account("ann", "Ann");
            Account("bob", "Bob");
            Guest();
            Click(SplashUI.s.bLeaders);
            var list = SplashUI.s.leaderBtnsParentTF;
            // Three leaders are expected: Ann and Bob from the site plus the guest made by
            // Guest().
            Until(() => list.childCount == 3);
            // Each column of the first row is read by its child name, and the values are compared
            // in the order of the names array.
            Assert.Equal(new[] { "1", "Ann", "0", "0" }, new[] { "Text_Rank", "Text_Name", "Text_XP", "Text_Level" }.Select(n => Text(list.GetChild(0), n)));
            Assert.Equal("Bob", Text(list.GetChild(1), "Text_Name"));
        }

        [Fact]
        public void FLOW_11_NewsShowsTheSitesAnswer()
        {
            Guest();
            Click(SplashUI.s.bNews);
            // The placeholder is shown at once on the click, before the site's reply arrives.
            Assert.Equal("\n...Connecting...", SplashUI.s.newsText.text);
            Until(() => SplashUI.s.newsText.text.StartsWith("1 player has played. Top player: Guest "));
        }

        [Fact]
        public void FLOW_17_LevelXpBucksAndUpgradeMath()
        {
            // This test loads the minimal Flow17 scene, not the Lobby, because only the game's
            // arithmetic and prefs are checked.
            EngineHost.Reset();
            K.Scene("Flow17");
            // formLogin "ann" is the prefix of the per-car upgrade pref keys used below.
            phpLogin.formLogin = "ann"; phpLogin.curXP = 22500;
            Assert.Equal(2, Game.calcLevel(22499));
            Assert.Equal(40000, Game.calcXPNeededForLevel(4));
            Assert.Equal(70, Game.costForUpgrade(2));
            // 65.5 seconds is 1 minute 5.5 seconds, shown as minutes, seconds and hundredths:
            // "01:05:50".
            Assert.Equal("01:05:50", Game.getClockTxt(65.5f, true));
            Game.s.setChosenCarNum(1);
            Assert.Equal(1, PlayerPrefs.GetInt("CarChoiceNum"));
            // Keys have the form login.car.slot, so car 1 slot 1 is set to 2 and slot 3 to 1.
            PlayerPrefs.SetInt("ann.1.1", 2); PlayerPrefs.SetInt("ann.1.3", 1);   // 10 + 30, 10 spent
            // The upgrade text gives seven slots of car 1, each followed by a dot, and slots 1 and
            // 3 carry the values set above.
            Assert.Equal("2.0.1.0.0.0.0.", phpLogin.getUpgradesTxt());
            Assert.Equal(3, phpLogin.curLevel);
            Assert.Equal(100 + 6 * 5 - 50, phpLogin.curMotorBucks);
            GameData.s.choices.chosenRoomMaxLevel = 1;   // a low-level room caps the bucks
            // updateXPstats recomputes the bucks after the room cap changes; the assert before it
            // holds without a call because the getUpgradesTxt call and the curXP change already
            // recomputed them.
            phpLogin.updateXPstats();
            Assert.Equal(100 + 1 * 5 - 50, phpLogin.curMotorBucks);
            PlayerPrefs.SetInt("ann.2.1", 9);
            // The stored 9 is expected to be read back as 8, so the read limits the stored value.
            Assert.Equal(8, phpLogin.getUpgradePref(2, 1));
        }
    
        [Fact]
        public void FLOW_17_WeakerTeamWeighsLevelsPlayersAndKills()
        {
            Cmb.CmbKit.Map();
            // Two clients in one room: a is the host and b the second player, whose property
            // changes a must see before GetWeakerTeam is asked.
            var (a, b) = Cmb.CmbKit.Room(url);
            Cmb.CmbKit.As(b, () => PhotonNetwork.player.SetCustomProperties(new Hashtable { ["teamName"] = "blue", ["xp"] = "22500" }));
            Until(() => a.GetPlayerById(2).CustomProperties["teamName"] != null);
            Assert.Equal(TeamName.Red, GameManager.s.GetWeakerTeam(TeamName.Blue));   // -3/50 - 2
            // Red kills are added to the room props, and the test expects them to make Blue the
            // weaker team.
            PhotonNetwork.room.SetCustomProperties(new Hashtable { ["redKills"] = 6 });
            Assert.Equal(TeamName.Blue, GameManager.s.GetWeakerTeam(TeamName.Red));   // -3/50 - 2 + 6/2
        }
    }
}
