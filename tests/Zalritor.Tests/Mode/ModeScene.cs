// MODE fixture: builds the objects a map scene holds (camera, GameData, Game, GameManager, bases, flags) and a car.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using Zalritor.Net.Colyseus;

namespace Zalritor.Tests.Mode
{
    /// <summary>
    /// Shared fixture helpers that the test classes pull in with "using static"; Add and Set are
    /// extension methods, so they chain off any GameObject or object.
    /// </summary>
    static class ModeScene
    {
        /// <summary>
        /// Errors is an empty string when no log line starts with "Exception", because string.Join
        /// over nothing gives "", so NoErrors passes only then.
        /// </summary>
        public static void NoErrors() { if (Errors != "") throw new Exception(Errors); }
        /// <summary>
        /// Only EngineHost log lines that start with "Exception" count. Each is cut to its first
        /// 900 characters so a thrown message stays short, and they are joined one per line.
        /// </summary>
        public static string Errors => string.Join("\n", EngineHost.Logs.Where(l => l.StartsWith("Exception")).Select(l => l.Length > 900 ? l.Substring(0, 900) : l));

        public static T Add<T>(this GameObject g, Action<T> set = null) where T : Component
        {
            // A component of type T already on the object is reused rather than added again, and
            // set still runs on it. Calling Add twice, as Scene does with Game, configures one
            // component.
            var c = g.GetComponent<T>() ?? g.AddComponent<T>();
            set?.Invoke(c);
            return c;
        }

        /// <summary>
        /// The parent is attached with worldPositionStays false and the coordinates are local. For
        /// example, spawnPos at local z 20 under BaseTeam-red at z -100 ends at world z -80.
        /// </summary>
        public static GameObject Go(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
        {
            var g = new GameObject(name);
            if (parent != null) g.transform.SetParent(parent.transform, false);
            g.transform.localPosition = new Vector3(x, y, z);
            return g;
        }

        public static T Set<T>(this T target, string field, object value)
        {
            // Each type from the runtime type down to object is searched in turn, because
            // DeclaredOnly makes GetField see only one type's own fields. This is how private
            // fields of base classes are found, and the most derived match wins.
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return target; }
            }
            // Reached only when no type in the chain declares the field. The exception names the
            // runtime type, not the one that declares it.
            throw new MissingFieldException(target.GetType().Name, field);
        }

        // A car prefab: body, rigidbody, gun, wheels and the mgCar script with its empty inspector arrays.
        public static GameObject Car(string name)
        {
            {
                var car = Go(name);
                // Mass 1000 sits on a 2 by 1 by 4 box.
                car.Add<Rigidbody>(r => r.mass = 1000);
                car.Add<BoxCollider>(c => c.size = new Vector3(2, 1, 4));
                var best = Go("BestShotPos", car, 0, 1, 0);
                Go("NametagPos", car, 0, 3, 0);
                var gun = Go("Gun", car, 0, 1.2f, 0);
                var fire = Go("FirePoint", gun, 0, 0, 2);
                gun.Add<mgGun>(g => g.firePoint = fire.transform);
                // Wheels sit at x ±1 and z ±1.5, 0.3 below the body's centre, each with radius
                // 0.5.
                foreach (var (w, x, z) in new[] { ("WheelFL", -1f, 1.5f), ("WheelFR", 1f, 1.5f), ("WheelRL", -1f, -1.5f), ("WheelRR", 1f, -1.5f) })
                    Go(w, car, x, -0.3f, z).Add<WheelCollider>(c => c.radius = 0.5f);
                car.Add<mgCar>(m =>
                {
                    m.bestShotPosTF = best.transform;
                    // The chained assignment gives all five object arrays one shared empty array.
                    m.enableIfClient = m.enableIfNotClient = m.activateOnInitObjs = m.deactivateOnDeathObjs = m.deactivateInWater = new GameObject[0];
                    m.enableCompsIfClient = new MonoBehaviour[0];
                    m.blastObjs = new GameObject[0];
                });
                car.Add<CarCam>(c => c.deathCam = new AnimationCurve());
                car.Add<NetCar>();
                return car;
            }
        }

        // The name tag over other players' cars: a world canvas with the following name, its backdrop and health bar.
        static GameObject InfoTag()
        {
            var tag = Go("PlayerInfoTag");
            tag.Add<RectTransform>();
            tag.Add<Canvas>();
            var follow = Go("Follow", tag);
            follow.Add<RectTransform>();
            follow.Add<UnityEngine.UI.Image>();
            follow.Add<UIFollowObj>();
            Go("Name", follow).Add<UnityEngine.UI.Text>();
            var health = Go("Health", tag);
            health.Add<UnityEngine.UI.Image>();
            var bar = Go("Bar", health);
            bar.Add<UnityEngine.UI.Image>();
            Go("Sum", health).Add<UnityEngine.UI.Text>();
            // healthRect comes from Add on the bar, which gives the bar a RectTransform next to
            // its Image.
            tag.Add<PlayerStatusTag>(p => { p.healthPanelObj = health; p.healthRect = bar.Add<RectTransform>(); });
            return tag;
        }

