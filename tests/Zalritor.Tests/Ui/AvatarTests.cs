// UI-2 avatar editor in the garage: the stored config is shown part by part, and the editor's arrows change it.
using System.Linq;
using UnityEngine;
using Xunit;
using static Zalritor.Tests.Ui.K;

namespace Zalritor.Tests.Ui
{
    public class AvatarTests
    {
        /// <summary>
        /// The first field names the character. Then come pairs of element and material name:
        /// "hair", for example, is followed by "male_hair-1_blond".
        /// </summary>
        const string Config = "male|eyes|male_eyes_blue|face|male_face-2|hair|male_hair-1_blond|pants|male_pants-1_green|shoes|male_shoes-1_black|top|male_top-2_orange";

        // The parts prefab: a rig per character with a child per part, and a material per element name.
        static GameObject Fabs() => EngineHost.MakeAsset(() =>
        {
            var root = Go("allFabs");
            // Each element name splits on "_" into rig, part and colour. "male_hair-1_blond" gives
            // rig "male" and part "hair-1".
            var names = new CharacterElementHolder().content.Select(e => e.name).ToArray();
            root.Add<MaterialPack>(p => p.materials = names.Select(n => new Material(new Shader()) { name = n }).ToArray());
            foreach (var n in names)
            {
                var s = n.Split('_');
                // An existing rig is reused. A new one is created inactive, so only the stored
                // character's rig is shown.
                var rig = root.transform.Find(s[0])?.gameObject ?? Go(s[0], root, false);
                // Each part gets one child, even when several colours share it.
                if (rig.transform.Find(s[1]) == null) Go(s[1], rig).Art();
            }
            return root;
        });

        [Fact]
        public void UI_2_GarageAvatarShowsStoredConfigAndEditorChangesIt()
        {
            EngineHost.Reset();
            // The config is stored before the scene loads, because MTAvatar reads it from
            // PlayerPrefs.
            PlayerPrefs.SetString(MTAvatar.prefName, Config);
            MTAvatar av = null;
            var fabs = Fabs();
            Scene("Garage", null, () => av = Go("Avatar").Add<MTAvatar>(a => a.allFabs = fabs));
            EngineHost.Step();
            var male = av.transform.Find("allFabs(Clone)/male");
            Assert.True(male.gameObject.activeSelf);
            string[] on = { "eyes", "face-2", "hair-1", "pants-1", "top-2" };
            // Each part is active exactly when it is listed in on.
            foreach (Transform part in male) Assert.Equal(on.Contains(part.name), part.gameObject.activeSelf);
            Assert.Equal("male_hair-1_blond", male.Find("hair-1").GetComponent<Renderer>().sharedMaterial.name);
            Assert.Equal(Config, av.GetConfig());

            // The ">" button moves hair-1 from blond to the next material, orange, and saves the
            // change at once.
            av.Call("ChangeElement", "hair", true, null);   // the Hair ">" button
            Assert.Equal("male_hair-1_orange", male.Find("hair-1").GetComponent<Renderer>().sharedMaterial.name);
            Assert.Contains("|hair|male_hair-1_orange|", PlayerPrefs.GetString(MTAvatar.prefName));

            // Switching the character rewrites the stored config and swaps the visible rig from
            // male to female.
            av.Call("ChangeCharacter", true);               // the Character ">" button
            Assert.StartsWith("female|", PlayerPrefs.GetString(MTAvatar.prefName));
            Assert.False(male.gameObject.activeSelf);
            Assert.True(av.transform.Find("allFabs(Clone)/female").gameObject.activeSelf);
            NoErrors();
        }
    }
}
