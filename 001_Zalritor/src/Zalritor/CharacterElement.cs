/*
 * Avatar parts. An element is named "<character>_<part>[-<n>][_<colour>]" (e.g. "male_hair-1_blond"):
 * the part is the child object MTAvatar shows, and the whole name is the material it gets. Its bundle
 * is "<character>_<part>", from which MTAvatar sorts elements by character and block ("hair").
 * CharacterElementHolder lists every element the game's avatar presets are made of.
 */
using System.Collections.Generic;

namespace Zalritor
{
    [System.Serializable]
    public class CharacterElement
    {
        public string name;
        public string bundleName;

        public CharacterElement(string name)
        {
            this.name = name;
            string[] parts = name.Split('_');
            bundleName = parts.Length > 1 ? parts[0] + "_" + parts[1] : name;
        }

        public override string ToString() => name;
    }

    public class CharacterElementHolder
    {
        static readonly string[] catalogue = {
            "male_eyes_blue male_eyes_brown male_eyes_green male_face-1 male_face-2",
            "male_hair-1_blond male_hair-1_orange male_hair-2_blond",
            "male_pants-1_blue male_pants-1_green male_pants-2_blue male_pants-2_purple male_shoes-1_black male_shoes-2_red",
            "male_top-1_blue male_top-1_pink male_top-2_gray male_top-2_orange",
            "female_eyes_brown female_eyes_green female_face-1 female_face-2",
            "female_hair-1_brown female_hair-1_red female_hair-2_cyan",
            "female_pants-1_dark female_pants-1_green female_pants-2_black female_pants-2_orange",
            "female_shoes-1_blue female_shoes-1_yellow female_shoes-2_blue female_shoes-2_yellow",
            "female_top-1_blue female_top-1_pink female_top-2_green female_top-2_orange",
        };

        public readonly List<CharacterElement> content = new List<CharacterElement>();

        public CharacterElementHolder()
        {
            foreach (string line in catalogue)
                foreach (string name in line.Split(' '))
                    content.Add(new CharacterElement(name));
        }
    }
}