        public static GameSettings Settings()
        {
            var map = ScriptableObject.CreateInstance<MapInfo>();
            map.name = "Arena";
            var s = ScriptableObject.CreateInstance<GameSettings>();
            s.title = "Zalritor";
            s.maps = new[] { map };
            // Two car prefabs, so Car1 and Car2, match the two entries of carLevelOrder and of the
            // required level and rank arrays.
            s.carPrefabs = new[] { Car("Car1"), Car("Car2") };
            s.carLevelOrder = new[] { 1, 2 };
            // reqLevelCars and reqRankCars share one array of zeros.
            s.reqLevelCars = s.reqRankCars = new[] { 0, 0 };
            s.playerInfoTagPrefab = InfoTag();
            return s;
        }

        // The map scene: camera, GameData, Game (mode), bases with flags, FlagManager, GameManager with its scene view.
        // Built as a scene: messages wait until it is loaded, then the roots wake in the order they were made.
        public static Game Build(PlayMode mode, ArenaMode arena = ArenaMode.CaptureTheFlag, Action<GameObject> extra = null, bool single = false, bool host = false)
        {
            // Static flags are reset first so a test does not inherit the single-player, net-off,
            // test-map, rank or car choice left by an earlier test.
            Game.isSinglePlayer = false; Game.netOff = false; Game.inEditorTestMapMode = false; Game.rankCount = 0; Game.chosenCarNum = 1;
            var settings = EngineHost.MakeAsset(Settings);
            // The scene is registered as a closure and built only when LoadScene takes effect. The
            // single Step is what loads it and wakes its roots before Game.s is read.
            EngineHost.RegisterScene("ModeMap", () => Scene(mode, arena, extra, single, host, settings));
            UnityEngine.SceneManagement.SceneManager.LoadScene("ModeMap");
            EngineHost.Step();
            return Game.s;
        }

