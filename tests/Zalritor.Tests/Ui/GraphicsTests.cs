// UI-3 graphics settings panel and UI-11 the automatic performance optimizer it works with.
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Zalritor.Core.Keys;
using static Zalritor.Tests.Ui.K;

namespace Zalritor.Tests.Ui
{
    /// <summary>
    /// Both tests use one map scene. It holds an optimizer that owns the two water objects, a
    /// reflection probe, input and framerate components, and a pause menu whose graphics panel
    /// finds its toggles and sliders through container transforms. Map sets quality level 3, runs
    /// the optimizer's late start and steps a frame, so each test begins from the panel's first-run
    /// choices. The first test clicks and slides the controls and checks quality settings and saved
    /// prefs. The second feeds measured fps values and watches the optimizer lower quality and then
    /// raise it again.
    /// </summary>
    public class GraphicsTests
    {
        static (GraphicsPanel, Optimizer, GameObject advanced, GameObject simple, GameObject probe) Map()
        {
            GraphicsPanel gp = null; Optimizer opt = null; GameObject adv = null, simple = null, probe = null;
            Scene("Map", s => s.maps[0].name = "Map", () =>
            {
                Go("Tools").Add<Framerate>(f => f.enabled = false);   // the test sets the measured fps
                Go("Input").Add<InputManager>();
                // Advanced water starts active and simple water inactive; the optimizer swaps the
                // two when quality drops.
                adv = Go("advancedWater"); simple = Go("simpleWater", null, false);
                probe = Go("probe"); probe.Add<ReflectionProbe>();
                Go("Water").Add<UnityStandardAssets.Water.WaterBase>().gameObject.tag = "Water";   // no planar reflection
                opt = Go("GameManager").Add<Optimizer>(o => { o.advancedWater = adv; o.simpleWater = simple; });
                var canvas = Go("Canvas");
                var toggles = Go("toggles", canvas);
                // The panel finds each toggle by name, and each toggle has a Val text that shows
                // ON or OFF.
                foreach (var n in new[] { "Shadows", "Reflections", "HD Water", "VSync" }) Txt(Btn(toggles, n).gameObject, "Val");
                var sliders = Go("sliders", canvas);
                // Both sliders start at 0.5, and their Val text sits under the Slider child.
                foreach (var n in new[] { "Max Framerate", "Steer Sensitivity" }) Txt(Go("Slider", Go(n, sliders)).Add<Slider>(x => x.value = 0.5f).gameObject, "Val");
                var pause = Go("PauseMenu");
                pause.Add<GraphicsPanel>(g => { g.panel = Go("panel", pause); g.toggleBtnsContainer = toggles.transform; g.slidersContainer = sliders.transform; g.btnContinue = Btn(pause, "Continue"); });
                pause.Add<PauseMenuPanel>(p => { p.btnGraphics = Btn(pause, "Graphics"); p.enabled = false; });
                gp = pause.GetComponent<GraphicsPanel>();
            }, true);
            // Starting at level 3 shows that the first run raises quality to 5.
            QualitySettings.SetQualityLevel(3);
            opt.StartCoroutine(opt.LateStartOptimizer());   // GameManager.startGame
            EngineHost.Step();
            return (gp, opt, adv, simple, probe);
        }

        /// <summary>
        /// Toggles keep Val directly beneath them, while sliders keep it under Slider. When the
        /// first lookup finds nothing, the second path is used.
        /// </summary>
        static Text Val(string n) => GameObject.Find(n).transform.Find("Val")?.GetComponent<Text>() ?? GameObject.Find(n).transform.Find("Slider/Val").GetComponent<Text>();

        [Fact]
        public void UI_3_FirstTimeAllOnThenPlayerTogglesAndSlides()
        {
            EngineHost.Reset();
            var (gp, opt, adv, simple, probe) = Map();
            Assert.Equal("ON", Val("VSync").text);
            Assert.Equal(1, QualitySettings.vSyncCount);
            Assert.Equal(5, QualitySettings.GetQualityLevel());
            Assert.True(QualitySettings.shadowDistance > 1);   // shadows on
            Assert.True(adv.activeSelf && !simple.activeSelf && probe.activeSelf);
            Assert.Equal(88, Application.targetFrameRate);   // 30 + round(115 · 0.5)

            EngineHost.Click(GameObject.Find("VSync"));
            Assert.Equal("OFF", Val("VSync").text);
            Assert.Equal(0, QualitySettings.vSyncCount);
            // The click writes the toggle's own pref and also marks the panel as used.
            Assert.Equal(0, PlayerPrefs.GetInt(PlayerPrefsKeys.GraphicsPanel("VSync")));
            Assert.Equal(1, PlayerPrefs.GetInt("UsedGraphicsPanel"));
            GameObject.Find("Max Framerate").GetComponentInChildren<Slider>().value = 1;
            Assert.Equal(0, Application.targetFrameRate);
            Assert.Equal("Infinity", Val("Max Framerate").text);
            GameObject.Find("Steer Sensitivity").GetComponentInChildren<Slider>().value = 0.8f;
            // Steer sensitivity takes the slider value unchanged.
            Assert.Equal(0.8f, InputManager.s.keyboardSteerSensitivity);
            NoErrors();
        }

        [Fact]
        public void UI_11_OptimizerLowersQualityWhenSlow()
        {
            EngineHost.Reset();
            var (gp, opt, adv, simple, probe) = Map();
            // A measured 15 fps, a quarter of the target, makes the optimizer drop one level
            // within 4.5 s.
            Framerate.s.fpsAvg = 15;   // target 60
            EngineHost.StepSeconds(4.5f);
            Assert.Equal(4, QualitySettings.GetQualityLevel());
            // The shadow distance comes from the optimizer's own table at the new level.
            Assert.Equal(opt.shadowDistances[4], QualitySettings.shadowDistance);   // the level it went to
            Assert.True(simple.activeSelf && !adv.activeSelf);
            Assert.False(probe.activeSelf);
            // 80 is above the 60 target, so three more seconds bring quality back to 5 and the
            // probe back on.
            Framerate.s.fpsAvg = 80;
            EngineHost.StepSeconds(3f);
            Assert.Equal(5, QualitySettings.GetQualityLevel());
            Assert.Equal(opt.shadowDistances[5], QualitySettings.shadowDistance);
            Assert.True(probe.activeSelf);
            NoErrors();
        }
    }
}
