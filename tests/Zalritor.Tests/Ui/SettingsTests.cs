// UI-4 music and sound, UI-5 display set-up, UI-6 preference writer, UI-10 frame-rate measurement and gating.
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Zalritor.Tests.Ui.K;

namespace Zalritor.Tests.Ui
{
    /// <summary>
    /// Covers the music toggle, the volume prefs and the mute key, the display components that run
    /// at start, the SetPref writer, and the framerate meter with the components that enable or
    /// destroy objects by fps. Each test resets the engine host and builds only its own objects.
    /// The fps test fixes the frame time so that the measured average is known.
    /// </summary>
    public class SettingsTests
    {
        static Sprite Spr() => Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);

        [Fact]
        public void UI_4_MusicToggleVolumesAndMuteKey()
        {
            EngineHost.Reset();
            // Music starts muted, so the toggle begins off and its first click turns music on.
            PlayerPrefs.SetInt("muteMusic", 1);
            Sprite on = Spr(), off = Spr();
            Button b = null;
            Scene("Map", null, () =>
            {
                b = Btn(Go("Canvas"), "Music");
                b.gameObject.Add<AudioSource>();
                b.gameObject.Add<MusicToggle>(m => { m.onSprite = on; m.offSprite = off; });
            }, true);
            var src = b.GetComponent<AudioSource>();
            Assert.False(src.enabled);
            Assert.Same(off, b.image.sprite);
            EngineHost.Click(b.gameObject);
            Assert.True(src.enabled);
            Assert.Same(on, b.image.sprite);
            Assert.Equal(0, PlayerPrefs.GetInt("muteMusic"));

            Game.s.setMusicVol(0.25f); Game.s.setSfxVol(0.75f);
            Assert.Equal(0.25f, PlayerPrefs.GetFloat("musicVol"));
            Assert.Equal(0.75f, PlayerPrefs.GetFloat("sfxVol"));
            AudioListener.volume = 1;
            // M mutes. The following frame with the key up lets the next press count as a new one,
            // which unmutes.
            EngineHost.SetKey(KeyCode.M, true); EngineHost.Step(); EngineHost.SetKey(KeyCode.M, false);
            Assert.Equal(0f, AudioListener.volume);
            EngineHost.Step();
            EngineHost.SetKey(KeyCode.M, true); EngineHost.Step();
            Assert.Equal(1f, AudioListener.volume);
            NoErrors();
        }

        [Fact]
        public void UI_5_DisplaySetUpAtStart()
        {
            EngineHost.Reset();
            var g = Go("Display");
            g.Add<TargetFramerate>(t => t.targetFramerate = 30);
            g.Add<ForceNativeScreenRes>();
            g.Add<HideCursor>();
            EngineHost.Step();
            Assert.Equal(30, Application.targetFrameRate);
            // The native resolution is the last entry of Screen.resolutions.
            Assert.Equal(Screen.resolutions[^1].width, Screen.width);
            Assert.True(Screen.fullScreen);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
            Assert.False(Cursor.visible);
        }

        [Fact]
        public void UI_6_SetPrefWritesAndResets()
        {
            EngineHost.Reset();
            PlayerPrefs.SetString("flag", "US");
            // The object is created inactive so prefName and resetOnStart are set before it
            // starts; the reset turns US into an empty string.
            var g = Go("pref", null, false);
            int changes = 0;
            var p = g.Add<SetPref>(x => { x.prefName = "flag"; x.resetOnStart = true; });
            p.OnPrefValueChange.AddListener(() => changes++);
            g.SetActive(true);
            EngineHost.Step();
            Assert.Equal("", PlayerPrefs.GetString("flag"));
            var dd = Go("dd").Add<Dropdown>();
            // Option 1 is GB, so Set(dropdown) stores the text of the selected option.
            dd.options.Add(new Dropdown.OptionData("XX")); dd.options.Add(new Dropdown.OptionData("GB"));
            dd.value = 1;
            p.Set(dd);
            Assert.Equal("GB", PlayerPrefs.GetString("flag"));
            var t = Go("t").Add<Toggle>(x => x.isOn = false);
            // A toggle is stored as the string false, not as a number.
            p.setToggle(t);
            Assert.Equal("false", PlayerPrefs.GetString("flag"));
            p.Set(7);
            Assert.Equal(7, PlayerPrefs.GetInt("flag"));
            // Three changes match the three Set calls, so the reset at start raised none.
            Assert.Equal(3, changes);
        }

        [Fact]
        public void UI_10_FpsAverageAndGates()
        {
            EngineHost.Reset();
            // Every frame takes 1/30 s, so the meter should settle at about 30 fps.
            EngineHost.FrameDelta = 1f / 30f;
            var fr = Go("Tools").Add<Framerate>();
            var far = Go("far");
            Go("Main Camera").AddComponent<Camera>().tag = "MainCamera";
            var e = Go("lod").Add<EnabledFPS>();
            var group = new EnableGroup().Set("minFPS", 40).Set("objs", new[] { far }).Set("components", new MonoBehaviour[0]);
            e.Set("enableGroups", new[] { group }).Set("camDistRatio", 0f);
            EngineHost.StepSeconds(25);
            Assert.InRange(fr.fpsAvg, 30f, 31f);   // ~30 fps measured in whole fps, plus the game's +1
            Assert.False(far.activeSelf);    // below 40 − 4
            var gated = Go("gated", null, false);
            // ActiveFPS destroys its own object when the rate is this low.
            gated.Add<ActiveFPS>();
            gated.SetActive(true);
            EngineHost.Step();
            Assert.True(gated == null);
            // Setting fpsAvg directly bypasses the measurement, and half a second lets the group
            // react.
            fr.fpsAvg = 45;
            EngineHost.StepSeconds(0.5f);
            Assert.True(far.activeSelf);     // above 40 + 4
        }
    }
}
