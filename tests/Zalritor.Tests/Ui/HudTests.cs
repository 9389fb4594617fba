// UI-9 radar and compass; UI-8/UI-10 HUD readouts.
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Zalritor.Tests.Ui.K;

namespace Zalritor.Tests.Ui
{
    /// <summary>
    /// Builds HUD pieces in a map scene and checks what they show. The radar test creates a radar
    /// with an icon prefab and a compass and places one blue-team player straight ahead of a raised
    /// camera. It checks the icon's colour, sprite, position and height bar, the compass turn,
    /// hiding and showing the radar, and removal of the icon. The HUD test wires CanvasGame's texts
    /// and buttons. It then checks the version, fps and altitude readouts, inform messages, the
    /// instructions panel, cursor locking, the fullscreen button and the reticle.
    /// </summary>
    public class HudTests
    {
        [Fact]
        public void UI_9_RadarIconPerOtherPlayerCompassAndFreezeHides()
        {
            EngineHost.Reset();
            Sprite red = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero), blue = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            // The root Image carries the team colour and the child Sprite Image carries the team
            // icon, which is how the assertions read them.
            var prefab = EngineHost.MakeAsset(() =>
            {
                var i = Go("RadarIcon"); i.Add<RectTransform>(); i.Add<Image>();
                Go("Sprite", i).Add<Image>();
                i.Add<RadarIcon>().Set("iconRed", red).Set("iconBlue", blue);
                return i.GetComponent<RadarIcon>();
            });
            RectTransform compass = null;
            Scene("Map", null, () =>
            {
                var canvas = Go("CanvasGame");
                compass = Go("Compass", canvas).Add<RectTransform>();
                Go("Radar", canvas).Add<Radar>().Set("radarIconPrefab", prefab).Set("compassRect", compass);
            }, true);
            var cam = Camera.main.transform;
            cam.position = new Vector3(0, 50, 0);
            cam.rotation = Quaternion.Euler(0, 90, 0);   // looking along +x, high above the ground
            // The player component is disabled; the radar uses only its team and position.
            var other = Go("Other").Add<Player>(p => { p.teamNameEnum = TeamName.Blue; p.enabled = false; });
            other.transform.position = new Vector3(10, 50, 0);   // dead ahead at the camera's height
            // Registering the player is what makes the radar create an icon during the following
            // frames.
            Game.s.addOtherPlayer(other);
            EngineHost.Step(3);

            var icon = Radar.s.GetComponentInChildren<RadarIcon>();
            Assert.Equal(GameData.s.settings.colorTeamBlue * 1.5f, icon.GetComponent<Image>().color);
            Assert.Same(blue, icon.transform.GetChild(0).GetComponent<Image>().sprite);
            var rect = icon.GetComponent<RectTransform>();
            // A player straight ahead at the camera's height puts the icon at the radar's centre.
            Assert.True(rect.localPosition.magnitude < 1e-3f, rect.localPosition.ToString());
            // The player is 10 units away, so the height bar is √10 times the radar's height
            // scale.
            Assert.Equal(Mathf.Sqrt(10) * Radar.s.heightPosScale, rect.sizeDelta.y, 3);
            // The camera's 90° yaw shows up as a −90° roll of the compass.
            Assert.True((Quaternion.Euler(58, 0, -90) * Vector3.up - compass.localRotation * Vector3.up).magnitude < 1e-3f);

            Radar.s.setVisible(false);   // freeze
            Assert.False(Radar.s.gameObject.activeInHierarchy);
            Radar.s.setVisible(true);    // unfreeze
            Assert.True(Radar.s.gameObject.activeInHierarchy);
            // Removing the player removes its icon after one frame.
            Game.s.removeOtherPlayer(other);
            EngineHost.Step();
            Assert.Null(Radar.s.GetComponentInChildren<RadarIcon>());
            NoErrors();
        }

        [Fact]
        public void UI_8_HudReadoutsInformAndInstructions()
        {
            EngineHost.Reset();
            CanvasGame hud = null;
            GameObject inst = null;
            // The fullscreen check below expects this stored choice to give a width of 1920.
            PlayerPrefs.SetInt("Zalritor.ScreenResIndexPlusOne", 5);   // chosen on a larger display
            Scene("Map", s => s.displayVersion = "7", () =>
            {
                Go("Tools").Add<Framerate>();
                var c = Go("CanvasGame");
                inst = Go("Instructions", c);
                inst.Add<RectTransform>(); inst.Add<InstructionsPanel>();
                hud = c.Add<CanvasGame>(x =>
                {
                    x.healthBar = Go("healthBar", c); x.panelTeamInfo = Go("panelTeamInfo", c); x.bFullscreen = Btn(c, "bFullscreen"); x.centeredReticle = Go("reticle", c);
                    x.txtClock = Txt(c, "clock"); x.txtAltitude = Txt(c, "alt"); x.tVersion = Txt(c, "ver"); x.tFPS = Txt(c, "fps"); x.pingTxt = Txt(c, "ping");
                });
            }, true);
            // The state and fullscreen flag are set before init, so the HUD starts as it would in
            // a fullscreen battle.
            Game.s.gameState = GameState.Battle;
            Game.s.fullscreenBtnEnabled = Screen.fullScreen = true;
            hud.init();
            EngineHost.Step();
            // The version gets a v prefix, and the fps text shows the framerate's current average.
            Assert.Equal("v7", hud.tVersion.text);
            Assert.Equal("60", hud.tFPS.text);
            Assert.True(inst.activeSelf);
            hud.UpdateAltitude(1234.4f);
            // 1234.4 is rounded to a whole number and grouped with a comma.
            Assert.Equal("1,234", hud.txtAltitude.text);
            hud.showHealthBar(false);
            Assert.False(hud.healthBar.activeSelf);

            Game.s.inform("Flag taken"); Game.s.inform("Flag taken");   // a repeat is not shown twice
            EngineHost.Step();
            Assert.Single(GameObject.FindGameObjectsWithTag("informTxt"));
            Assert.Equal("Flag taken", GameObject.FindGameObjectWithTag("informTxt").GetComponent<TextMesh>().text);
            // The inform text is gone three seconds later.
            EngineHost.StepSeconds(3);
            Assert.Empty(GameObject.FindGameObjectsWithTag("informTxt"));

            // One frame of W input closes the instructions within 0.6 s.
            EngineHost.SetKey(KeyCode.W, true); EngineHost.Step(); EngineHost.SetKey(KeyCode.W, false);
            EngineHost.StepSeconds(0.6f);
            Assert.False(inst.activeSelf);
            Cursor.lockState = CursorLockMode.Locked;
            EngineHost.SetKey(KeyCode.Escape, true); EngineHost.Step();
            Assert.Equal(CursorLockMode.None, Cursor.lockState);

            Screen.fullScreen = false;   // windowed: the button shows again and works
            EngineHost.StepSeconds(1);
            Assert.True(EngineHost.Click(hud.bFullscreen.gameObject));
            Assert.True(Screen.fullScreen && Screen.width == 1920);
            GameData.s.preferredReticle = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            // An inactive soldier on the client marks the player as on foot, which lets the
            // centred reticle show.
            Game.s.client = Go("Me").Add<Player>(p => p.soldier = Go("Soldier", null, false).Add<mgSoldier>());   // on foot
            Game.s.setCursor(false);     // the battle starts
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.True(hud.centeredReticle.activeSelf);
            NoErrors();
        }
    }
}
