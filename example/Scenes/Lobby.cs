// The Lobby scene (build index 0): login panel, profile, tabs (rooms, find, leaders, news), lobby chat, and the
// objects every scene holds (main camera, GameData, Game, EventSystem). Roots wake as made: camera, GameData, Game,
// UI, then MainMenu and phpLogin, which read Game.s and find SplashUI in their Awake.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zalritor.UI.LinksWebGL;
using static Zalritor.Example.Kit;

namespace Zalritor.Example
{
    static class Lobby
    {
        public static void Build()
        {
            var (cam, data, game, events) = Common(false);
            var canvas = Root("Canvas");
            canvas.Add<Canvas>();
            LoginPanel(canvas);
            Splash(canvas);
            WrongVersion(canvas);
            Chat(canvas);
            var menu = Root("Menu");
            menu.Add<MainMenu>();
            menu.Add<phpLogin>();
        }

        // The scene a detected speed hack ends in (HackOffSpeed loads it by name): a camera and its message.
        public static void Banned()
        {
            Root("Main Camera").Add<Camera>().gameObject.tag = "MainCamera";
            var canvas = Root("Canvas");
            canvas.Add<Canvas>();
            Txt(canvas, "txtBanned", "You have been banned.");
        }

        // Camera (with the 3D info texts Game.Awake looks for), GameData (DontDestroyOnLoad; a second copy destroys
        // itself), Game and an EventSystem.
        public static (GameObject, GameObject, GameObject, GameObject) Common(bool playLevel)
        {
            var cam = Root("Main Camera");
            cam.tag = "MainCamera";
            cam.Add<Camera>();
            cam.Add<AudioListener>();
            cam.Add<AudioSource>();
            Mesh(cam, "infoTxt").transform.localPosition = new Vector3(0, 0.5f, 3);
            Mesh(cam, "infoTxtBottom").transform.localPosition = new Vector3(0, -1, 3);
            var data = Root("GameData");
            data.Add<GameData>(d =>
            {
                d.settings = Prefabs.Settings;
                d.lobbySettings = Prefabs.Lobby;
                d.choices = new Choices { chosenRoomMaxLevel = -1 };
                d.reticleSprites = new System.Collections.Generic.List<Sprite>();
            });
            var game = Root("Game");
            game.Add<Game>(g => { g.isPlayLevel = playLevel; g.assignPlayMode = PlayMode.Arena; g.assignArenaMode = ArenaMode.CaptureTheFlag; });
            var events = Root("EventSystem");
            events.Add<EventSystem>();
            return (cam, data, game, events);
        }

        static void LoginPanel(GameObject canvas)
        {
            var g = Panel(canvas, "LoginPanel");
            var p = g.Add<LoginPanel>();
            p.panelInfoBox = Panel(g, "panelInfoBox");
            p.txtInfo = Txt(p.panelInfoBox, "txtInfo");
            p.panelInputLogin = Panel(g, "panelInputLogin");
            Txt(p.panelInputLogin, "Label", "Login:");
            p.inputLogin = Field(p.panelInputLogin, "inputLogin");
            p.panelInputPass = Panel(g, "panelInputPass");
            Txt(p.panelInputPass, "Label", "Password:");
            p.inputPass = Field(p.panelInputPass, "inputPass");
            p.panelLogin = Panel(g, "panelLogin");
            p.btnLogin = Btn(p.panelLogin, "btnLogin", "Login");
            p.btnRegister = Btn(p.panelLogin, "btnRegister", "Create Account");
            p.btnPlayAsGuest = Btn(p.panelLogin, "btnPlayAsGuest", "Play As Guest");
            p.panelNewAccount = Panel(g, "panelNewAccount", false);
            Txt(p.panelNewAccount, "Label", "Nickname:");
            p.inputNickname = Field(p.panelNewAccount, "inputNickname");
            p.btnCreateNewAccount = Btn(p.panelNewAccount, "btnCreateNewAccount", "Create");
            p.btnCancelNewAccount = Btn(p.panelNewAccount, "btnCancelNewAccount", "Cancel");
            p.lockFormsObj = Panel(g, "lockForms", false);
        }

