// Stand-in for the Unity player loop: the host's part (scenes, resources, frame stepping, input) plus the engine's bookkeeping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal static readonly List<GameObject> gos = new();
        internal static readonly List<MonoBehaviour> mbs = new();
        internal static readonly List<ScriptableObject> sos = new();
        internal static readonly List<Coroutine> cos = new();
        internal static readonly List<Inv> invokes = new();
        internal static readonly List<(Object obj, double at)> pendingDestroy = new();
        static readonly Queue<MonoBehaviour> starts = new();
        static readonly List<(string name, Action build)> scenes = new();
        static readonly Dictionary<string, (Func<Object> make, Object made)> resources = new();
        static readonly List<ScriptableObject> newAssetSOs = new();
        internal static int building, makingAsset;
        static bool inFrame;
        static int pendingLoad = -1;
        internal static SceneManagement.Scene active = new SceneManagement.Scene("", -1);
        internal class Inv { public MonoBehaviour mb; public string name; public double at; public float rate; }

        public static readonly List<string> Logs = new();
        public static readonly List<string> OpenedUrls = new();
        // A hosts file: an outside web host the code names -> the base URL that answers for it on this machine.
        public static readonly Dictionary<string, string> Hosts = new();
        public static bool Quiet = Environment.GetEnvironmentVariable("ZALRITOR_QUIET") == "1";
        public static float FrameDelta { get; set; } = 1f / 60f;
        public static bool IsQuitting { get; private set; }
        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static string ProductName { get; set; } = "Zalritor";
        public static string AbsoluteURL { get; set; } = "";
        public static Resolution[] Resolutions { get; set; }   // the display's modes for Screen.resolutions (null: 800x600, 1280x720, 1920x1080)

        internal static event Action<float> PhysicsStep;
        internal static event Action FrameEnd;
        internal static IEnumerable<T> All<T>() where T : Component =>
            gos.ToArray().Where(g => !g.destroyed).SelectMany(g => g.comps.ToArray()).OfType<T>().Where(c => !c.destroyed);

        // ---- host API ----
        public static void Reset()
        {
            foreach (var g in gos) { g.destroyed = true; foreach (var c in g.comps) c.destroyed = true; }
            foreach (var s in sos) s.destroyed = true;
            foreach (var k in resources.Keys.ToList()) { var r = resources[k]; if (r.make != null) resources[k] = (r.make, null); }
            gos.Clear(); mbs.Clear(); sos.Clear(); cos.Clear(); invokes.Clear(); pendingDestroy.Clear(); starts.Clear();
            // The generator restarts from seed 1 on every reset, so runs repeat, whereas Unity
            // seeds UnityEngine.Random with a different value each time the player starts.
            Random.rng = new System.Random(1);
            ResetPhysics();
            building = makingAsset = 0; inFrame = false; pendingLoad = -1; active = new SceneManagement.Scene("", -1);
            Time._time = Time._fixedTime = Time._levelLoadTime = Time._unscaled = 0; Time._delta = Time._unscaledDelta = 0;
            Time.inFixed = false; Time.frameCount = 0; Time.timeScale = 1f; Time.fixedDeltaTime = 0.02f; FrameDelta = 1f / 60f;
            Input.keys.Clear(); Input.prevKeys.Clear(); Input.axes.Clear(); Input.buttons.Clear(); Input.mouse = Vector3.zero;
            Screen.SetResolution(1280, 720, false); Resolutions = null; Cursor.lockState = CursorLockMode.None; Cursor.visible = true; Application.targetFrameRate = -1;
            IsQuitting = false; Logs.Clear(); OpenedUrls.Clear();
            PlayerPrefs.Clear();
        }
        public static void ResetAll()
        {
            Reset(); scenes.Clear(); resources.Clear(); LayerMask.ResetNames();
            Platform = RuntimePlatform.LinuxPlayer; AbsoluteURL = ""; ProductName = "Zalritor";
        }
        public static void RegisterScene(string name, Action build)
        {
            int i = scenes.FindIndex(s => s.name == name);
            if (i >= 0) scenes[i] = (name, build); else scenes.Add((name, build));
        }
        public static void RegisterResource(string path, Func<Object> make) => resources[path] = (make, null);
        public static void RegisterResource(string path, Object asset) { if (asset is GameObject g) MarkAsset(g); resources[path] = (null, asset); }
        public static void SetLayerName(int layer, string name) => LayerMask.names[layer] = name;
        // Builds objects as assets (prefabs): not in the scene, no messages; ScriptableObjects get Awake/OnEnable once built.
        public static T MakeAsset<T>(Func<T> make) where T : Object
        {
            makingAsset++;
            T r;
            try { r = make(); } finally { makingAsset--; }
            if (makingAsset == 0) { var l = newAssetSOs.ToList(); newAssetSOs.Clear(); foreach (var s in l) EnableSO(s); }
            return r;
        }
        public static void SetKey(KeyCode key, bool down) { if (down) Input.keys.Add(key); else Input.keys.Remove(key); }
        public static void SetAxis(string name, float value) => Input.axes[name] = value;
        public static void SetButton(string name, bool down) { if (down) Input.buttons.Add(name); else Input.buttons.Remove(name); }
        public static void SetMousePosition(Vector3 p) => Input.mouse = p;
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void StepSeconds(float seconds) => Step(Math.Max(1, (int)Math.Ceiling(seconds / FrameDelta - 1e-4)));
        public static void Quit()
        {
            if (IsQuitting) return;
            IsQuitting = true;
            // Only OnApplicationQuit is sent here, and every object stays alive afterwards,
            // whereas Unity goes on to disable and destroy its objects as the player shuts down.
            foreach (var mb in mbs.ToArray()) if (!mb.destroyed) Call(mb, "OnApplicationQuit");
        }

        public static void Step(int frames = 1)
        {
            for (int f = 0; f < frames; f++)
            {
                inFrame = true;
                try { Frame(); } finally { inFrame = false; Time.inFixed = false; }
                if (pendingLoad >= 0) { int i = pendingLoad; pendingLoad = -1; DoLoad(i); }
            }
        }

        static void Frame()
        {
            Time.frameCount++;
            Time._unscaledDelta = FrameDelta; Time._unscaled += FrameDelta;
            // Every frame lasts exactly FrameDelta of unscaled time, whereas Unity measures the
            // real time between frames and clamps deltaTime to Time.maximumDeltaTime.
            Time._delta = FrameDelta * Time.timeScale; Time._time += Time._delta;
            RunStarts();
            // Fixed steps repeat until fixed time catches up with scaled time, with 1e-7 of slack
            // for float error. Unlike Unity there is no maximumDeltaTime cap, so a large
            // FrameDelta or timeScale runs every missed step inside one frame.
            while (Time.fixedDeltaTime > 0 && Time._fixedTime + Time.fixedDeltaTime <= Time._time + 1e-7)
            {
                Time._fixedTime += Time.fixedDeltaTime;
                Time.inFixed = true;
                RunStarts();
                Send("FixedUpdate");
                PhysicsStep?.Invoke(Time.fixedDeltaTime);
                Time.inFixed = false;
            }
            RunStarts();
            Send("Update");
            foreach (var c in cos.ToArray())
                if (!c.done && (c.wait == null ? Time.frameCount >= c.frame : c.wait is WaitForSeconds ? Time._time >= c.until - 1e-7 :
                    c.wait is Coroutine w && w.done)) Advance(c);
            foreach (var i in invokes.ToArray())
            {
                if (i.at > Time._time + 1e-7 || !invokes.Contains(i)) continue;
                if (i.rate > 0) i.at += i.rate; else invokes.Remove(i);
                if (!i.mb.destroyed) Call(i.mb, i.name);
            }
            Send("LateUpdate");
            FrameEnd?.Invoke();
            Application.BeforeRender();
            foreach (var c in cos.ToArray()) if (!c.done && c.wait is WaitForEndOfFrame) Advance(c);
            foreach (var d in pendingDestroy.ToArray())
                if (d.at <= Time._time + 1e-7) { pendingDestroy.Remove(d); DestroyNow(d.obj); }
            Input.prevKeys.Clear(); Input.prevKeys.UnionWith(Input.keys);
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> msgCache = new();
        internal static MethodInfo Msg(Type t, string name)
        {
            if (msgCache.TryGetValue((t, name), out var m)) return m;
            for (var x = t; m == null && x != null && x != typeof(MonoBehaviour) && x != typeof(ScriptableObject); x = x.BaseType)
                m = x.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return msgCache[(t, name)] = m;
        }
        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }
        internal static object Call(Object target, string name) { var m = Msg(target.GetType(), name); return m == null ? null : Invoke(target, m, null); }
        static void Send(string name)
        {
            foreach (var mb in mbs.ToArray()) if (mb.on && mb.started && !mb.destroyed) Call(mb, name);
        }
        static void RunStarts()
        {
            while (starts.Count > 0)
            {
                var mb = starts.Dequeue(); mb.startQueued = false;
                if (mb.destroyed || mb.started) continue;
                if (!mb.on) continue;
                mb.started = true;
                if (Call(mb, "Start") is IEnumerator e) StartCo(mb, e, "Start");
            }
        }
        internal static void Refresh(MonoBehaviour mb)
        {
            if (mb.destroyed || mb.go == null || mb.go.asset || building > 0) return;
            bool act = mb.go.activeInHierarchy;
            if (act && !mb.awoken) { mb.awoken = true; Call(mb, "Awake"); }
            bool want = mb.go.activeInHierarchy && mb._enabled && !mb.destroyed;
            if (want && !mb.on)
            {
                mb.on = true; Call(mb, "OnEnable");
                if (!mb.started && !mb.startQueued) { mb.startQueued = true; starts.Enqueue(mb); }
            }
            else if (!want && mb.on) { mb.on = false; Call(mb, "OnDisable"); }
            if (!mb.go.activeInHierarchy) foreach (var c in cos.Where(c => c.owner == mb).ToList()) StopCo(c);
        }
        internal static void RefreshTree(GameObject g)
        {
            if (building > 0 || g.asset) return;
            foreach (var mb in g.comps.OfType<MonoBehaviour>().ToArray()) Refresh(mb);
            foreach (var k in g.transform.kids.ToArray()) RefreshTree(k.go);
        }
        static void EnableSO(ScriptableObject so)
        {
            if (so.destroyed || so.on) return;
            if (!so.awoken) { so.awoken = true; Call(so, "Awake"); }
            so.on = true; Call(so, "OnEnable");
        }

        // ---- objects ----
        internal static void AddGO(GameObject g) { if (makingAsset > 0) g.asset = true; else gos.Add(g); }
        internal static void AddSO(ScriptableObject so) { sos.Add(so); if (makingAsset > 0) newAssetSOs.Add(so); else EnableSO(so); }
        internal static void Attach(GameObject g, Component c, bool refresh)
        {
            c.go = g; g.comps.Add(c);
            if (c is MonoBehaviour mb) { InitSerialized(mb, 0); if (!g.asset) mbs.Add(mb); if (refresh) Refresh(mb); }
        }
        internal static Component ReplaceTransform(GameObject g, Type type)
        {
            var old = g.transform;
            if (old.GetType() == type) return old;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.go = g; t.lp = old.lp; t.lr = old.lr; t.ls = old.ls; t._parent = old._parent; t.kids.AddRange(old.kids);
            foreach (var k in t.kids) k._parent = t;
            if (old._parent != null) old._parent.kids[old._parent.kids.IndexOf(old)] = t;
            g.comps[0] = t; g.transform = t; old.destroyed = true;
            return t;
        }
        static void MarkAsset(GameObject g)
        {
            g.asset = true; gos.Remove(g);
            foreach (var c in g.comps) if (c is MonoBehaviour mb) mbs.Remove(mb);
            foreach (var k in g.transform.kids) MarkAsset(k.go);
        }
        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object))
                foreach (var s in sos.ToArray()) if (!s.destroyed && type.IsInstanceOfType(s)) yield return s;
            foreach (var g in gos.ToArray())
            {
                if (g.destroyed || !(includeInactive || g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) yield return g;
                foreach (var c in g.comps.ToArray()) if (!c.destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            switch (o)
            {
                case GameObject g:
                    var tree = new List<GameObject>(); Collect(g, tree);
                    var bs = tree.SelectMany(x => x.comps.OfType<MonoBehaviour>()).ToList();
                    foreach (var mb in bs) if (mb.on) { mb.on = false; Call(mb, "OnDisable"); }
                    foreach (var mb in bs) if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
                    foreach (var x in tree) { foreach (var c in x.comps) Kill(c); x.destroyed = true; gos.Remove(x); }
                    g.transform._parent?.kids.Remove(g.transform);
                    break;
                case Transform:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); break;
                case Component c:
                    if (c is MonoBehaviour m) { if (m.on) { m.on = false; Call(m, "OnDisable"); } if (m.awoken) Call(m, "OnDestroy"); }
                    Kill(c); c.go?.comps.Remove(c); break;
                case ScriptableObject so:
                    if (so.on) { so.on = false; Call(so, "OnDisable"); }
                    if (so.awoken) Call(so, "OnDestroy");
                    so.destroyed = true; sos.Remove(so); break;
                default: o.destroyed = true; break;
            }
        }
        static void Collect(GameObject g, List<GameObject> into) { into.Add(g); foreach (var k in g.transform.kids) Collect(k.go, into); }
        static void Kill(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb) { mbs.Remove(mb); invokes.RemoveAll(i => i.mb == (object)mb); foreach (var co in cos.Where(x => x.owner == mb).ToList()) StopCo(co); }
        }

        // ---- coroutines ----
        internal static Coroutine StartCo(MonoBehaviour mb, IEnumerator e, string method)
        {
            if (e == null) return null;
            if (!mb.go.activeInHierarchy) { Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!"); return null; }
            var c = new Coroutine { owner = mb, method = method };
            c.stack.Push(e); cos.Add(c);
            Advance(c);
            return c;
        }
        internal static void StopCo(Coroutine c) { c.done = true; cos.Remove(c); }
        static void Advance(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0)
                {
                    StopCo(c);
                    foreach (var w in cos.Where(x => x.wait == c).ToList()) Advance(w);
                    return;
                }
                var e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); StopCo(c); return; }
                if (c.done) return;
                if (!more) { c.stack.Pop(); continue; }
                var y = e.Current;
                c.wait = null; c.frame = Time.frameCount + 1;
                switch (y)
                {
                    case IEnumerator inner: c.stack.Push(inner); continue;
                    case Coroutine w when w.done: continue;
                    case WaitForSeconds s: c.wait = s; c.until = Time._time + s.seconds; return;
                    case Coroutine or WaitForEndOfFrame: c.wait = y; return;
                    // Any other yielded value, WaitForFixedUpdate included, resumes on the next
                    // frame after Update, whereas Unity resumes WaitForFixedUpdate right after the
                    // next physics step.
                    default: return;
                }
            }
        }

        // ---- scenes and resources ----
        internal static SceneManagement.Scene SceneAt(int i) => new SceneManagement.Scene(i >= 0 && i < scenes.Count ? scenes[i].name : "", i >= 0 && i < scenes.Count ? i : -1);
        internal static int SceneIndex(string name) => scenes.FindIndex(s => s.name == name);
        internal static void RequestLoad(int index, string label)
        {
            if (index < 0 || index >= scenes.Count) { Debug.LogError("Scene '" + label + "' couldn't be loaded because it has not been added to the build settings."); return; }
            if (inFrame) pendingLoad = index; else DoLoad(index);
        }
        static void DoLoad(int index)
        {
            foreach (var g in gos.Where(g => g.transform._parent == null && !g.ddol).ToList()) DestroyNow(g);
            active = SceneAt(index);
            Time._levelLoadTime = Time._time;
            building++;
            try { scenes[index].build?.Invoke(); }
            finally { building--; }
            if (building == 0) foreach (var g in gos.Where(g => g.transform._parent == null).ToList()) RefreshTree(g);
        }
        internal static Object LoadResource(string path, Type type)
        {
            if (!resources.TryGetValue(path, out var r)) return null;
            if (!r.made && r.make != null) { r.made = MakeAsset(r.make); resources[path] = r; }
            return r.made && type.IsInstanceOfType(r.made) ? r.made : null;
        }
    }
}
