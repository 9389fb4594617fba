// CMB jobs on one machine: team colours (CMB-2), guns and projectiles (CMB-3), death and respawn (CMB-5),
// entering and leaving a car (CMB-7), on the map's objects from CmbKit.
using UnityEngine;
using Xunit;
using static Zalritor.Tests.Cmb.CmbKit;

namespace Zalritor.Tests.Cmb
{
    /// <summary>
    /// Each test rebuilds the map, joins players, drives frames through EngineHost, then asserts on
    /// game state. The two network tests start the room server in-process. In their finally blocks
    /// they clear NetworkProvider.Current and PhotonNetwork.SendMonoMessageTargets and stop the
    /// server, because those statics outlive a test and the next test would inherit them.
    /// </summary>
    public class CmbFightTests
    {
        /// <summary>
        /// Map() resets the engine itself, so tests that call EngineHost.Reset first reset twice.
        /// single defaults to true, and only the networked tests pass false. The last line makes
        /// Settings.maps[0] carry the name of whatever scene is active now.
        /// </summary>
        static void Start(bool single = true)
        {
            Map();
            Game.isSinglePlayer = single;
            Game.s.gameState = GameState.Battle;
            Game.playMode = PlayMode.Arena;
            Settings.maps[0].name = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        }

        /// <summary>
        /// The id is given to init twice. Only a non-client player is handed to
        /// Game.s.addOtherPlayer here; the client player is not.
        /// </summary>
        static Player Join(string team, bool client, int id)
        {
            var p = new GameObject("P" + id).AddComponent<Player>();
            p.init(client, id, id, team);
            if (!client) Game.s.addOtherPlayer(p);
            return p;
        }

        /// <summary>
        /// Each call makes a fresh Shader, so no two materials share one.
        /// </summary>
        static Material Mat(string name) => new Material(new Shader()) { name = name };

        [Fact]
        public void CMB_2_TeamPaintsTheCarsAndRaisesTheEnemyField()
        {
            EngineHost.Reset();
            Start();
            // Layer 12 is named ForceField-on. The field below is tagged ForceField-red, which is
            // the enemy team of a blue client, and the test expects it to be moved onto that
            // layer.
            EngineHost.SetLayerName(12, "ForceField-on");
            // Edits the car prefab before any player spawns from it. Paint starts with a material
            // named ColorMe and Trim with one named Trim. mgCar's private colorRenderers, blueMat
            // and redMat are filled through Set.
            EngineHost.MakeAsset(() =>
            {
                var car = Settings.carPrefabs[0];
                var paint = Go("Paint", car).AddComponent<MeshRenderer>();
                paint.sharedMaterials = new[] { Mat("ColorMe") };
                var trim = Go("Trim", car).AddComponent<MeshRenderer>();
                trim.sharedMaterials = new[] { Mat("Trim") };
                return car.GetComponent<mgCar>().Set("colorRenderers", new[] { paint, trim }).Set("blueMat", Mat("Blue")).Set("redMat", Mat("Red"));
            });
            var field = Go("Field");
            field.tag = "ForceField-red";
            var me = Join("blue", true, 1);
            var mate = Join("blue", false, 2);
            // A blue client gets "red" as its enemy team and the red flag as its target. A blue
            // teammate gets the blue base as home and is not an enemy.
            Assert.Equal((TeamName.Blue, "red"), (me.teamNameEnum, me.enemyTeamName));
            Assert.Same(FlagManager.s.flagRed, me.curEntity.targetFlag);
            Assert.Same(Base.blue, mate.curEntity.homeBase);
            Assert.False(mate.isEnemy);
            Assert.Equal(12, field.layer);
            Material Part(Player p, string n) => p.curEntity.transform.Find(n).GetComponent<MeshRenderer>().sharedMaterial;
            // Paint, whose material was ColorMe, takes Settings.colorTeamBlue as its colour. Trim
            // ends up with a material whose name starts with Blue.
            Assert.Equal(Settings.colorTeamBlue, Part(me, "Paint").color);
            Assert.StartsWith("Blue", Part(mate, "Trim").name);
            // Reads the Material's private m_Props dictionary by reflection to get the value
            // stored under _EmissionColor.
            object Glow(Player p) => ((System.Collections.IDictionary)typeof(Material).GetField("m_Props", System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance).GetValue(Part(p, "Trim")))["_EmissionColor"];
            // The client's own car glows at half white (0.5, 0.5, 0.5, 0.5), while a teammate's
            // glows at full white.
            Assert.Equal(Color.white * 0.5f, Glow(me));                     // the client's own glow
            Assert.Equal(Color.white, Glow(mate));
        }

