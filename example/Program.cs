// The start: runs the game as a player meets it. Starts stubs/Server in-process on a free loopback port (or uses the
// server address given), points GameSettings.host at it, builds the Lobby, runs the frame loop in real time and takes
// typed commands from stdin as the player's hands, printing what the screen shows.
//   dotnet run --project example [serverUrl] [--round SECONDS] [--data DIR] [--player NAME]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zalritor.Server;

namespace Zalritor.Example
{
    static class Program
    {
        static readonly ConcurrentQueue<string> Typed = new ConcurrentQueue<string>();
        static TextWriter Out;
        static bool inputEnded, quit;

        static int Main(string[] args)
        {
            string url = null, dataDir = Path.Combine(Path.GetTempPath(), "zalritor-site"), player = null;
            double round = 480;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--round") round = double.Parse(args[++i], System.Globalization.CultureInfo.InvariantCulture);
                else if (args[i] == "--data") dataDir = args[++i];
                else if (args[i] == "--player") player = args[++i];
                else url = args[i].TrimEnd('/');
            }
            // Each player keeps their own PlayerPrefs (saved login, nickname, upgrades): one file per player name.
            player ??= url == null ? "1" : "2";
            Environment.SetEnvironmentVariable("ZALRITOR_PLAYERPREFS", Path.Combine(Path.GetTempPath(), $"zalritor-prefs-{player}.json"));
            Out = Console.Out;
            var log = Path.Combine(Path.GetTempPath(), $"zalritor-example-{Environment.ProcessId}.log");
            Console.SetOut(new StreamWriter(log) { AutoFlush = true }); // the game's own log (print, Debug.Log)
            Microsoft.AspNetCore.Builder.WebApplication server = null;
            if (url == null)
            {
                Directory.CreateDirectory(dataDir);
                (server, url) = ServerHost.Start(0, dataDir);
                Out.WriteLine($"server: {url}   (a second player: dotnet run --project example {url})");
            }
            else Out.WriteLine($"server: {url}");
            Out.WriteLine($"game log: {log}\ncommands: click NAME | type NAME TEXT | key KEY [SECONDS] | wait SECONDS | show | quit");

            // The project's layers (the game looks them up by name).
            string[] layers = { "Ground", "Vehicle", "Player", "Debri", "ForceField-on" };
            for (int i = 0; i < layers.Length; i++) EngineHost.SetLayerName(8 + i, layers[i]);
            Prefabs.Make(url, round);
            EngineHost.RegisterScene("Lobby", Lobby.Build);
            EngineHost.RegisterScene("Garage", Garage.Build);
            EngineHost.RegisterScene(Prefabs.MapName, Arena.Build);
            EngineHost.RegisterScene("Banned", Lobby.Banned);
            new Thread(ReadInput) { IsBackground = true }.Start();
            var hands = new GameObject("[Hands]");
            hands.AddComponent<Hands>();
            UnityEngine.Object.DontDestroyOnLoad(hands);
            EngineHost.SetMousePosition(new Vector3(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f)); // the pointer rests mid-screen: the gun aims there
            SceneManager.LoadScene("Lobby");
            Loop();
            EngineHost.Quit();
            server?.StopAsync().GetAwaiter().GetResult();
            return 0;
        }

