// Stand-in for UnityEngine Time, Debug, Application, Screen, Cursor, Input, LayerMask and their enums (state held by EngineHost).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine
{
    public static partial class Time
    {
        internal static double _time, _fixedTime, _levelLoadTime;
        internal static float _delta, _unscaledDelta;
        internal static double _unscaled;
        internal static bool inFixed;
        public static float time => (float)(inFixed ? _fixedTime : _time);
        public static float deltaTime => inFixed ? fixedDeltaTime : _delta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static float unscaledDeltaTime => _unscaledDelta;
        public static float unscaledTime => (float)_unscaled;
        public static double unscaledTimeAsDouble => _unscaled;
        /// <summary>
        /// This is the same host-advanced clock as unscaledTime, not the real elapsed time that
        /// Unity reports.
        /// </summary>
        public static float realtimeSinceStartup => (float)_unscaled;
        public static float timeSinceLevelLoad => (float)((inFixed ? _fixedTime : _time) - _levelLoadTime);
        public static int frameCount { get; internal set; }
    }

    public static partial class Debug
    {
        static void Put(string kind, object m)
        {
            string s = kind + (m == null ? "Null" : m.ToString());
            lock (EngineHost.Logs) EngineHost.Logs.Add(s);
            if (!EngineHost.Quiet) Console.WriteLine(s);
        }
        public static void Log(object message) => Put("", message);
        public static void LogWarning(object message) => Put("Warning: ", message);
        public static void LogError(object message) => Put("Error: ", message);
        public static void LogException(Exception e) => Put("Exception: ", e);
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public static partial class Application
    {
        /// <summary>
        /// Both are fixed values, whereas Unity reports isEditor as true inside the Editor.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static string productName => EngineHost.ProductName;
        public static RuntimePlatform platform => EngineHost.Platform;
        public static string absoluteURL => EngineHost.AbsoluteURL;
        public static int targetFrameRate { get; set; } = -1;
        public static string persistentDataPath => Dir("persistent");
        public static string streamingAssetsPath => Dir("StreamingAssets");
        /// <summary>
        /// These folders sit under the system temp directory and are created on every read, unlike
        /// Unity's per-platform application data paths.
        /// </summary>
        static string Dir(string n) { string d = Path.Combine(Path.GetTempPath(), "zalritor", n); Directory.CreateDirectory(d); return d; }
        public static int loadedLevel => SceneManagement.SceneManager.GetActiveScene().buildIndex;
        public static string loadedLevelName => SceneManagement.SceneManager.GetActiveScene().name;
        public static event UnityAction onBeforeRender;
        internal static void BeforeRender() => onBeforeRender?.Invoke();
        /// <summary>
        /// This only records the URL in EngineHost.OpenedUrls, whereas Unity opens it in the system
        /// browser.
        /// </summary>
        public static void OpenURL(string url) => EngineHost.OpenedUrls.Add(url);
        public static void Quit() => EngineHost.Quit();
    }

    public partial struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static partial class Screen
    {
        public static int width { get; internal set; } = 1280;
        public static int height { get; internal set; } = 720;
        public static bool fullScreen { get; set; }
        public static Resolution[] resolutions => EngineHost.Resolutions ?? new[] { R(800, 600), R(1280, 720), R(1920, 1080) };
        public static Resolution currentResolution => R(width, height);
        static Resolution R(int w, int h) => new Resolution { width = w, height = h, refreshRate = 60 };
        /// <summary>
        /// The change takes effect at once, while Unity applies a resolution change only when the
        /// current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public enum CursorLockMode { None, Locked, Confined }
    public enum CursorMode { Auto, ForceSoftware }

    public static partial class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
        /// <summary>
        /// The body is empty, so the cursor image never changes, unlike in Unity.
        /// </summary>
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        BackQuote = 96, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2
    }

    public static partial class Input
    {
        internal static readonly HashSet<KeyCode> keys = new(), prevKeys = new();
        internal static readonly Dictionary<string, float> axes = new();
        internal static readonly HashSet<string> buttons = new();
        internal static Vector3 mouse;
        public static Vector3 mousePosition => mouse;
        public static bool anyKey => keys.Count > 0;
        public static bool anyKeyDown { get { foreach (var k in keys) if (!prevKeys.Contains(k)) return true; return false; } }
        public static bool GetKey(KeyCode k) => keys.Contains(k);
        public static bool GetKeyDown(KeyCode k) => keys.Contains(k) && !prevKeys.Contains(k);
        public static bool GetKeyUp(KeyCode k) => !keys.Contains(k) && prevKeys.Contains(k);
        public static bool GetKeyDown(string name) => GetKeyDown(KeyFromName(name));
        internal static KeyCode KeyFromName(string name)
        {
            string n = name.Replace(" ", "");
            if (n.Length == 1 && char.IsDigit(n[0])) n = "Alpha" + n;
            if (n.Equals("enter", StringComparison.OrdinalIgnoreCase)) n = "Return";
            if (n == "`") n = "BackQuote";
            if (!Enum.TryParse(n, true, out KeyCode k) || int.TryParse(n, out _)) throw new ArgumentException("Input Key named: " + name + " is unknown");
            return k;
        }
        // Axes the host did not set follow the default input manager's keys (Horizontal: A/D and arrows, Vertical: S/W and arrows).
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v
            : name == "Horizontal" ? Keys(KeyCode.D, KeyCode.RightArrow) - Keys(KeyCode.A, KeyCode.LeftArrow)
            : name == "Vertical" ? Keys(KeyCode.W, KeyCode.UpArrow) - Keys(KeyCode.S, KeyCode.DownArrow) : 0f;
        /// <summary>
        /// Keys move an axis straight to -1, 0 or 1, without the sensitivity and gravity smoothing
        /// that Unity applies in GetAxis.
        /// </summary>
        static float Keys(KeyCode a, KeyCode b) => keys.Contains(a) || keys.Contains(b) ? 1f : 0f;
        public static float GetAxisRaw(string name) { float v = GetAxis(name); return v > 0 ? 1f : v < 0 ? -1f : 0f; }
        public static bool GetButton(string name) => buttons.Contains(name) || name == "Jump" && keys.Contains(KeyCode.Space);
        public static bool GetMouseButton(int b) => GetKey(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => GetKeyDown(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonUp(int b) => GetKeyUp(KeyCode.Mouse0 + b);
    }

    public partial struct LayerMask
    {
        internal static readonly string[] names = new string[32];
        static LayerMask() => ResetNames();
        internal static void ResetNames() { Array.Clear(names); names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI"; }
        int m;
        public int value { get => m; set => m = value; }
        public static implicit operator int(LayerMask l) => l.m;
        public static implicit operator LayerMask(int i) => new LayerMask { m = i };
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
    }

    public enum Space { World, Self }
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
    [Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
}