        [Fact]
        public void CMB_3_HeldFireShootsTheBotDead()
        {
            EngineHost.Reset();
            Start();
            // A mask of -1 lets the bullet rays hit every layer.
            Settings.bulletLayerMask = -1;
            Settings.dmgDistPow = 1;
            // BotBrain is added to the shared car prefab, so the bot that BotManager spawns below
            // carries it. The projectile prefab's private explodeDistThresh becomes 5.
            EngineHost.MakeAsset(() =>
            {
                Settings.carPrefabs[0].AddComponent<BotBrain>();
                return Settings.carPrefabs[0].GetComponentInChildren<WeaponLauncher>().projectilePrefab.GetComponent<mgProjectile>().Set("explodeDistThresh", 5f);
            });
            var me = Join("red", true, 1);
            // Kinematic bodies keep physics from moving either car while the shot is tested.
            me.curEntity.rb.isKinematic = true;
            BotManager.s.totalBots = 1;
            BotManager.s.startSpawnBots();
            Until(() => BotManager.s.bots.Count == 1);
            var bot = BotManager.s.bots[0];
            bot.curEntity.rb.isKinematic = true;
            // The bot sits 30 units ahead on z, with the client at the origin.
            bot.curEntity.tf.position = new Vector3(0, 0, 30);
            EngineHost.Step(2);
            // With the mouse at the screen centre and button 0 held, a single frame should start
            // the gun firing.
            EngineHost.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f));
            EngineHost.SetMouseButton(0, true);
            EngineHost.Step();
            Assert.True(me.curEntity.gun.isFiring);
            // After that one frame the ammo text reads 9.
            Assert.Equal("9", CanvasGame.s.ammoTxt.text);
            // 0.3 seconds of held fire must be enough to kill the bot, which gives the client one
            // kill and some XP.
            EngineHost.StepSeconds(0.3f);
            Assert.False(bot.curEntity.isAlive);
            Assert.Equal(1, me.killsWon);
            Assert.True(me.xpEarned > 0);
        }

        [Fact]
        public void CMB_5_CarDiesAndRevivesAtTheNearestSpawnBeyondTheMinimum()
        {
            EngineHost.Reset();
            Start();
            var spawns = Go("Spawns");
            // Two spawn points: near at z 50 and far at z 400, with the car placed at the origin.
            Go("near", spawns, 0, 0, 50);
            Go("far", spawns, 0, 0, 400);
            GameManager.s.spawnsParent = spawns.transform;
            var me = Join("red", true, 1);
            var car = me.curEntity;
            car.transform.position = Vector3.zero;
            // Puts the car's own start point at z -300.
            car.spawnTF = Go("start", null, 0, 0, -300).transform;   // as GameManager.startClient gives them
            car.carCam = car.gameObject.AddComponent<CarCam>();
            car.carCam.init();
            EngineHost.Step();
            // From 100, one hit of -60 leaves 40, and a second kills the car.
            car.addHealth(-60, PlayerEntity.InjuryCause.Projectile);
            Assert.Equal(40, car.health);
            car.addHealth(-60, PlayerEntity.InjuryCause.Projectile);
            Assert.False(car.isAlive);
            Assert.False(me.isAlive);                                      // a car-only player is dead too
            Assert.Equal(1, me.deathsDone);
            // A dead car has its collider disabled and every rigidbody axis frozen.
            Assert.False(car.GetComponent<Collider>().enabled);
            Assert.Equal(RigidbodyConstraints.FreezeAll, car.rb.constraints);
            // Waits just past Settings.respawnDelay, so that the revive has happened.
            EngineHost.StepSeconds(Settings.respawnDelay + 0.1f);
            Assert.True(car.isAlive && me.isAlive);
            Assert.Equal(100, car.health);
            // The car revives at the far spawn (z 400), not at the near one (z 50) or its start (z
            // -300). The last argument is the number of decimal places compared.
            Assert.Equal(400, car.transform.position.z, 1);
            // In freeze mode a hit with the default cause leaves health at 100.
            car.startFreezeMode();
            car.addHealth(-30);
            Assert.Equal(100, car.health);
        }

        // A soldier prefab (the client walks): body, camera holder, one container gun, its inventories.
        static GameObject Soldier()
        {
            var s = Go("Soldier");
            s.AddComponent<Rigidbody>();
            s.AddComponent<BoxCollider>().size = new Vector3(1, 2, 1);
            s.AddComponent<CarCam>();
            s.AddComponent<SoldierController>();
            s.AddComponent<NavMeshController>();
            s.AddComponent<UnityEngine.AI.NavMeshAgent>();
            Go("NametagPos", s, 0, 2);
            // The gun sits at head height and fires from its own transform; panning is turned off.
            var gun = Go("Gun", s, 0, 1.5f).AddComponent<mgGun>();
            gun.firePoint = gun.transform;
            gun.isPanningEnabled = false;
            var box = Go("Guns", s);
            Go("Rifle", box).AddComponent<TestGun>();
            var so = s.AddComponent<mgSoldier>();
            // The soldier's gunContainer is the Guns child, which holds the single Rifle.
            so.gunContainer = box.AddComponent<GunventoryContainer>();
            var inv = Go("Inv", s).AddComponent<GunventoryClient>();
            inv.iconImg = Go("Icon", inv.gameObject).AddComponent<UnityEngine.UI.Image>();
            // The three HUD text fields share one Text component.
            inv.currentGunText = inv.totalAmmoText = inv.ammoLeftText = Go("Txt", inv.gameObject).AddComponent<UnityEngine.UI.Text>();
            // gunventoryClient and gunventoryNet are filled through Set, by reflection.
            so.Set("gunventoryClient", inv).Set("gunventoryNet", Go("InvNet", s).AddComponent<Gunventory>());
            so.camHolderTF = Go("CamHolder", s, 0, 1.6f).transform;
            so.allowThirdPersonMode = false;
            var rag = Go("Ragdoll", s);
            var hips = Go("Hips", rag);
            hips.AddComponent<Rigidbody>();
            rag.AddComponent<RigAssembly>().joints = new[] { hips.transform };
            var skin = Go("Skin", rag).AddComponent<SkinnedMeshRenderer>();
            skin.sharedMaterials = new[] { Mat("Skin") };
            skin.gameObject.AddComponent<SkinnedColor>().colorTextures = new Texture[2];
            // The ragdoll is built under the soldier, then detached so that it stands apart as the
            // soldier's ragdollPrefab.
            rag.transform.SetParent(null);
            so.ragdollPrefab = rag;
            return s;
        }

        // A bot's kit rifle fires its magazine empty and reloads (each shot's animation ends within the frame).
        [Fact]
        public void CMB_4_BotFiresItsMagazineEmptyThenReloads()
        {
            EngineHost.Reset();
            Start();
            // Replaces the soldier gun list with one kit rifle that holds 3 rounds. Its three
            // muzzles are one shared object that carries a SpriteRenderer.
            Settings.soldierGuns = new GunController[] { EngineHost.MakeAsset(() =>
            {
                var r = Go("Rifle");
                r.AddComponent<Animator>();
                var a = r.AddComponent<ArmControllerScript>();
                a.teamColorRenderer = r.AddComponent<MeshRenderer>();
                a.ShootSettings.ammo = 3;
                a.Components.sideMuzzle = a.Components.topMuzzle = a.Components.frontMuzzle = Go("Muzzle", r);
                a.Components.sideMuzzle.AddComponent<SpriteRenderer>();
                a.Components.lightFlash = Go("Flash", r).AddComponent<Light>();
                a.Spawnpoints.bulletSpawnPoint = r.transform;
                a.AudioClips.mainAudioSource = r.AddComponent<AudioSource>();
                return a;
            }) };
            // Soldier() gives the mgGun no launcher, so one is added to the instance here.
            var s = Object.Instantiate(EngineHost.MakeAsset(Soldier));
            var g = s.GetComponentInChildren<mgGun>();
            g.weaponLauncher = g.gameObject.AddComponent<WeaponLauncher>();
            var bot = s.AddComponent<Player>();                        // a bot's player sits on its soldier
            bot.init(false, 2, 2, "blue", 1, true);
            // The soldier's current gun controller must be the kit rifle set above.
            var arm = (ArmControllerScript)bot.soldier.gun.curGunController;
            bot.soldier.gun.isFiring = true;
            // Idle is replayed before each of five frames, and three shots empty the magazine
            // during them.
            for (int i = 0; i < 5; i++) { arm.GetComponent<Animator>().Play("Idle"); EngineHost.Step(); }
            Assert.Equal(0, arm.currentAmmo);
            // One further frame refills the magazine to its 3 rounds.
            EngineHost.Step();                                          // the reload animation refills the magazine
            Assert.Equal(3, arm.currentAmmo);
        }

        // B asks the master for the car A is driving: the master keeps A in it.
        [Fact]
        public void CMB_7_MasterRefusesAnOccupiedCar()
        {
            EngineHost.Reset();
            // ServerHost.Start returns the running web app and the URL the providers connect to.
            var (app, url) = Zalritor.Server.ServerHost.Start();
            try
            {
                Start(false);
                SoldierAndPool();
                // Layer 9 is named Player.
                EngineHost.SetLayerName(9, "Player");
                var (a, b) = Room(url);
                // A joins red with the default nick; B joins blue in car 1 as Bob.
                var (me, other, bGo) = Spawn(a, b, Props("red"), Props("blue", 1, "Bob"));
                var (_, car) = WalkInAndPressE(me);
                // A can look B's player up by its photon ID.
                Assert.Same(other, Game.s.getPlayerWithPhotonID(other.photonID));
                // Acting as B, sends RPCenterCar for car 1 with B's ID to the master, which is A.
                As(b, () => bGo.GetPhotonView().RPC("RPCenterCar", PhotonTargets.MasterClient, 1, other.photonID));
                // Nothing signals a refusal, so the test steps frames for one second of wall time
                // and then checks that A still drives the car.
                var until = System.DateTime.Now.AddSeconds(1);
                Until(() => System.DateTime.Now > until);
                Assert.Same(me, car.player);
                Assert.False(other.isInCar);
            }
            finally
            {
                // These statics are shared across tests, so they are cleared even when an
                // assertion fails.
                NetworkProvider.Current = null;
                PhotonNetwork.SendMonoMessageTargets = null;
                app.StopAsync(new System.Threading.CancellationTokenSource(200).Token).Wait();
            }
        }

        // The client's soldier prefab and a pool of one vacant car (CarManager, started with the game), with the HUD parts.
        static void SoldierAndPool()
        {
            // The game's car prefab list now holds the soldier, so the client spawns on foot.
            Settings.carPrefabs = new[] { EngineHost.MakeAsset(Soldier) };
            var pool = Go("CarManager");
            // CarManager stays inactive while its prefabs and spawn list are set, then is
            // activated.
            pool.SetActive(false);
            var cm = pool.AddComponent<CarManager>();
            // The pool's car is a pickup with NetCar, a CarCam and a trigger EntrySphere, the area
            // in which a soldier can enter.
            cm.carPrefabs = new[] { EngineHost.MakeAsset(() =>
            {
                var c = Car("Pickup");
                c.AddComponent<NetCar>(); c.AddComponent<CarCam>();
                Go("EntrySphere", c).AddComponent<SphereCollider>().isTrigger = true;
                return c;
            }) };
            var spawns = Go("CarSpawns");
            // The single car spawn is at x 10.
            Go("spot", spawns, 10, 0, 0);
            cm.Set("carSpawnsObj", spawns);
            pool.SetActive(true);
            // CarManager fills its pool when the game starts, so the event is raised here by hand.
            GameManager.s.OnGameStarted.Invoke();
            CanvasGame.s.carDash = Go("carDash");
            var pause = Go("PauseMenu");
            pause.SetActive(false);
            PauseMenuPanel.s = pause.AddComponent<PauseMenuPanel>();
        }

        static (mgSoldier, mgCar) WalkInAndPressE(Player me)
        {
            // Takes the first car of the pool.
            var car = (mgCar)CarManager.s.cars[0];
            // A kinematic car and a soldier without gravity keep the contact stable.
            car.rb.isKinematic = true;
            me.soldier.rb.useGravity = false;
            // Touching the EntrySphere must show the enter prompt before E is pressed.
            Assert.True(EngineHost.Contact(me.soldier.gameObject, car.transform.Find("EntrySphere").gameObject));
            Assert.Equal("Press 'E' to Enter Vehicle", CanvasGame.s.tInfoCenter.text);
            PressE();
            return (me.soldier, car);
        }

        // The driver dies with the car and jumps out: the car explodes once.
        [Fact]
        public void CMB_5_DrivenCarExplodesOnce()
        {
            EngineHost.Reset();
            Start();
            SoldierAndPool();
            var me = Join("red", true, 0);
            EngineHost.Step();
            var (soldier, car) = WalkInAndPressE(me);
            int deaths = 0;
            // Counts OnDeath invocations to check that the car explodes only once.
            car.OnDeath.AddListener(() => deaths++);
            // -200 is enough to kill the car outright.
            car.addHealth(-200, PlayerEntity.InjuryCause.Projectile);
            EngineHost.Step();
            // One frame later the driver is out of the car and dead.
            Assert.False(me.isInCar || soldier.isAlive);
            Assert.Equal(1, deaths);
        }

        /// <summary>
        /// E is held for one frame and released on the next, so the press and the release land in
        /// separate frames.
        /// </summary>
        static void PressE() { EngineHost.SetKey(KeyCode.E, true); EngineHost.Step(); EngineHost.SetKey(KeyCode.E, false); EngineHost.Step(); }

        // The client (A, master) walks up to a vacant pool car, presses E, and again; B, in the same room, hears the insert.
        [Fact]
        public void CMB_7_SoldierDrivesAVacantCarAndStepsOut()
        {
            EngineHost.Reset();
            var (app, url) = Zalritor.Server.ServerHost.Start();
            try
            {
                Start(false);
                SoldierAndPool();
                var (a, b) = Room(url);
                // A's props must be set before its player object is spawned.
                As(a, () => PhotonNetwork.player.SetCustomProperties(Props("red")));
                var me = As(a, () => PhotonNetwork.Instantiate("NetPlayer", Vector3.zero, Quaternion.identity, 0, null)).GetComponent<Player>();
                // Waits for A's player to get its photon ID and for B's Ghost copy of it to
                // appear.
                Until(() => me.photonID > 0 && Object.FindObjectOfType<Ghost>() != null);
                RoomStarted(Props("red"));
                var (soldier, car) = WalkInAndPressE(me);
                Assert.True(me.isInCar);
                Assert.Same(car, me.curEntity);
                Assert.Same(car, me.drivingCar);
                Assert.Equal("Player", car.tag);
                Assert.True(soldier.rb.isKinematic);
                Assert.True(CanvasGame.s.carDash.activeSelf);
                // While driving, the client publishes drivingCarID as "1" in its props.
                Assert.Equal("1", PhotonNetwork.player.CustomProperties["drivingCarID"]);
                // B's copy of A's player must receive masterInsertPlayer for car 1 with A's ID.
                Until(() => Object.FindObjectOfType<Ghost>().Heard.Contains($"masterInsertPlayer:1:{me.photonID}"));
                // A second E press makes the soldier step out.
                PressE();
                Assert.False(me.isInCar);
                Assert.Same(soldier, me.curEntity);
                Assert.True(car.isPickUp && !car.hasPlayer);
                // The soldier lands within 1 unit of the point 4 units to the car's left and 2
                // above it.
                Assert.True(Vector3.Distance(car.transform.position - car.transform.right * 4 + Vector3.up * 2, soldier.transform.position) < 1);
                Assert.False(CanvasGame.s.carDash.activeSelf);
                Assert.Equal("0", PhotonNetwork.player.CustomProperties["drivingCarID"]);
            }
            finally
            {
                NetworkProvider.Current = null;
                PhotonNetwork.SendMonoMessageTargets = null;
                app.StopAsync(new System.Threading.CancellationTokenSource(200).Token).Wait();
            }
        }
    }
}
