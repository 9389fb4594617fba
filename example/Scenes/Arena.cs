// The capture-the-flag arena (build index 2, named by its MapInfo): ground, the red and blue bases with their
// spawn points, base triggers, flags and fireworks, the flag manager, the in-game canvas (team choice, clock,
// scores, ammo, car dash, player list), the results screen, the room chat beside the site's chat, the speed-hack
// report, and the Game object with GameManager and its scene PhotonView. Roots wake as made: camera, GameData, Game, FlagManager before the bases (flags register with it), UI.
using UnityEngine;
using UnityEngine.UI;
using static Zalritor.Example.Kit;

namespace Zalritor.Example
{
    /// <summary>
    /// Program registers Build as the builder of the scene named Prefabs.MapName; the helpers below
    /// create objects and fill the components' public fields directly.
    /// </summary>
    static class Arena
    {
        public static void Build()
        {
            var (cam, data, game, events) = Lobby.Common(true);
            // Moved back and up, 60 units behind the red base at z -100 and 40 above the ground.
            cam.transform.position = new Vector3(0, 40, -160);
            Go("eventCam", cam).Add<Camera>(); // the camera CarCam shows the winning base with
            var ground = Root("Ground");
            ground.layer = LayerMask.NameToLayer("Ground");
            // One collider 1000 by 1000 and one unit thick; centered at y -0.5, its top face lies
            // at y 0, the height the bases and spawns stand on.
            ground.Add<BoxCollider>(c => { c.size = new Vector3(1000, 1, 1000); c.center = new Vector3(0, -0.5f, 0); });

            // Two flag spawn points on the middle line, at z -100 and z 100, the same spots as the
            // red and blue bases, lifted one unit off the ground.
            var flagSpawns = Root("FlagSpawns");
            Go("spawn1", flagSpawns).At(0, 1, -100);
            Go("spawn2", flagSpawns).At(0, 1, 100);
            var flags = Root("FlagManager");
            flags.Add<FlagManager>();
            // Red sits at z -100 and blue at z 100; Base turns the blue one 180° so each base's
            // local +z points toward the middle of the field.
            var red = Base(TeamName.Red, -100);
            var blue = Base(TeamName.Blue, 100);

            // GameManager gets the networked player prefab, an empty mapManagers array rather than
            // null, and the Camera of the shared camera root.
            game.Add<GameManager>(m =>
            {
                m.playerPrefab = Prefabs.NetPlayer;
                m.mapManagers = new GameObject[0];
                m.cam = cam.GetComponent<Camera>();
            });
            // A scene view with fixed id 1; ownerId stays 0, which PhotonView.isMine treats as
            // owned by the master client.
            game.Add<PhotonView>(v => v.viewID = 1);
            game.Add<Optimizer>();

            var canvas = Root("CanvasGame");
            canvas.Add<Canvas>();
            Hud(canvas);
            Results(canvas);
            Pause(canvas);
            Lobby.Chat(canvas);
            RoomChat(canvas);
            // Scene-wide helpers share one root: the speed-hack report, framerate, input and the
            // debris manager with its 16 skid chunks.
            var tools = Root("Tools");
            tools.Add<HackOffSpeed>();
            tools.Add<Framerate>();
            tools.Add<InputManager>();
            tools.Add<DebriManager>(d => { d.skidChunkPrefab = Prefabs.SkidChunk; d.totalSkidChunks = 16; });
        }

        // A team base: spawn point toward the middle, the trigger a flag carrier scores in, the team's flag,
        // the fireworks shown when the team wins and the camera spot for the results.
        static GameObject Base(TeamName team, float z)
        {
            // The lower-case team name builds every object name, e.g. TeamName.Red gives
            // BaseTeam-red, baseTrig-red and flag-red.
            string t = team.ToString().ToLower();
            var g = Root("BaseTeam-" + t).At(0, 0, z);
            // Turning the positive-z base makes local +z face the middle: blue's spawn at local
            // (0, 1, 20) lands at world (0, 1, 80), while red's lands at (0, 1, -80).
            if (z > 0) g.transform.rotation = Quaternion.Euler(0, 180, 0);
            var spawn = Go("spawnPos", g);
            spawn.transform.localPosition = new Vector3(0, 1, 20);
            var trig = Go("baseTrig-" + t, g);
            trig.transform.localPosition = new Vector3(0, 2, 0);
            // The scoring box is 12 wide and deep and 4 high; centered at local y 2, it spans from
            // the ground at y 0 up to y 4.
            trig.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(12, 4, 12); });
            g.Add<Base>(b => { b.teamName = team; b.spawnTF = spawn.transform; b.triggerObj = trig; });