        static void Splash(GameObject canvas)
        {
            var g = Go("SplashUI", canvas);
            var s = g.Add<SplashUI>();
            s.tVersion = Txt(g, "tVersion");
            s.panel_PlayerInfo = Panel(g, "panel_PlayerInfo");
            s.tNickname = Txt(s.panel_PlayerInfo, "tNickname");
            s.tLevel = Txt(s.panel_PlayerInfo, "tLevel");
            s.tRank = Txt(s.panel_PlayerInfo, "tRank");
            s.tXP = Txt(s.panel_PlayerInfo, "tXP");
            s.tNeed = Txt(s.panel_PlayerInfo, "tNeed");
            s.slider_XP = Go("slider_XP", s.panel_PlayerInfo).Add<Slider>();
            s.countryFlagDisplay = Go("countryFlag", s.panel_PlayerInfo);
            s.countryFlagDisplay.Add<Image>();
            s.bEditNickname = Btn(s.panel_PlayerInfo, "bEditNickname", "Edit Nickname",
                () => { s.inputField_NewNickname.SetActive(true); s.bEditNickname.gameObject.SetActive(false); });
            var nick = Field(s.panel_PlayerInfo, "inputNewNickname");
            nick.onValueChanged.AddListener(_ => s.newNicknameFieldOnChange());
            nick.onEndEdit.AddListener(_ => s.submitNickname());
            s.inputField_NewNickname = nick.gameObject;
            s.newNicknameField = nick.textComponent;
            s.panel_Tabs = Panel(g, "panel_Tabs");
            s.bLobby = Btn(s.panel_Tabs, "bLobby", "Lobby");
            s.bFind = Btn(s.panel_Tabs, "bFind", "Find");
            s.bLeaders = Btn(s.panel_Tabs, "bLeaders", "Leaders");
            s.bNews = Btn(s.panel_Tabs, "bNews", "News");
            s.panel_RoomListing = Panel(g, "panel_RoomListing");
            s.roomBtnsParentTF = Go("Rooms", s.panel_RoomListing).transform;
            s.roomBtnPrefab = Prefabs.RoomBtn;
            s.panel_leaders = Panel(g, "panel_leaders", false);
            s.leaderBtnsParentTF = Go("Leaders", s.panel_leaders).transform;
            s.leaderBtnPrefab = Prefabs.LeaderBtn;
            s.panel_news = Panel(g, "panel_news", false);
            s.newsText = Txt(s.panel_news, "newsText");
            // With one map "[ CREATE NEW ]" creates the room at once; the panel offers each map otherwise.
            s.panel_createRoom = Panel(g, "panel_createRoom", false);
            for (int i = 0; i < Prefabs.Settings.maps.Length; i++) { int m = i; Btn(s.panel_createRoom, "map" + m, Prefabs.Settings.maps[m].name, () => s.createRoom(m)); }
            s.tLobbyNicknames = Txt(g, "tLobbyNicknames");
            s.playersRoomsTxt = Txt(g, "playersRoomsTxt");
            s.loadingObj = Panel(g, "loading", false);
            Txt(s.loadingObj, "Text", "Loading...");
            s.bBack = Btn(g, "bBack", "Logout");
            s.bBack.gameObject.SetActive(false); // shown while connected
            s.bQuit = Btn(g, "bQuit", "Quit");
            s.bFullscreen = Btn(g, "bFullscreen", "Fullscreen");
            s.ResolutionD = Go("ResolutionD", g).Add<Dropdown>(d => d.captionText = Txt(d.gameObject, "Label"));
        }

        // Optional panel of the version gate; the download button opens the game's page (wired as in the scene).
        static void WrongVersion(GameObject canvas)
        {
            var g = Go("WrongVersionPanel", canvas);
            var w = g.Add<WrongVersionPanel>();
            w.panelObj = Panel(g, "panelObj", false);
            w.infoTxt = Txt(w.panelObj, "infoTxt");
            w.downloadBtn = Btn(w.panelObj, "downloadBtn", "Download");
            w.link = w.downloadBtn.gameObject.Add<Link>();
            w.downloadBtn.onClick.AddListener(w.link.OpenLinkJSPlugin);
        }

        // Lobby chat (SuperChat): messages panel, message prefab and the input (Enter sends).
        public static void Chat(GameObject canvas)
        {
            var g = Go("SuperChat", canvas);
            var c = g.Add<SuperChat>();
            c.chatPanel = Panel(g, "chatPanel", false);
            c.scrollRect = c.chatPanel.Add<ScrollRect>();
            c.msgBtnContainer = Go("Messages", c.chatPanel);
            c.msgBtnPrefab = Prefabs.MsgBtn;
            c.inputField = Field(c.chatPanel, "chatInput");
        }
    }
}