        static void Scene(PlayMode mode, ArenaMode arena, Action<GameObject> extra, bool single, bool host, GameSettings settings)
        {
            var cam = Go("Main Camera");
            cam.tag = "MainCamera";
            cam.Add<Camera>();
            Go("arrowPointer", cam);
            // Both text objects sit 3 units in front of the camera, each with a renderer using an
            // empty shader's material.
            foreach (var t in new[] { "infoTxt", "infoTxtBottom" }) Go(t, cam, 0, 0, 3).Add<MeshRenderer>(r => r.sharedMaterial = new Material(new Shader())).gameObject.Add<TextMesh>();
            Go("GameData").Add<GameData>(d => { d.settings = settings; d.choices = new Choices { isHost = host, chosenRoomName = "room" }; });
            Go("FlagManager").Add<FlagManager>();   // started before GameManager: single player starts the game in its Start
            var game = Go("Game");
            game.Add<Game>(g => { g.isPlayLevel = true; g.assignPlayMode = mode; g.assignArenaMode = arena; });
            // Red's base is at z -100 and Blue's at z 100.
            foreach (var (team, z) in new[] { (TeamName.Red, -100f), (TeamName.Blue, 100f) })
            {
                string t = team.ToString().ToLower();
                var b = Go("BaseTeam-" + t, null, 0, 0, z);
                // The spawn is moved 20 toward the middle: Red's lands at world z -80 and Blue's
                // at z 80.
                var spawn = Go("spawnPos", b, 0, 1, z < 0 ? 20 : -20);
                var trig = Go("baseTrig-" + t, b, 0, 2, 0);
                trig.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(12, 4, 12); });
                b.Add<Base>(x => { x.teamName = team; x.spawnTF = spawn.transform; x.triggerObj = trig; });
                var flag = Go("flag-" + t, b, 0, 1, 0);
                flag.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(2, 4, 2); });
                Go("Trail", flag);
                var cloth = Go("Cloth", flag).Add<MeshRenderer>(r => r.sharedMaterial = new Material(new Shader()));
                // clothRenderer is set through reflection with Set rather than in the initialiser.
                flag.Add<Flag>(f => { f.teamName = team; f.icon = Go("Icon", flag); }).Set("clothRenderer", cloth);
            }
            Canvas();
            // extra runs after the bases and canvas exist but before GameManager is added. Objects
            // it makes, such as a "Spawns" parent, are therefore visible to the lookups just
            // below.
            extra?.Invoke(game);
            var gm = game.Add<GameManager>(m => { m.mapManagers = new GameObject[0]; m.cam = cam.GetComponent<Camera>(); m.playerPrefab = NetPlayer; });
            // spawnsParent stays null when no object named "Spawns" exists.
            gm.spawnsParent = GameObject.Find("Spawns")?.transform;
            // Every AudioClip field of GameManager, public or not, gets a one-second mono clip at
            // 44100 Hz named after the field.
            foreach (var f in typeof(GameManager).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(AudioClip)))   // blank sounds
                f.SetValue(gm, AudioClip.Create(f.Name, 44100, 1, 44100, false));
            game.Add<PhotonView>(v => v.viewID = 1);
            // A multiplayer scene ends here. Single player also places a copy of the first car
            // prefab at (0, 1, 0) and gives Game a test player object.
            if (!single) return;
            Object.Instantiate(settings.carPrefabs[0]).transform.position = new Vector3(0, 1, 0);
            game.GetComponent<Game>().editorTestPlayerObj = Go("TestPlayer");
        }

        // The in-game canvas: a child for each of CanvasGame's object, text, button and rect fields (the HUD's parts).
        static void Canvas()
        {
            var c = Go("CanvasGame").Add<CanvasGame>();
            // Only public instance fields are walked. GameObject fields get an inactive child, and
            // Text, Button and RectTransform fields get a child holding that component. Any other
            // field type still gets a child but the field stays unset.
            foreach (var f in typeof(CanvasGame).GetFields(BindingFlags.Instance | BindingFlags.Public))
            {
                var part = Go(f.Name, c.gameObject);
                if (f.FieldType == typeof(GameObject)) { part.SetActive(false); f.SetValue(c, part); }
                else if (f.FieldType == typeof(UnityEngine.UI.Text) || f.FieldType == typeof(UnityEngine.UI.Button) || f.FieldType == typeof(RectTransform))
                    f.SetValue(c, part.AddComponent(f.FieldType));
            }
            var side = c.gameObject.Add<PlayerInfoSidebarPanel>();
            side.panelRedTeam = Go("panelRedTeam", c.gameObject).transform;
            side.panelBlueTeam = Go("panelBlueTeam", c.gameObject).transform;
            // Each team's panel gets five text rows, red1 to red5 and blue1 to blue5.
            for (int i = 1; i <= 5; i++) { Go("red" + i, side.panelRedTeam.gameObject).Add<UnityEngine.UI.Text>(); Go("blue" + i, side.panelBlueTeam.gameObject).Add<UnityEngine.UI.Text>(); }
            Go("Tools").Add<InputManager>().gameObject.Add<Framerate>();
            var chat = Go("SuperChat").Add<SuperChat>(x => x.enabled = false);   // present, not chatting
            chat.Set("isRemovedFromLobby", true);
        }

        /// <summary>
        /// Set by Registry and read by Scene as GameManager's player prefab, so Registry has to run
        /// before Build, as Host does.
        /// </summary>
        public static GameObject NetPlayer;

        // What the provider does with a stream: calls the observed script's (private) OnPhotonSerializeView.
        public static void Serialize(mgNetPlayer p, PhotonStream stream) =>
            typeof(mgNetPlayer).GetMethod("OnPhotonSerializeView", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(p, new object[] { stream, default(PhotonMessageInfo) });

        // The networked player prefab (served by Resources and the registry): Player, RecPlayer, a view observing mgNetPlayer.
        public static NetworkPrefabRegistry Registry()
        {
            // The prefab is built as an asset, and its PhotonView observes the mgNetPlayer added
            // in the same line.
            NetPlayer = EngineHost.MakeAsset(() =>
            {
                var p = Go("NetPlayer");
                p.Add<Player>();
                p.Add<RecPlayer>();
                p.Add<PhotonView>().ObservedComponents = new Component[] { p.Add<mgNetPlayer>() };
                return p;
            });
            // The same prefab is served both by name from Resources and from the registry's single
            // "_entries" entry.
            EngineHost.RegisterResource("NetPlayer", NetPlayer);
            var registry = ScriptableObject.CreateInstance<NetworkPrefabRegistry>();
            registry.Set("_entries", new[] { new NetworkPrefabRegistry.Entry { name = "NetPlayer", prefab = NetPlayer } });
            return registry;
        }

        public static ColyseusProvider Connect(string url, NetworkPrefabRegistry registry)
        {
            var p = new ColyseusProvider(url, registry, null);
            // The provider is made current before ConnectUsingSettings so that the PhotonNetwork
            // call goes through it.
            NetworkProvider.Current = p;
            PhotonNetwork.ConnectUsingSettings("1");
            return p;
        }

        /// <summary>
        /// The condition is checked before each step, so an already true condition returns at once.
        /// </summary>
        public static void Until(Func<bool> done, int ms = 8000)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                // Each loop steps the engine and sleeps 1 ms. After ms milliseconds of wall time,
                // 8000 by default, it throws with the collected exception logs as the message.
                if (sw.ElapsedMilliseconds > ms) throw new TimeoutException(Errors);
                EngineHost.Step();
                System.Threading.Thread.Sleep(1);
            }
        }

        // The host: the map's GameManager creates the room, the player picks a team and the car spawns at the base.
        public static Player Host(string url, PlayMode mode, ArenaMode arena = ArenaMode.CaptureTheFlag, Action<GameObject> extra = null, string team = "red")
        {
            var registry = Registry();
            Connect(url, registry);
            // host: true makes the scene's Choices report this machine as the host.
            Build(mode, arena, extra, host: true);
            Until(() => CanvasGame.s.chooseTeamPanel.activeSelf && PhotonNetwork.inRoom && PhotonNetwork.player != null);
            // After the team panel shows and the room is joined, half a second more passes before
            // the team is chosen.
            EngineHost.StepSeconds(0.5f);
            // A failure while choosing the team is rethrown with the exception logs as its
            // message.
            try { CanvasGame.s.chooseTeam(team); } catch (Exception e) { throw new Exception(Errors, e); }
            Until(() => Game.s.hasClient && Game.s.client.photonID > 0);
            return Game.s.client;
        }

        public static T As<T>(ColyseusProvider p, Func<T> act)
        {
            var was = NetworkProvider.Current;
            NetworkProvider.Current = p;
            // The previous provider comes back in finally, so even a throwing act leaves the
            // caller's provider current. Passing null runs act with no current provider.
            try { return act(); } finally { NetworkProvider.Current = was; }
        }

        // A second player on another machine: its own provider joins the host's room with the player props the game
        // sets, and spawns its player object (a bare view on its side). Returns its view and the host's copy of it.
        public static (ColyseusProvider b, PhotonView view, Player remote) Joiner(string url, string team, string nick = "Bee")
        {
            // The host's provider is captured first; As restores it after Connect makes b current.
            var a = (ColyseusProvider)NetworkProvider.Current;
            // The joiner's prefab is a bare PhotonView, so only the host's side has the full
            // player scripts.
            var dummy = EngineHost.MakeAsset(() => { var d = Go("NetPlayer"); d.Add<PhotonView>(); return d; });
            var reg = ScriptableObject.CreateInstance<NetworkPrefabRegistry>();
            reg.Set("_entries", new[] { new NetworkPrefabRegistry.Entry { name = "NetPlayer", prefab = dummy } });
            var b = As(null, () => Connect(url, reg));
            // Waits until b sees exactly one room, the host's, then joins it by that room's name.
            Until(() => b.GetRoomList().Length == 1);
            As(b, () => PhotonNetwork.JoinRoom(b.GetRoomList()[0].Name));
            // Both sides have to agree: b has a local player and the host lists two players.
            Until(() => b.LocalPlayer != null && a.PlayerList.Length == 2);
            // Every property value is a string, numbers included.
            var props = new ExitGames.Client.Photon.Hashtable { ["teamName"] = team, ["nickname"] = nick, ["xp"] = "0", ["xpEarned"] = "0",
                ["killsWon"] = "0", ["flagsWon"] = "0", ["goalsWon"] = "0", ["chosenCarNum"] = "1", ["drivingCarID"] = "0", ["login"] = nick };
            As(b, () => { PhotonNetwork.player.SetCustomProperties(props); return 0; });
            // Continues only once the host's copy of b's player shows the nickname that was sent.
            Until(() => Equals(a.GetPlayerById(b.LocalPlayer.ID)?.CustomProperties["nickname"], nick));
            var view = As(b, () => PhotonNetwork.Instantiate("NetPlayer", Vector3.zero, Quaternion.identity, 0, null)).GetComponent<PhotonView>();
            // The view id is assigned on b's side, and the host must have made a Player with that
            // same id before it is returned.
            Until(() => view.viewID > 0 && Game.s.getPlayerWithPhotonID(view.viewID) != null);
            return (b, view, Game.s.getPlayerWithPhotonID(view.viewID));
        }

        // Single player on the test map (FLOW-20): the scene's car becomes the client's entity.
        public static Player SinglePlayer(PlayMode mode, ArenaMode arena = ArenaMode.CaptureTheFlag, Action<GameObject> extra = null)
        {
            // Builds the scene in single-player mode, then steps twice more so the scene's car is
            // already the client's entity when client is read.
            var g = Build(mode, arena, extra, true);
            EngineHost.Step(2);
            return g.client;
        }
    }
}
