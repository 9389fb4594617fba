// FLOW fixture: the site and room server stand-in in-process, and the Lobby scene as example/Scenes/Lobby.cs builds it
// (login panel, profile and tabs, version panel, lobby chat, MainMenu + phpLogin), loaded through UiKit's Scene.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalritor.Server;
using Zalritor.Tests.Ui;
using Zalritor.UI.LinksWebGL;

namespace Zalritor.Tests.Flow
{
    public abstract class LobbyKit : IDisposable
    {
        protected readonly WebApplication app;
        protected readonly string url;
        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so every test gets
        /// its own server and url.
        /// </summary>
        protected LobbyKit() { (app, url) = ServerHost.Start(); }
        public void Dispose()
        {
            // The provider is static, so it is cleared before the server stops; the 200 ms token
            // bounds how long the stop may wait.
            NetworkProvider.Current = null;
            app.StopAsync(new CancellationTokenSource(200).Token).Wait();
        }

        /// <summary>Fresh engine and game statics, then the Lobby scene against this server.</summary>
        protected GameSettings Lobby(Action<GameSettings> settings = null)
        {
            // EngineHost.Reset clears the engine, but game statics live on, so everything a
            // previous test could have left is reset by hand.
            EngineHost.Reset();
            NetworkProvider.Current = null;
            PhotonNetwork.SendMonoMessageTargets = null;
            Game.isSinglePlayer = Game.netOff = false;
            // _logged is a private static with no setter here, so reflection is used to clear it.
            typeof(phpLogin).GetField("_logged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
            phpLogin.formLogin = phpLogin.formPassword = phpLogin.formNickname = phpLogin.loggedWithIP = phpLogin.disconnectCause = phpLogin.scoreKey = Game.login = "";
            phpLogin.isGuest = phpLogin.lockForms = false;
            phpLogin.curXP = phpLogin.initXP = phpLogin.xp = phpLogin.curRank = phpLogin.curLevel = 0;
            // Resources are registered again after Reset, so Resources.Load finds the net config
            // objects the Lobby fills from the site.
            foreach (var n in new[] { "MartianRtEndpoint", "MartianRtRoomName" }) EngineHost.RegisterResource("Net/" + n, () => ScriptableObject.CreateInstance<SOA.StringVar>());
            EngineHost.RegisterResource("Net/UseColyseusProvider", () => ScriptableObject.CreateInstance<SOA.BoolVar>());
            return K.Scene("Lobby", s =>
            {
                s.host = url; s.displayTitle = "Zalritor";
                // The first map is named "Arena" with netVersion 1, matching the props the Room
                // helper gives remote rooms, so they count as playable.
                s.maps[0].name = "Arena"; s.maps[0].netVersion = 1;
                // The caller's settings run last and can override host or version.
                settings?.Invoke(s);
            }, Build);
        }

        static void Build()
        {
            var canvas = K.Go("Canvas");
            var p = K.Go("LoginPanel", canvas).Add<LoginPanel>();
            p.gameObject.Add<Image>();
            p.panelInfoBox = K.Go("panelInfoBox", p.gameObject);
            p.txtInfo = K.Txt(p.panelInfoBox, "txtInfo");
            p.panelInputLogin = K.Go("panelInputLogin", p.gameObject);
            p.inputLogin = Field(p.panelInputLogin, "inputLogin");
            p.panelInputPass = K.Go("panelInputPass", p.gameObject);
            p.inputPass = Field(p.panelInputPass, "inputPass");
            p.panelLogin = K.Go("panelLogin", p.gameObject);
            p.btnLogin = K.Btn(p.panelLogin, "btnLogin");
            p.btnRegister = K.Btn(p.panelLogin, "btnRegister");
            p.btnPlayAsGuest = K.Btn(p.panelLogin, "btnPlayAsGuest");
            // The new-account panel and the lock overlay start hidden, as they are before register
            // is pressed or a request is in flight.
            p.panelNewAccount = K.Go("panelNewAccount", p.gameObject, false);
            p.inputNickname = Field(p.panelNewAccount, "inputNickname");
            p.btnCreateNewAccount = K.Btn(p.panelNewAccount, "btnCreateNewAccount");
            p.btnCancelNewAccount = K.Btn(p.panelNewAccount, "btnCancelNewAccount");
            p.lockFormsObj = K.Go("lockForms", p.gameObject, false);

            var s = K.Go("SplashUI", canvas).Add<SplashUI>();
            var g = s.gameObject;
            s.tVersion = K.Txt(g, "tVersion");
            s.panel_PlayerInfo = K.Go("panel_PlayerInfo", g);
            // SplashUI fields are set by name, so each name must match a SplashUI field.
            foreach (var n in new[] { "tNickname", "tLevel", "tRank", "tXP", "tNeed" }) s.Set(n, K.Txt(s.panel_PlayerInfo, n));
            s.slider_XP = K.Go("slider_XP", s.panel_PlayerInfo).Add<Slider>();
            s.countryFlagDisplay = K.Go("countryFlag", s.panel_PlayerInfo);
            s.bEditNickname = K.Btn(s.panel_PlayerInfo, "bEditNickname");
            var nick = Field(s.panel_PlayerInfo, "inputNewNickname");
            // The nickname field's events are wired to SplashUI here; FLOW_8 relies on onEndEdit
            // to submit.
            nick.onValueChanged.AddListener(_ => s.newNicknameFieldOnChange());
            nick.onEndEdit.AddListener(_ => s.submitNickname());
            s.inputField_NewNickname = nick.gameObject;
            s.newNicknameField = nick.textComponent;
            s.panel_Tabs = K.Go("panel_Tabs", g);
            foreach (var n in new[] { "bLobby", "bFind", "bLeaders", "bNews" }) s.Set(n, K.Btn(s.panel_Tabs, n));
            s.panel_RoomListing = K.Go("panel_RoomListing", g);
            s.roomBtnsParentTF = K.Go("Rooms", s.panel_RoomListing).transform;
            // Row prefabs are made as assets, so the rows the lobby builds are instances of them;
            // each row's texts are found by these child names.
            s.roomBtnPrefab = EngineHost.MakeAsset(() => Row("RoomBtn", "Text_Room", "Text_Players", "Text_Map", "Text_Mode"));
            s.roomBtnPrefab.Add<Button>();
            s.panel_leaders = K.Go("panel_leaders", g, false);
            s.leaderBtnsParentTF = K.Go("Leaders", s.panel_leaders).transform;
            s.leaderBtnPrefab = EngineHost.MakeAsset(() => Row("LeaderBtn", "Text_Rank", "Text_Name", "Text_XP", "Text_Level"));
            K.Go("Image_Flag", s.leaderBtnPrefab).Add<Image>();
            s.panel_news = K.Go("panel_news", g, false);
            s.newsText = K.Txt(s.panel_news, "newsText");
            s.panel_createRoom = K.Go("panel_createRoom", g, false);
            s.tLobbyNicknames = K.Txt(g, "tLobbyNicknames");
            s.playersRoomsTxt = K.Txt(g, "playersRoomsTxt");
            s.loadingObj = K.Go("loading", g, false);
            s.bBack = K.Btn(g, "bBack");
            // The back button stays hidden until a login shows the profile.
            s.bBack.gameObject.SetActive(false);
            s.bFullscreen = K.Btn(g, "bFullscreen");
            s.ResolutionD = K.Go("ResolutionD", g).Add<Dropdown>(d => d.captionText = K.Txt(d.gameObject, "Label"));

            var w = K.Go("WrongVersionPanel", canvas).Add<WrongVersionPanel>();
            w.panelObj = K.Go("panelObj", w.gameObject, false);
            w.infoTxt = K.Txt(w.panelObj, "infoTxt");
            w.downloadBtn = K.Btn(w.panelObj, "downloadBtn");
            w.link = w.downloadBtn.gameObject.Add<Link>();
            // The download button opens the link through Link, which records the opened url for
            // FLOW_2.
            w.downloadBtn.onClick.AddListener(w.link.OpenLinkJSPlugin);

            var c = K.Go("SuperChat", canvas).Add<SuperChat>();
            c.chatPanel = K.Go("chatPanel", c.gameObject, false);
            c.scrollRect = c.chatPanel.Add<ScrollRect>();
            c.msgBtnContainer = K.Go("Messages", c.chatPanel);
            c.inputField = Field(c.chatPanel, "chatInput");

            var menu = K.Go("Menu");
            menu.Add<MainMenu>();
            // phpLogin and MainMenu sit on one object, added last, after every panel they use
            // exists.
            menu.Add<phpLogin>();
        }

        static GameObject Row(string name, params string[] texts)
        {
            var r = K.Go(name);
            r.Add<Image>();
            foreach (var t in texts) K.Txt(r, t);
            return r;
        }

        static InputField Field(GameObject parent, string name)
        {
            var f = K.Go(name, parent).Add<InputField>();
            // An InputField needs a text component to show and submit text, so each gets a child
            // Text.
            f.textComponent = K.Txt(f.gameObject, "Text");
            return f;
        }

        /// <summary>Steps frames in real time until done (site and room server answer over loopback).</summary>
        public static void Until(Func<bool> done, int ms = 15000)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                // On timeout the assert fails with the last five engine log lines, to show what
                // the game was doing.
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out: " + string.Join("\n", EngineHost.Logs.TakeLast(5)));
                EngineHost.Step();
                // The short sleep gives loopback requests real time to complete between frames.
                Thread.Sleep(1);
            }
        }