            var flag = Go("flag-" + t, g);
            flag.transform.localPosition = new Vector3(0, 1, 0);
            // The flag's own trigger is 2 by 4 by 2, centered on the base, so it lies within the
            // scoring box's footprint.
            flag.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(2, 4, 2); });
            Go("Trail", flag);
            var cloth = Go("Cloth", flag).Art();
            // The Flag gets its team and Icon child in the callback; the Cloth object made with
            // Art is handed over separately through Set under the name clothRenderer.
            flag.Add<Flag>(f => { f.teamName = team; f.icon = Go("Icon", flag); }).Set("clothRenderer", cloth);

            Go("Fireworks", g).Add<FinishBox>(f => f.ps1 = Go("Sparks", f.gameObject, false));
            var eye = Go("eventCamPos", g);
            // The eye sits 40 ahead and 20 up, turned 180° and pitched 20° down, so it looks back
            // at its base: red's eye is at world (0, 20, -60), facing -z toward z -100.
            eye.transform.localPosition = new Vector3(0, 20, 40);
            eye.transform.localRotation = Quaternion.Euler(20, 180, 0);
            return g;
        }

        static void Hud(GameObject canvas)
        {
            // Every object below is stored in a CanvasGame field; panels built with false start
            // hidden, among them healthBar, team info, team choice and the car dash.
            var c = canvas.Add<CanvasGame>();
            c.healthBar = Panel(canvas, "healthBar", false);
            c.healthRect = Prefabs.Rect(Panel(c.healthBar, "health"));
            c.centeredReticle = Panel(canvas, "centeredReticle", false);
            c.panelMoreGames = Panel(canvas, "panelMoreGames", false);
            c.panelTeamInfo = Panel(canvas, "panelTeamInfo", false);
            Txt(c.panelTeamInfo, "Label", "Flags / Kills  RED vs BLUE");
            c.txtFlagsRed = Txt(c.panelTeamInfo, "txtFlagsRed", "0");
            c.txtFlagsBlue = Txt(c.panelTeamInfo, "txtFlagsBlue", "0");
            c.txtKillsRed = Txt(c.panelTeamInfo, "txtKillsRed", "0");
            c.txtKillsBlue = Txt(c.panelTeamInfo, "txtKillsBlue", "0");
            c.txtGoalsRed = Txt(c.panelTeamInfo, "txtGoalsRed");
            c.txtGoalsBlue = Txt(c.panelTeamInfo, "txtGoalsBlue");
            c.bFullscreen = Btn(canvas, "bFullscreen", "Fullscreen");
            // One flag icon prefab serves both teams.
            c.flagIconBluePrefab = c.flagIconRedPrefab = Prefabs.FlagIcon;
            c.ammoTxt = Txt(canvas, "ammoTxt");
            c.txtClock = Txt(canvas, "txtClock");
            c.txtAltitude = Txt(canvas, "txtAltitude");
            c.tVersion = Txt(canvas, "tVersion");
            c.tFPS = Txt(canvas, "tFPS");
            c.tInfoCenter = Txt(canvas, "tInfoCenter");
            c.tXPmsg = Txt(canvas, "tXPmsg");
            c.pingTxt = Txt(canvas, "pingTxt");
            c.chooseTeamPanel = Panel(canvas, "chooseTeamPanel", false);
            Txt(c.chooseTeamPanel, "Title", "Choose Your Team");
            // The team buttons call chooseTeam with the lower-case names red and blue.
            Btn(c.chooseTeamPanel, "btnRed", "RED", () => c.chooseTeam("red"));
            Btn(c.chooseTeamPanel, "btnBlue", "BLUE", () => c.chooseTeam("blue"));
            c.carDash = CarDash(canvas);
            var side = canvas.Add<PlayerInfoSidebarPanel>();
            side.panelRedTeam = Go("panelRedTeam", canvas).transform;
            side.panelBlueTeam = Go("panelBlueTeam", canvas).transform;
            // Five text rows per team panel, named red1 to red5 and blue1 to blue5, for the
            // sidebar to fill.
            for (int i = 1; i <= 5; i++) { Txt(side.panelRedTeam.gameObject, "red" + i); Txt(side.panelBlueTeam.gameObject, "blue" + i); }
        }

        static GameObject CarDash(GameObject canvas)
        {
            var g = Panel(canvas, "carDash", false);
            var speed = Go("Speedometer", g);
            Txt(speed, "CurSpeedTxt");
            Txt(speed, "RecordSpeedTxt");
            Prefabs.Rect(Go("TurboBubbles", g));
            Prefabs.Rect(Panel(g, "TurboBubblesOV"));
            // The TurboSlider object and its Slider are created inside the CarDash callback and
            // stored as its turboSlider.
            g.Add<CarDash>(d => d.turboSlider = Go("TurboSlider", g).Add<Slider>());
            Txt(g, "TurboJuiceTxt");
            return g;
        }

        // The pause menu (Esc): continue, switch team, self-destruct, steering, back to the lobby; its graphics and
        // report panels sit on the same object (the graphics button is off, and with it graphics control).
        static void Pause(GameObject canvas)
        {
            var g = Go("PauseMenu", canvas);
            // GraphicsPanel, ReportPanel and PauseMenuPanel all sit on the single PauseMenu
            // object; only their panels are separate children.
            var graphics = g.Add<GraphicsPanel>();
            graphics.panel = Panel(g, "graphicsPanel", false);
            graphics.toggleBtnsContainer = Go("toggles", graphics.panel).transform;
            graphics.slidersContainer = Go("sliders", graphics.panel).transform;
            graphics.btnContinue = Btn(graphics.panel, "btnGraphicsDone", "Done");
            var report = g.Add<ReportPanel>();
            report.panel = Panel(g, "reportPanel", false);
            report.selectPlayerPanel = Panel(report.panel, "selectPlayer");
            report.confirmPanel = Panel(report.panel, "confirm");
            report.btnsContainer = Go("players", report.panel).transform;
            report.btnCancel = Btn(report.panel, "btnReportCancel", "Cancel");
            // Player and confirm rows come from two different prefabs; both are placed in the
            // players container.
            report.reportPlayerBtnPrefab = Prefabs.ReportRow;
            report.confirmPlayerBtnPrefab = Prefabs.ConfirmRow;
            var p = g.Add<PauseMenuPanel>();
            p.btnsPanel = Panel(g, "btnsPanel"); // active at load: Awake reads its buttons' texts
            p.btnContinue = Btn(p.btnsPanel, "btnContinue", "Continue");
            p.btnGraphics = Btn(p.btnsPanel, "btnGraphics", "Graphics");
            p.btnGraphics.gameObject.SetActive(false);
            p.btnSwitchTeam = Btn(p.btnsPanel, "btnSwitchTeam", "Switch Team");
            p.btnSelfDestruct = Btn(p.btnsPanel, "btnSelfDestruct", "Self Destruct");
            p.btnSteeringInvert = Btn(p.btnsPanel, "btnSteeringInvert", "Steering Normal");
            p.btnLobby = Btn(p.btnsPanel, "btnLobby", "Back To Lobby");
            p.btnReport = Btn(p.btnsPanel, "btnReport", "Report Player");
            p.playerInfoPanel = Panel(g, "playerInfoPanel", false);
            p.tLevel = Txt(p.playerInfoPanel, "tLevel");
            p.tXP = Txt(p.playerInfoPanel, "tXP");
            p.tNeed = Txt(p.playerInfoPanel, "tNeed");
            // The XP slider belongs to the player info panel and starts hidden with it.
            p.slider_XP = Go("slider_XP", p.playerInfoPanel).Add<Slider>();
        }

        // The chat of the players in the room (mgChat): its lines, scroll view and input (Enter sends).
        static void RoomChat(GameObject canvas)
        {
            var g = Go("RoomChat", canvas);
            var c = g.Add<mgChat>();
            c.chatText = Txt(g, "chatText");
            // The ScrollRect sits on the chat root itself, and its vertical scrollbar is a child
            // of that root.
            c.scrollRect = g.Add<ScrollRect>();
            c.scrollRect.verticalScrollbar = Go("scrollbar", g).Add<Scrollbar>();
            c.inputField = Field(g, "chatInput");
        }

        static void Results(GameObject canvas)
        {
            var g = Go("ResultsScreen", canvas);
            var r = g.Add<ResultsScreen>();
            r.mainPanel = Panel(g, "mainPanel", false);
            r.resultsMsgTxt = Txt(r.mainPanel, "resultsMsgTxt");
            r.countdownTxt = Txt(r.mainPanel, "countdownTxt");
            r.playerResultsParentTF = Go("Rows", r.mainPanel).transform;
            // panelResults and mainPanel point at the same object.
            r.panelResults = r.mainPanel;
            // One row per player is made from Prefabs.ResultRow, with Rows as its parent.
            r.playerResultPrefab = Prefabs.ResultRow;
        }
    }
}
