// UI-7 sprite dropdowns: options from the lobby settings or an icon folder, the stored choice selected, the reticle choice applied.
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
            var sprites = new[] { "XX", "US", "GB" }.Select(n => { var s = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), Vector2.zero); s.name = n; return s; }).Append(null).ToArray();
            // An icon folder with a 16x16 and a 64x64 PNG (the header is all the engine stand-in reads).
            string dir = "icons-" + System.Guid.NewGuid().ToString("N"), path = System.IO.Path.Combine(Application.persistentDataPath, dir);
            System.IO.Directory.CreateDirectory(path);
            foreach (byte n in new byte[] { 16, 64 })
                System.IO.File.WriteAllBytes(System.IO.Path.Combine(path, n + ".png"), new byte[] { 0x89, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, n, 0, 0, 0, n });
            Dropdown flags = null, reticle = null, icons = null;
            Scene("Lobby", s => Lobby.flagSprites = sprites, () =>
            {
                Dropdown Make(string n, string pref, bool reticlePref, string folder = null)
                {
                    var g = Go(n);
                    var d = g.Add<Dropdown>(x => x.captionImage = Go("Caption", g).Add<Image>(i => i.enabled = false));
                    g.Add<SetPref>(p => p.prefName = pref);
                    var f = g.Add<DropdownFillOptions>().Set("readSpritesFromLobbySettings", folder == null);
                    if (folder != null) f.Set("readSpritesFromPersistentPlayerDataDir", folder);
                    if (reticlePref) g.Add<SetReticlePref>();
                    return d;
                }
                flags = Make("flags", "flag", false);
                reticle = Make("reticle", "reticle", true);
                icons = Make("icons", "icon", false, dir);
                Make("none", "none", false, "");   // no sprite source at all: no options
            });
            EngineHost.Step();
            Assert.Equal(new[] { "XX", "US", "GB", "" }, flags.options.Select(o => o.text));   // a missing sprite gives an empty option
            Assert.Equal(new[] { 16f, 64f }, icons.options.Select(o => ((Rect)o.image.Get("m_Rect")).width).OrderBy(w => w));
            System.IO.Directory.Delete(path, true);
            Assert.Equal(2, flags.value);
            Assert.Equal("XX", PlayerPrefs.GetString("reticle"));   // nothing stored: the default is written
            reticle.GetComponent<SetPref>().Set(reticle.options[1].text);
            Assert.Same(sprites[1], GameData.s.preferredReticle);
            EngineHost.StepSeconds(1.1f);
            NoErrors();
        }
    }
}
