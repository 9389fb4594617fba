// UI-7 sprite dropdowns: options from the lobby settings, the stored choice selected, the reticle choice applied.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Zalritor.Tests.Ui.K;

namespace Zalritor.Tests.Ui
{
    public class DropdownTests
    {
        [Fact]
        public void UI_7_FlagDropdownSelectsStoredAndReticleChoiceIsApplied()
        {
            EngineHost.Reset();
            PlayerPrefs.SetString("flag", "GB");
            var sprites = new[] { "XX", "US", "GB" }.Select(n => { var s = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), Vector2.zero); s.name = n; return s; }).ToArray();
            Dropdown flags = null, reticle = null;
            Scene("Lobby", s => Lobby.flagSprites = sprites, () =>
            {
                Dropdown Make(string n, string pref, bool reticlePref)
                {
                    var g = Go(n);
                    var d = g.Add<Dropdown>(x => x.captionImage = Go("Caption", g).Add<Image>(i => i.enabled = false));
                    g.Add<SetPref>(p => p.prefName = pref);
                    g.Add<DropdownFillOptions>().Set("readSpritesFromLobbySettings", true);
                    if (reticlePref) g.Add<SetReticlePref>();
                    return d;
                }
                flags = Make("flags", "flag", false);
                reticle = Make("reticle", "reticle", true);
            });
            EngineHost.Step();
            Assert.Equal(new[] { "XX", "US", "GB" }, flags.options.Select(o => o.text));
            Assert.Equal(2, flags.value);
            Assert.Equal("XX", PlayerPrefs.GetString("reticle"));   // nothing stored: the default is written
            reticle.GetComponent<SetPref>().Set(reticle.options[1].text);
            Assert.Same(sprites[1], GameData.s.preferredReticle);
            EngineHost.StepSeconds(1.1f);
            NoErrors();
        }
    }
}