        protected static string Info => LoginPanel.s.txtInfo.text;
        protected static void Click(Component c) => Assert.True(EngineHost.Click(c.gameObject));
        protected static void Type(InputField f, string text) => Assert.True(EngineHost.TypeText(f.gameObject, text));

        /// <summary>The Lobby, connected to the room server, showing the welcome.</summary>
        protected GameSettings Connected(Action<GameSettings> settings = null)
        {
            var s = Lobby(settings);
            // Both are needed: connected alone can come before the welcome text, which appears
            // once the site config is handled.
            Until(() => PhotonNetwork.connected && Info.StartsWith("Welcome to"));
            return s;
        }

        /// <summary>Types login and password (and a nickname for a new account) and clicks the panel's button.</summary>
        protected static void LogIn(string login, string pass, string nick = null)
        {
            var p = LoginPanel.s;
            // A nickname means a new account: register opens the new-account panel first, and the
            // nickname is typed there.
            if (nick != null) { Click(p.btnRegister); Type(p.inputNickname, nick); }
            Type(p.inputLogin, login);
            Type(p.inputPass, pass);
            // One frame passes after typing so the panel takes in the field values before the
            // button is clicked.
            EngineHost.Step();
            Click(nick != null ? p.btnCreateNewAccount : p.btnLogin);
            // && binds tighter than ||: the wait ends on a login, or on a refusal shown once the
            // forms are unlocked, so a stale message during the request is not taken as the
            // answer.
            Until(() => phpLogin.logged || !phpLogin.lockForms && Info.StartsWith("PROBLEM"));
        }
    }
}
