// MODE fixture: builds the objects a map scene holds (camera, GameData, Game, GameManager, bases, flags) and a car.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zalritor.Tests.Mode
{
    static class ModeScene
    {
        public static void NoErrors() { if (Errors != "") throw new Exception(Errors); }
        public static string Errors => string.Join("\n", EngineHost.Logs.Where(l => l.StartsWith("Exception")).Select(l => l.Length > 900 ? l.Substring(0, 900) : l));

        public static T Add<T>(this GameObject g, Action<T> set = null) where T : Component
        {
            var c = g.GetComponent<T>() ?? g.AddComponent<T>();
            set?.Invoke(c);
            return c;
        }

        public static GameObject Go(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
        {
            var g = new GameObject(name);
            if (parent != null) g.transform.SetParent(parent.transform, false);
            g.transform.localPosition = new Vector3(x, y, z);
            return g;
        }

        public static T Set<T>(this T target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return target; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        // A car prefab: body, rigidbody, gun, wheels and the mgCar script with its empty inspector arrays.
        public static GameObject Car(string name)
        {
            {
                var car = Go(name);
                car.Add<Rigidbody>(r => r.mass = 1000);
                car.Add<BoxCollider>(c => c.size = new Vector3(2, 1, 4));
                var best = Go("BestShotPos", car, 0, 1, 0);
                var gun = Go("Gun", car, 0, 1.2f, 0);
                var fire = Go("FirePoint", gun, 0, 0, 2);
                gun.Add<mgGun>(g => g.firePoint = fire.transform);
                foreach (var (w, x, z) in new[] { ("WheelFL", -1f, 1.5f), ("WheelFR", 1f, 1.5f), ("WheelRL", -1f, -1.5f), ("WheelRR", 1f, -1.5f) })
                    Go(w, car, x, -0.3f, z).Add<WheelCollider>(c => c.radius = 0.5f);
                car.Add<mgCar>(m =>
                {
                    m.bestShotPosTF = best.transform;
                    m.enableIfClient = m.enableIfNotClient = m.activateOnInitObjs = m.deactivateOnDeathObjs = m.deactivateInWater = new GameObject[0];
                    m.enableCompsIfClient = new MonoBehaviour[0];
                    m.blastObjs = new GameObject[0];
                });
                car.Add<CarCam>(c => c.deathCam = new AnimationCurve());
                return car;
            }
        }

        public static GameSettings Settings()
        {
            var map = ScriptableObject.CreateInstance<MapInfo>();
            map.name = "Arena";
            var s = ScriptableObject.CreateInstance<GameSettings>();
            s.title = "Zalritor";
            s.maps = new[] { map };
            s.carPrefabs = new[] { Car("Car1"), Car("Car2") };
            s.carLevelOrder = new[] { 1, 2 };
            s.reqLevelCars = s.reqRankCars = new[] { 0, 0 };
            return s;
        }

        // The map scene: camera, GameData, Game (mode), bases with flags, FlagManager, GameManager with its scene view.
        // Built as a scene: messages wait until it is loaded, then the roots wake in the order they were made.
        public static Game Build(PlayMode mode, ArenaMode arena = ArenaMode.CaptureTheFlag, Action<GameObject> extra = null, bool single = false)
        {
            Game.isSinglePlayer = false; Game.netOff = false; Game.inEditorTestMapMode = false; Game.rankCount = 0;
            var settings = EngineHost.MakeAsset(Settings);
            EngineHost.RegisterScene("ModeMap", () => Scene(mode, arena, extra, single, settings));
            UnityEngine.SceneManagement.SceneManager.LoadScene("ModeMap");
            EngineHost.Step();
            return Game.s;
        }

        static void Scene(PlayMode mode, ArenaMode arena, Action<GameObject> extra, bool single, GameSettings settings)
        {
            var cam = Go("Main Camera");
            cam.tag = "MainCamera";
            cam.Add<Camera>();
            Go("GameData").Add<GameData>(d => { d.settings = settings; d.choices = new Choices(); });
            var game = Go("Game");
            game.Add<Game>(g => { g.isPlayLevel = true; g.assignPlayMode = mode; g.assignArenaMode = arena; });
            Go("FlagManager").Add<FlagManager>();
            foreach (var (team, z) in new[] { (TeamName.Red, -100f), (TeamName.Blue, 100f) })
            {
                string t = team.ToString().ToLower();
                var b = Go("BaseTeam-" + t, null, 0, 0, z);
                var spawn = Go("spawnPos", b, 0, 1, z < 0 ? 20 : -20);
                var trig = Go("baseTrig-" + t, b, 0, 2, 0);
                trig.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(12, 4, 12); });
                b.Add<Base>(x => { x.teamName = team; x.spawnTF = spawn.transform; x.triggerObj = trig; });
                var flag = Go("flag-" + t, b, 0, 1, 0);
                flag.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(2, 4, 2); });
                Go("Trail", flag);
                var cloth = Go("Cloth", flag).Add<MeshRenderer>();
                flag.Add<Flag>(f => { f.teamName = team; f.icon = Go("Icon", flag); }).Set("clothRenderer", cloth);
            }
            Canvas();
            extra?.Invoke(game);
            game.Add<GameManager>(m => { m.mapManagers = new GameObject[0]; m.cam = cam.GetComponent<Camera>(); });
            game.Add<PhotonView>(v => v.viewID = 1);
            if (!single) return;
            Object.Instantiate(settings.carPrefabs[0]).transform.position = new Vector3(0, 1, 0);
            game.GetComponent<Game>().editorTestPlayerObj = Go("TestPlayer");
        }

        // The in-game canvas: a child for each of CanvasGame's object, text, button and rect fields (the HUD's parts).
        static void Canvas()
        {
            var c = Go("CanvasGame").Add<CanvasGame>();
            foreach (var f in typeof(CanvasGame).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                var part = Go(f.Name, c.gameObject);
                if (f.FieldType == typeof(GameObject)) f.SetValue(c, part);
                else if (f.FieldType == typeof(UnityEngine.UI.Text) || f.FieldType == typeof(UnityEngine.UI.Button) || f.FieldType == typeof(RectTransform))
                    f.SetValue(c, part.AddComponent(f.FieldType));
            }
            var side = c.gameObject.Add<PlayerInfoSidebarPanel>();
            side.panelRedTeam = Go("panelRedTeam", c.gameObject).transform;
            side.panelBlueTeam = Go("panelBlueTeam", c.gameObject).transform;
            for (int i = 1; i <= 5; i++) { Go("red" + i, side.panelRedTeam.gameObject).Add<UnityEngine.UI.Text>(); Go("blue" + i, side.panelBlueTeam.gameObject).Add<UnityEngine.UI.Text>(); }
            Go("Tools").Add<InputManager>();
        }

        // Single player on the test map (FLOW-20): the scene's car becomes the client's entity.
        public static Player SinglePlayer(PlayMode mode, ArenaMode arena = ArenaMode.CaptureTheFlag, Action<GameObject> extra = null)
        {
            var g = Build(mode, arena, extra, true);
            EngineHost.Step(2);
            return g.client;
        }
    }
}