        static void ReadInput()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) Typed.Enqueue(line);
            inputEnded = true;
        }

        // The frame loop: one frame per FrameDelta of real time; a command runs when the previous one is done.
        static void Loop()
        {
            var clock = Stopwatch.StartNew();
            long frame = 0, busyUntil = 0;
            Action release = null;
            string scene = null;
            while (!quit && !EngineHost.IsQuitting)
            {
                if (frame >= busyUntil)
                {
                    release?.Invoke();
                    release = null;
                    if (Typed.TryDequeue(out var line))
                    {
                        long frames = 0;
                        try { frames = Run(line.Trim(), ref release); }
                        catch (Exception e) { Out.WriteLine($"! {e.Message}"); }
                        busyUntil = frame + frames;
                        if (frames == 0) PrintChanges();
                    }
                    else if (inputEnded) break;
                }
                try { EngineHost.Step(1); }
                catch (Exception e) { Out.WriteLine($"! {e.GetType().Name}: {e.Message}"); }
                frame++;
                var now = SceneManager.GetActiveScene().name;
                if (now != scene) Out.WriteLine($"== scene {scene = now} ==");
                if (frame % 60 == 0) PrintChanges();
                Errors();
                var ahead = frame * EngineHost.FrameDelta - clock.Elapsed.TotalSeconds;
                if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
            PrintChanges();
        }

        // Runs one typed command; returns how many frames it takes (the next command waits for them).
        static long Run(string line, ref Action release)
        {
            if (line.Length == 0 || line.StartsWith("#")) return 0;
            Out.WriteLine($"> {line}");
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string cmd = parts[0].ToLowerInvariant(), arg = parts.Length > 1 ? parts[1] : "";
            switch (cmd)
            {
                // The pointer and the keyboard act inside the next frame, as the EventSystem's Update does.
                case "click":
                    var name = line.Substring(line.IndexOf(' ') + 1).Trim();
                    Hands.Next = () => { if (!Click(Find(name))) Fail("nothing to click there"); };
                    return 1;
                case "type":
                    string text = parts.Length > 2 ? parts[2] : "";
                    Hands.Next = () => { if (!EngineHost.TypeText(Find(arg), text)) Fail("not an active input field"); };
                    return 1;
                case "wait": return Frames(arg);
                case "key":
                    var keys = Keys(arg);
                    keys(true);
                    release = () => keys(false);
                    return Math.Max(1, Frames(parts.Length > 2 ? parts[2] : "0.1"));
                case "show": Print(last = Screen(), null); World(); return 0;
                case "quit": quit = true; return 0;
                default: return Fail("commands: click NAME | type NAME TEXT | key KEY [SECONDS] | wait SECONDS | show | quit");
            }
        }

        static long Fail(string why) { Out.WriteLine($"! {why}"); return 0; }

        static long Frames(string seconds) =>
            (long)Math.Round(double.Parse(seconds, System.Globalization.CultureInfo.InvariantCulture) / EngineHost.FrameDelta);

        // A key as the player's hand presses it, with the axis or button Unity's input manager derives from it.
        static Action<bool> Keys(string name)
        {
            var key = Enum.Parse<KeyCode>(name, true);
            (string axis, float dir) = key switch
            {
                KeyCode.UpArrow or KeyCode.W => ("Vertical", 1f),
                KeyCode.DownArrow or KeyCode.S => ("Vertical", -1f),
                KeyCode.LeftArrow or KeyCode.A => ("Horizontal", -1f),
                KeyCode.RightArrow or KeyCode.D => ("Horizontal", 1f),
                _ => (null, 0f)
            };
            string button = key switch { KeyCode.Space => "Jump", KeyCode.LeftShift => "Turbo", _ => null };
            return down =>
            {
                EngineHost.SetKey(key, down);
                if (axis != null) EngineHost.SetAxis(axis, down ? dir : 0);
                if (button != null) EngineHost.SetButton(button, down);
            };
        }

        // Clicks as the mouse would: UI handlers first; a 3D object with a collider gets OnMouseDown/Up.
        static bool Click(GameObject go)
        {
            if (go == null) return false;
            if (EngineHost.Click(go)) return true;
            if (go.GetComponent<Collider>() == null || !go.activeInHierarchy) return false;
            foreach (var m in new[] { "OnMouseDown", "OnMouseUp", "OnMouseUpAsButton" }) go.SendMessage(m, SendMessageOptions.DontRequireReceiver);
            return true;
        }

        // NAME is an object's name or the end of its path; failing that, the text it shows (a button's label).
        static GameObject Find(string name)
        {
            var all = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.activeInHierarchy).ToList();
            var hit = all.FirstOrDefault(t => t.name == name) ?? all.FirstOrDefault(t => PathOf(t).EndsWith("/" + name))
                ?? all.FirstOrDefault(t => t.GetComponent<Text>() is Text x && x.isActiveAndEnabled && x.text == name);
            if (hit == null) Out.WriteLine($"! no active object '{name}'");
            return hit?.gameObject;
        }

        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        // What the screen shows: the active UI texts and 3D texts, by path.
        static Dictionary<string, string> Screen()
        {
            var shown = new Dictionary<string, string>();
            void Add(Transform t, string text)
            {
                if (string.IsNullOrWhiteSpace(text)) return;
                var key = PathOf(t);
                for (int n = 2; shown.ContainsKey(key); n++) key = PathOf(t) + "#" + n;
                shown[key] = text.Replace("\n", " | ");
            }
            foreach (var t in UnityEngine.Object.FindObjectsOfType<Text>().Where(t => t.isActiveAndEnabled).OrderBy(t => PathOf(t.transform)))
                Add(t.transform, t.text);
            foreach (var t in UnityEngine.Object.FindObjectsOfType<TextMesh>().Where(t => t.gameObject.activeInHierarchy))
                Add(t.transform, t.text);
            return shown;
        }

        // Errors and exceptions the game logs are shown once each (first line); the log file has them in full.
        static readonly HashSet<string> seen = new HashSet<string>();
        static void Errors()
        {
            lock (EngineHost.Logs)
            {
                foreach (var l in EngineHost.Logs.Where(l => l.StartsWith("Error: ") || l.StartsWith("Exception: ")))
                {
                    var lines = l.Split('\n');
                    var brief = lines[0].Trim() + (lines.Length > 1 ? "  " + lines[1].Trim() : "");
                    if (seen.Add(brief)) Out.WriteLine("! " + brief);
                }
                EngineHost.Logs.Clear();
            }
        }

        // The world as the camera shows it, in words: each car (who drives it, team, where, heading) and each flag.
        static void World()
        {
            if (Game.s == null || !Game.s.isPlayLevel) return;
            static string At(Transform t) => $"({t.position.x:0}, {t.position.y:0}, {t.position.z:0})";
            foreach (var p in Game.s.getAllPlayers().Where(p => p && p.curEntity))
                Out.WriteLine($"  (world) {(p.isClient ? "you" : p.isBot ? "bot" : "player")} {p.nickname} [{p.teamName}] at {At(p.curEntity.tf)} heading {p.curEntity.tf.eulerAngles.y:0}°"
                    + (p.curEntity.flagAttached ? $" carrying flag-{p.curEntity.flagAttached.teamNameTxt}" : ""));
            foreach (var f in UnityEngine.Object.FindObjectsOfType<Flag>())
                Out.WriteLine($"  (world) flag-{f.teamNameTxt} at {At(f.tf)}{(f.attachedToBase ? " (at base)" : "")}");
        }

        static Dictionary<string, string> last = new Dictionary<string, string>();

        static void PrintChanges()
        {
            var now = Screen();
            Print(now, last);
            last = now;
        }

        static void Print(Dictionary<string, string> now, Dictionary<string, string> before)
        {
            foreach (var (k, v) in now)
                if (before == null || !before.TryGetValue(k, out var old) || old != v) Out.WriteLine($"  {k}: {v}");
        }
    }

    // The player's hands inside the frame loop: runs the pending click or typing in its Update.
    class Hands : MonoBehaviour
    {
        public static Action Next;
        void Update() { var a = Next; Next = null; a?.Invoke(); }
    }
}
