// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUISkin): plain, nothing is drawn and no button is ever pressed.
namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public partial class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
    }

    public partial class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(string name) { this.name = name; }
        public string name { get; set; } = "";
        public TextAnchor alignment { get; set; } = TextAnchor.UpperLeft;
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public static GUIStyle none => new GUIStyle();
    }

    public partial class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle("box");
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];

        // Like Unity: a missing style is logged and stands in as GUIStyle.none.
        public GUIStyle GetStyle(string styleName)
        {
            if (box != null && box.name == styleName) return box;
            foreach (var s in customStyles ?? new GUIStyle[0])
                if (s != null && s.name == styleName) return s;
            Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
            return GUIStyle.none;
        }
    }

    public partial class GUILayoutOption
    {
        internal readonly float m_Width;
        internal GUILayoutOption(float width) { m_Width = width; }
    }

    public static partial class GUI
    {
        static GUISkin s_Skin, s_Default;

        public static Color color { get; set; } = Color.white;

        // Setting null restores the default skin, as in Unity.
        public static GUISkin skin
        {
            get
            {
                if (s_Skin != null) return s_Skin;
                if (s_Default == null) { s_Default = ScriptableObject.CreateInstance<GUISkin>(); s_Default.name = "GameSkin"; }
                return s_Default;
            }
            set => s_Skin = value;
        }

        public static void DrawTexture(Rect position, Texture image) { }
        public static void Label(Rect position, string text, GUIStyle style) { }
    }

    public static partial class GUILayout
    {
        public static GUILayoutOption Width(float width) => new GUILayoutOption(width);
        public static void BeginArea(Rect screenRect) { }
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Box(string text, params GUILayoutOption[] options) { }
        /// <summary>
        /// Unity returns true on the frame the button is clicked.
        /// </summary>
        public static bool Button(string text, params GUILayoutOption[] options) => false;
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { }
    }
}
