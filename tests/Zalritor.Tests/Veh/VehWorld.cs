// VEH fixture: the objects a map scene holds for driving (camera, GameData, Game, HUD, input, ground) and a car
// prefab the client's Player spawns through GameSettings.carPrefabs, as a round does.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor.Tests.Veh
{
    static class VehWorld
    {
        public const int GroundLayer = 8;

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

        // Exceptions the engine caught in Unity messages (Unity logs them and goes on).
        public static string Errors() => string.Join("\n", EngineHost.Logs.FindAll(l => l.Contains("Exception")));

        // A team base at z with its spawn point and aircraft carrier (the jets' runway).
        public static void Bases()
        {
            foreach (var (team, z) in new[] { (TeamName.Red, -400f), (TeamName.Blue, 400f) })
            {
                var b = Go("BaseTeam-" + team.ToString().ToLower(), null, 0, 0, z);
                Go("spawnPos", b, 0, 5, 0);
                Go("Carrier", b).Add<AircraftCarrier>(c => c.teamName = team);
                b.Add<Base>(x => x.teamName = team);
            }
        }

        public static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

        public static object Get(object o, string field) => Field(o.GetType(), field).GetValue(o);
        public static void Set(object o, string field, object v) => Field(o.GetType(), field).SetValue(o, v);
        static FieldInfo Field(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(name);
        }

        // The map scene "VehMap" (loaded by name): camera, GameData (its MapInfo), Game (play level), HUD canvas, input
        // and a ground box (top at y=0); then the round is in Battle, the state in which PlayerEntity counts a car alive.
        public static Game Scene(Action<GameSettings> settings = null, Action build = null)
        {
            EngineHost.SetLayerName(GroundLayer, "Ground");
            EngineHost.RegisterScene("VehMap", () =>
            {
                var cam = Go("Main Camera", null, 0, 10, -30);
                cam.tag = "MainCamera";
                cam.Add<Camera>();
                var s = ScriptableObject.CreateInstance<GameSettings>();
                s.title = "Zalritor";
                var map = ScriptableObject.CreateInstance<MapInfo>();
                map.name = "VehMap";
                s.maps = new[] { map };
                settings?.Invoke(s);
                Go("GameData").Add<GameData>(d => { d.settings = s; d.choices = new Choices(); });
                Go("Game").Add<Game>(g => g.isPlayLevel = true);
                var canvas = Go("CanvasGame");
                canvas.Add<PlayerInfoSidebarPanel>(p => { p.panelRedTeam = Go("panelRedTeam", canvas).transform; p.panelBlueTeam = Go("panelBlueTeam", canvas).transform; });
                canvas.Add<CanvasGame>(c =>
                {
                    c.healthBar = Go("healthBar", canvas);
                    c.healthRect = Go("health", c.healthBar).Add<RectTransform>();
                    c.centeredReticle = Go("centeredReticle", canvas);
                    c.tInfoCenter = Go("tInfoCenter", canvas).Add<Text>();
                    c.txtAltitude = Go("txtAltitude", canvas).Add<Text>();
                    c.bFullscreen = Go("bFullscreen", canvas).Add<Button>();
                });
                var tools = Go("Tools");
                tools.Add<Framerate>();
                tools.Add<InputManager>();
                // Stands by: its Start waits on a GameManager this scene has not; Player reads only its flags.
                Go("FlagManager").Add<FlagManager>(f => f.enabled = false);
                var chunk = EngineHost.MakeAsset(() => { var c = Go("Chunk"); c.Add<Rigidbody>(); return c; });
                tools.Add<DebriManager>(d => { d.skidChunkPrefab = chunk; d.totalSkidChunks = 4; });
                var ground = Go("Ground", null, 0, -0.5f, 0);
                ground.layer = GroundLayer;
                ground.Add<BoxCollider>(c => c.size = new Vector3(4000, 1, 4000));
                // The pause menu, closed (driving reads only its isVisible; its panels are UI helpers' work).
                var pause = Go("PauseMenu");
                pause.SetActive(false);
                PauseMenuPanel.s = pause.Add<PauseMenuPanel>();
                build?.Invoke();
            });
            Game.isSinglePlayer = true; // no room: kills stay local (the test class puts it back)
            UnityEngine.SceneManagement.SceneManager.LoadScene("VehMap");
            Game.s.gameState = GameState.Battle;
            return Game.s;
        }

        // A car prefab: body box and rigidbody, four wheels (WheelCollider + SuperWheel) driven by OffroadCarController,
        // a centre of mass, sound and camera; built as an asset so only spawned copies wake.
        public static GameObject CarPrefab(Action<GameObject> more = null) => EngineHost.MakeAsset(() =>
        {
            var car = Go("Car");
            car.Add<Rigidbody>(r => r.mass = 1000);
            car.Add<BoxCollider>(c => { c.size = new Vector3(2, 1, 4); c.center = new Vector3(0, 0.5f, 0); });
            Go("CenterOfMass", car, 0, 0.2f, 0).Add<CenterOfMass>();
            var wheels = new Offroad_Wheel[4];
            int i = 0;
            foreach (var (n, x, z) in new[] { ("WheelFL", -1f, 1.5f), ("WheelFR", 1f, 1.5f), ("WheelRL", -1f, -1.5f), ("WheelRR", 1f, -1.5f) })
            {
                var w = Go(n, car, x, 0.3f, z);
                Go("Graphic", w);
                var wc = w.Add<WheelCollider>(c => c.radius = 0.5f);
                w.Add<SuperWheel>();
                wheels[i++] = new Offroad_Wheel { wheelCollider = wc, Steering = n.Contains("F") };
            }
            var net = Go("NetSphere", car, 0, 0.5f, 0).Add<SphereCollider>(c => { c.isTrigger = true; c.radius = 1; });
            var body = Go("Body", car);
            Go("TurboFX", body).SetActive(false);
            var lights = Go("Lights", body);
            Go("TailLightL", lights).Add<Light>();
            Go("TailLightR", lights).Add<Light>();
            car.Add<mgCar>(m =>
            {
                m.bestShotPosTF = car.transform;
                m.enableIfClient = m.enableIfNotClient = m.activateOnInitObjs = m.deactivateOnDeathObjs = m.deactivateInWater = new GameObject[0];
                m.enableCompsIfClient = new MonoBehaviour[0];
                m.blastObjs = new GameObject[0];
                m.passengers = new System.Collections.Generic.List<Player>();
                m.netSphereCol = net;
            });
            car.Add<OffroadCarController>(o => { o.Wheels = wheels; o.MotorPower = 100; });
            car.Add<Nametag>();
            car.Add<CarSound>(c =>
            {
                c.engineReg = new[] { Clip("idle"), Clip("mid"), Clip("high") };
                c.engRegSpeed = new[] { 0f, 20f, 40f };
                c.jumpSound = Clip("jump"); c.snd_Turbo = Clip("turbo"); c.snd_TurboOff = Clip("turboOff"); c.snd_Splash = Clip("splash");
                c.skidSound_Dirt = c.skidSound_Street = c.skidSound_Snow = Clip("skid"); c.snd_Explode = Clip("explode");
                c.crashSnd1 = Clip("crash1"); c.crashSnd2 = Clip("crash2"); c.crashSnd3 = Clip("crash3"); c.crashSnd4 = Clip("crash4");
                c.crashSnd5 = Clip("crash5"); c.crashSnd6 = Clip("crash6"); c.crashSnd7 = Clip("crash7"); c.crashSnd8 = Clip("crash8"); c.crashSnd9 = Clip("crash9");
            });
            car.Add<CarCam>(c => c.deathCam = new AnimationCurve());
            more?.Invoke(car);
            return car;
        });

        // The client joins: its Player spawns the chosen car from settings.carPrefabs and drives it.
        public static mgCar Drive(GameObject prefab, string team = "red", Vector3? at = null) => (mgCar)Spawn(prefab, team, at);
        public static PlayerEntity Spawn(GameObject prefab, string team = "red", Vector3? at = null)
        {
            GameData.s.settings.carPrefabs = new[] { prefab };
            Game.netOff = false;
            var p = Go("Player").Add<Player>();
            p.transform.position = at ?? new Vector3(0, 0.01f, 0);
            p.init(true, 1, 1, team, 1);
            return p.curEntity;
        }
    }
}
