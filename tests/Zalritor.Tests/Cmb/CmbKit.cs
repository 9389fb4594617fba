// CMB fixture: the objects a map scene holds for the combat scripts (camera, GameData, Game, GameManager, flags and
// bases, HUD texts), a car prefab, and two ColyseusProviders in one room on the room server stand-in.
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Zalritor.Net.Colyseus;
using Zalritor.Server;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Zalritor.Tests.Cmb
{
    /// <summary>Player B's side: B runs no game here, its copies of the player objects record the RPCs they get.</summary>
    public class Ghost : MonoBehaviour
    {
        /// <summary>
        /// Each RPC B receives is appended as "name:args", and tests search this list. Vector
        /// arguments are left out of the text. The damage overload that has a cause appends it as
        /// the last part.
        /// </summary>
        public readonly System.Collections.Generic.List<string> Heard = new System.Collections.Generic.List<string>();
        [PunRPC] void RPCdoDamage(int a, int v, float d, Vector3 p) => Heard.Add($"doDamage:{a}:{v}:{d}");
        [PunRPC] void RPCdoDamage(int a, int v, float d, Vector3 p, PlayerEntity.InjuryCause c) => Heard.Add($"doDamage:{a}:{v}:{d}:{c}");
        [PunRPC] void RPCnewHealth(int v, float h) => Heard.Add($"newHealth:{v}:{h}");
        [PunRPC] void RPCnewKill(int k, int v) => Heard.Add($"newKill:{k}:{v}");
        [PunRPC] void RPCselfDestruct(int v, string m) => Heard.Add($"selfDestruct:{v}:{m}");
        [PunRPC] void RPCshowFireAim(int id, Vector3 aim, Vector3 dir) => Heard.Add($"showFireAim:{id}");
        [PunRPC] void RPCmasterInsertPlayer(int car, int v) => Heard.Add($"masterInsertPlayer:{car}:{v}");
    }

    /// <summary>A test class that starts the site and room server on demand and stops it, with the network, after each test.</summary>
    public abstract class ServerTest : IDisposable
    {
        /// <summary>
        /// Stays null until Server() is called, and Dispose then skips stopping the server.
        /// </summary>
        protected Microsoft.AspNetCore.Builder.WebApplication app;
        protected string url;

        protected string Server() { (app, url) = Zalritor.Server.ServerHost.Start(); return url; }

        public void Dispose()
        {
            // Dispose clears these shared statics first, then waits for the server to stop, giving
            // up after 200 ms.
            NetworkProvider.Current = null;
            PhotonNetwork.SendMonoMessageTargets = null;
            app?.StopAsync(new CancellationTokenSource(200).Token).Wait();
        }
    }

    public static class CmbKit
    {
        /// <summary>
        /// Set by Map to the GameSettings asset; tests change its fields after Map returns.
        /// </summary>
        public static GameSettings Settings;

        /// <summary>
        /// Goes from the runtime type up through each base type, asking each only for its own
        /// fields, so private fields of base classes are found too. The most derived match is set.
        /// It returns target so calls can be chained, and throws MissingFieldException when no type
        /// in the chain declares the field.
        /// </summary>
        public static T Set<T>(this T target, string field, object value)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) { f.SetValue(target, value); return target; }
            }
            throw new MissingFieldException(target.GetType().Name, field);
        }

        /// <summary>
        /// The object is parented without keeping its world position, so x, y and z are local to
        /// parent, or world coordinates when there is no parent.
        /// </summary>
        public static GameObject Go(string name, GameObject parent = null, float x = 0, float y = 0, float z = 0)
        {
            var g = new GameObject(name);
            if (parent != null) g.transform.SetParent(parent.transform, false);
            g.transform.localPosition = new Vector3(x, y, z);
            return g;
        }

        static Text Txt(GameObject parent, string name) => Go(name, parent).AddComponent<Text>();

        /// <summary>Builds the map scene's objects; GameManager is kept from starting its room flow (tests drive it).</summary>
        public static Game Map()
        {
            // Clears the engine and the game's static flags, player list and network statics, so
            // that each map starts empty.
            EngineHost.Reset();
            Game.netOff = false; Game.isSinglePlayer = false; Game.inEditorTestMapMode = false;
            Player.players.Clear();
            PhotonNetwork.SendMonoMessageTargets = null;
            NetworkProvider.Current = null;
            // The settings asset holds one car named Car1, a damage-text prefab, one map named
            // Arena and the player info tag.
            Settings = EngineHost.MakeAsset(() =>
            {
                var s = ScriptableObject.CreateInstance<GameSettings>();
                s.title = "Zalritor";
                s.carPrefabs = new[] { Car("Car1") };
                s.dmgTxtPrefab = Go("DmgTxt");
                s.dmgTxtPrefab.AddComponent<MeshRenderer>();
                s.dmgTxtPrefab.AddComponent<TextMesh>();
                var map = ScriptableObject.CreateInstance<MapInfo>();
                map.name = "Arena";
                s.maps = new[] { map };
                s.playerInfoTagPrefab = InfoTag();
                return s;
            });
            var cam = Go("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            foreach (var n in new[] { "infoTxt", "infoTxtBottom" }) { var t = Go(n, cam); t.AddComponent<MeshRenderer>(); t.AddComponent<TextMesh>(); }
            Go("GameData").AddComponent<GameData>().settings = Settings;
            GameData.s.choices = new Choices();
            // Game stays inactive until its components are set up. GameManager is disabled before
            // activation and stays so until RoomStarted enables it.
            var game = Go("Game");
            game.SetActive(false);
            var g = game.AddComponent<Game>();
            g.isPlayLevel = true;
            var gm = game.AddComponent<GameManager>();
            gm.enabled = false;
            gm.mapManagers = new GameObject[0];
            // The Game object's PhotonView gets view ID 1.
            game.AddComponent<PhotonView>().viewID = 1;
            game.SetActive(true);
            Go("FlagManager").AddComponent<FlagManager>();
            // Red's base is at z -100, blue's at z 100.
            Base(TeamName.Red, -100);
            Base(TeamName.Blue, 100);
            var canvas = Go("CanvasGame");
            // The canvas stays inactive until every HUD field of CanvasGame is set.
            canvas.SetActive(false);
            var c = canvas.AddComponent<CanvasGame>();
            c.tInfoCenter = Txt(canvas, "tInfoCenter");
            c.tXPmsg = Txt(canvas, "tXPmsg");
            c.txtKillsRed = Txt(canvas, "txtKillsRed"); c.txtKillsBlue = Txt(canvas, "txtKillsBlue");
            c.txtFlagsRed = Txt(canvas, "txtFlagsRed"); c.txtFlagsBlue = Txt(canvas, "txtFlagsBlue");
            c.bFullscreen = Go("bFullscreen", canvas).AddComponent<Button>();
            c.centeredReticle = Go("centeredReticle", canvas);
            c.healthBar = Go("healthBar", canvas);
            c.healthRect = Go("health", c.healthBar).AddComponent<RectTransform>();
            c.ammoTxt = Txt(canvas, "ammoTxt");
            c.flagIconBluePrefab = c.flagIconRedPrefab = EngineHost.MakeAsset(() => Go("FlagIcon"));
            var side = canvas.AddComponent<PlayerInfoSidebarPanel>();
            side.panelRedTeam = Go("panelRedTeam", canvas).transform;
            side.panelBlueTeam = Go("panelBlueTeam", canvas).transform;
            // Each team panel gets five texts, named red1 to red5 and blue1 to blue5.
            for (int i = 1; i <= 5; i++) { Txt(side.panelRedTeam.gameObject, "red" + i); Txt(side.panelBlueTeam.gameObject, "blue" + i); }
            canvas.SetActive(true);
            var tools = Go("Tools");
            tools.AddComponent<InputManager>();
            tools.AddComponent<Framerate>();
            Go("BotManager").AddComponent<BotManager>();
            return g;
        }

        /// <summary>
        /// The base is inactive while its parts are set and activated at the end.
        /// </summary>
        static void Base(TeamName team, float z)
        {
            var b = Go("Base-" + team, null, 0, 0, z);
            b.SetActive(false);
            // The spawn point sits 20 units toward the centre. For blue at z 100 that is local z
            // -20, which is world (0, 1, 80).
            var spawn = Go("spawnPos", b, 0, 1, z > 0 ? -20 : 20);
            // The flag is named flag-red or flag-blue and has a trigger collider; its private
            // clothRenderer is filled through Set.
            var flag = Go("flag-" + team.ToString().ToLower(), b);
            flag.AddComponent<BoxCollider>().isTrigger = true;
            var f = flag.AddComponent<Flag>();
            f.teamName = team;
            f.Set("clothRenderer", Go("Cloth", flag).AddComponent<MeshRenderer>());
            var bs = b.AddComponent<Base>();
            bs.teamName = team; bs.spawnTF = spawn.transform; bs.triggerObj = Go("trig", b);
            b.SetActive(true);
        }

        /// <summary>
        /// A PlayerInfoTag holds a Follow image with a Name text, and a Health panel whose Bar
        /// RectTransform is the health bar, with a Sum text.
        /// </summary>
        internal static GameObject InfoTag()
        {
            var tag = Go("PlayerInfoTag");
            tag.AddComponent<RectTransform>();
            var follow = Go("Follow", tag);
            follow.AddComponent<RectTransform>();
            follow.AddComponent<Image>();
            follow.AddComponent<UIFollowObj>();
            Txt(follow, "Name");
            var health = Go("Health", tag);
            var bar = Go("Bar", health);
            Txt(health, "Sum");
            var p = tag.AddComponent<PlayerStatusTag>();
            p.healthPanelObj = health; p.healthRect = bar.AddComponent<RectTransform>();
            return tag;
        }

        /// <summary>A ray bullet prefab with its team trails.</summary>
        public static GameObject Bullet()
        {
            var b = Go("Bullet");
            var p = b.AddComponent<mgProjectile>();
            // The two trail-and-light effect children start inactive and are assigned by name to
            // the blue and red slots.
            foreach (var n in new[] { "blueFX", "redFX" })
            {
                var fx = Go(n, b);
                fx.SetActive(false);
                fx.AddComponent<TrailRenderer>(); fx.AddComponent<Light>();
                if (n == "blueFX") p.blueFX = fx; else p.redFX = fx;
            }
            return b;
        }

        /// <summary>A car prefab (asset): body, rigidbody, four wheels, the gun with its fire point.</summary>
        public static GameObject Car(string name)
        {
            var car = Go(name);
            // The car weighs 1000 and has a 2 by 1 by 4 box collider. Its centre of mass is 0.3
            // below the root.
            car.AddComponent<Rigidbody>().mass = 1000;
            car.AddComponent<BoxCollider>().size = new Vector3(2, 1, 4);
            Go("CenterOfMass", car, 0, -0.3f).AddComponent<CenterOfMass>();
            Go("NametagPos", car, 0, 3);
            var gun = Go("Gun", car, 0, 1.2f);
            // The gun sits 1.2 up, with its fire point 2 units ahead of it. The launcher fires the
            // Bullet prefab.
            var fire = Go("FirePoint", gun, 0, 0, 2);
            var mg = gun.AddComponent<mgGun>();
            mg.firePoint = fire.transform;
            mg.weaponLauncher = gun.AddComponent<WeaponLauncher>();
            mg.weaponLauncher.projectilePrefab = Bullet();
            // Four wheels, each of radius 0.5, sit at x ±1 and z ±1.5, 0.3 below the root.
            foreach (var (x, z) in new[] { (-1f, 1.5f), (1f, 1.5f), (-1f, -1.5f), (1f, -1.5f) })
            {
                var w = Go("Wheel", car, x, -0.3f, z);
                w.AddComponent<WheelCollider>().radius = 0.5f;
                w.AddComponent<SuperWheel>();
            }
            var m = car.AddComponent<mgCar>();
            m.bestShotPosTF = Go("BestShotPos", car, 0, 1).transform;
            // Every object and component list is given as an empty array rather than null.
            m.enableIfClient = m.enableIfNotClient = m.activateOnInitObjs = m.deactivateOnDeathObjs = m.deactivateInWater = new GameObject[0];
            m.enableCompsIfClient = new MonoBehaviour[0];
            m.blastObjs = new GameObject[0];
            m.xpEarnedForDeath = 100;
            return car;
        }

        // ---- network: the room server in-process and two players ----
        public static (ColyseusProvider a, ColyseusProvider b) Room(string url)
        {
            // A's NetPlayer resource carries Player, RecPlayer, and a PhotonView that observes
            // mgNetPlayer.
            var player = EngineHost.MakeAsset(() =>
            {
                var p = Go("NetPlayer");
                p.AddComponent<Player>(); p.AddComponent<RecPlayer>();
                p.AddComponent<PhotonView>().ObservedComponents = new Component[] { p.AddComponent<mgNetPlayer>() };
                return p;
            });
            EngineHost.RegisterResource("NetPlayer", player);
            var a = Connect(url, null);
            // A connects without a prefab registry, creates room "r" for up to 4 players and waits
            // to be in it.
            As(a, () => PhotonNetwork.CreateRoom("r", new RoomOptions { MaxPlayers = 4 }, TypedLobby.Default));
            Until(() => a.LocalPlayer != null);
            var ghost = EngineHost.MakeAsset(() =>
            {
                var p = Go("NetPlayer");
                p.AddComponent<PhotonView>();
                p.AddComponent<Ghost>();
                return p;
            });
            // B's registry maps NetPlayer to a prefab that has only a PhotonView and a Ghost.
            // Every player object B instantiates or receives is therefore a Ghost.
            var reg = ScriptableObject.CreateInstance<NetworkPrefabRegistry>();
            reg.Set("_entries", new[] { new NetworkPrefabRegistry.Entry { name = "NetPlayer", prefab = ghost } });
            var b = Connect(url, reg);
            // B waits to see exactly one room, joins it by name, then waits until A counts two
            // players.
            Until(() => b.GetRoomList().Length == 1);
            As(b, () => PhotonNetwork.JoinRoom(b.GetRoomList()[0].Name));
            Until(() => b.LocalPlayer != null && a.PlayerList.Length == 2);
            // A is left as the current provider, so later calls not wrapped in As go through A.
            NetworkProvider.Current = a;
            return (a, b);
        }

        static ColyseusProvider Connect(string url, NetworkPrefabRegistry reg)
        {
            var p = new ColyseusProvider(url, reg, null);
            // ConnectUsingSettings runs with p as the current provider.
            As(p, () => PhotonNetwork.ConnectUsingSettings("1"));
            return p;
        }

        /// <summary>
        /// Every value except teamName is a string. The defaults are car 1 and nick Ann, and
        /// drivingCarID starts at "0".
        /// </summary>
        public static Hashtable Props(string team, int car = 1, string nick = "Ann") => new Hashtable
        {
            ["teamName"] = team, ["chosenCarNum"] = car.ToString(), ["login"] = nick, ["nickname"] = nick, ["xp"] = "0",
            ["killsWon"] = "0", ["flagsWon"] = "0", ["xpEarned"] = "0", ["drivingCarID"] = "0",
        };

        /// <summary>A (the game's client) and B each set their props and spawn their player prefab, as
        /// GameManager.startClient does; returns A's player, B's player on A and B's own copy of it.</summary>
        public static (Player me, Player other, GameObject bGo) Spawn(ColyseusProvider a, ColyseusProvider b, Hashtable propsA, Hashtable propsB, int ms = 10000)
        {
            As(a, () => PhotonNetwork.player.SetCustomProperties(propsA));
            As(b, () => PhotonNetwork.player.SetCustomProperties(propsB));
            // B is taken to be actor 2. The wait lasts until every one of B's props is visible on
            // A's copy of actor 2.
            Until(() => propsB.Keys.Cast<object>().All(k => a.GetPlayerById(2).CustomProperties[k] != null), ms);
            var me = As(a, () => PhotonNetwork.Instantiate("NetPlayer", Vector3.zero, Quaternion.identity, 0, null)).GetComponent<Player>();
            var bGo = As(b, () => PhotonNetwork.Instantiate("NetPlayer", Vector3.zero, Quaternion.identity, 0, null));
            // Waits until both views have IDs, A holds a Player whose ID matches B's view, and B
            // holds Ghost copies of both players.
            Until(() => me.photonID > 0 && bGo.GetPhotonView().viewID > 0 && Player.players.Exists(p => p != me && p.photonID == bGo.GetPhotonView().viewID)
                && UnityEngine.Object.FindObjectsOfType<Ghost>().Length == 2, ms);
            Game.s.gameState = GameState.Battle;
            RoomStarted(propsA);
            return (me, Player.players.Find(p => p != me && p.photonID == bGo.GetPhotonView().viewID), bGo);
        }

        /// <summary>Marks GameManager as started (its room flow belongs to the FLOW jobs) with the client's props, as
        /// startClient leaves them, so the game's setMyCustomProp and Update run.</summary>
        public static void RoomStarted(Hashtable props)
        {
            var gm = GameManager.s;
            // The private started field of MonoBehaviour is set so that, once enabled, GameManager
            // counts as already started. myProps then holds the client's props.
            typeof(MonoBehaviour).GetField("started", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(gm, true);
            gm.Set("myProps", props);
            gm.enabled = true;
        }

        /// <summary>The messages Game.inform shows now.</summary>
        public static string[] Informed() => GameObject.FindGameObjectsWithTag("informTxt").Select(g => g.GetComponent<TextMesh>().text).ToArray();

        /// <summary>
        /// Swaps p in as the current provider for the call and restores the previous one, even when
        /// act throws. When there was none, p stays current, which is how the first call sets a
        /// default.
        /// </summary>
        public static void As(ColyseusProvider p, Action act) { var o = NetworkProvider.Current; NetworkProvider.Current = p; try { act(); } finally { NetworkProvider.Current = o ?? p; } }
        /// <summary>
        /// Runs act through the Action overload and hands back its result.
        /// </summary>
        public static T As<T>(ColyseusProvider p, Func<T> act) { T r = default; As(p, () => { r = act(); }); return r; }

        /// <summary>
        /// Checks done before each frame, so a condition that is already true costs no frame.
        /// Otherwise each loop fails with "timed out" once ms (10 s by default) has passed, steps
        /// one engine frame, and sleeps 1 ms to give the server's threads time.
        /// </summary>
        public static void Until(Func<bool> done, int ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(sw.ElapsedMilliseconds < ms, "timed out");
                EngineHost.Step();
                Thread.Sleep(1);
            }
        }
    }
}
