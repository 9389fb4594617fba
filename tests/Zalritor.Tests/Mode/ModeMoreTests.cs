// MODE jobs: bots, aircraft carrier and planet gravity (the others are in ModeTests.cs).
using System.Linq;
using UnityEngine;
using Xunit;
using static Zalritor.Tests.Mode.ModeScene;
using VehWorld = Zalritor.Tests.Veh.VehWorld;

namespace Zalritor.Tests.Mode
{
    public class ModeMoreTests
    {
        // A driven car prefab with a gun and a bot brain steered by its child "NavBot", as the bots' prefabs are.
        static GameObject BotCar() => VehWorld.CarPrefab(c =>
        {
            var gun = Go("Gun", c, 0, 1.2f, 0).Add<mgGun>();
            gun.firePoint = Go("FirePoint", gun.gameObject, 0, 0, 2).transform;
            gun.weaponLauncher = gun.gameObject.Add<WeaponLauncher>(w => w.projectilePrefab = Cmb.CmbKit.Bullet());
            Go("NametagPos", c, 0, 3, 0);
            c.Add<BotBrain>();
            Go("NavBot", c).Add<NavBot>();
        });

        // Alone on the test map: two named enemy bots spawn at the enemy side, chase the client and shoot. A race bot
        // gets the level's speed bonus once; after a player joins and leaves, the bots come again, once, with their speeds.
        [Fact]
        public void MODE_6_BotsSpawnChaseAndShootTheClient()
        {
            EngineHost.Reset();
            var client = SinglePlayer(PlayMode.Arena, extra: g =>
            {
                g.GetComponent<Game>().startInEditorTestMapMode = true;
                Object.FindObjectOfType<GameData>().settings.carPrefabs = new[] { BotCar(), BotCar() };
                Go("Ground", null, 0, -0.5f, 0).Add<BoxCollider>(c => c.size = new Vector3(2000, 1, 2000));
                Go("BotManager").Add<BotManager>(m => { m.totalBots = 2; m.assignNicknames = new[] { "Ann", "Bob" };
                    m.blueSpawnTF = Go("blueSpawn", null, 0, 1, 80).transform; m.redSpawnTF = Go("redSpawn").transform; });
            });
            EngineHost.StepSeconds(4);
            var bots = BotManager.s.bots;
            Assert.Equal(new[] { "Ann", "Bob" }, bots.Select(b => b.nickname));
            Assert.All(bots, b => Assert.Contains(b, Game.s.otherPlayers));
            Assert.All(bots, b => Assert.Equal("blue", b.teamName));
            EngineHost.StepSeconds(9);
            foreach (var b in bots)
            {
                Assert.Equal((BotBrain.Intention.AttackClient, BotBrain.IntentMode.ShootAt), (b.curEntity.botBrain.intent, b.curEntity.botBrain.intentMode));
                Assert.InRange(Vector3.Distance(b.tf.position, client.tf.position), 0, 45);
                Assert.True(b.curEntity.gun.timeOfLastShot > 0);
            }
            var racer = bots[0].drivingCar;
            racer.isRaceBot = true; racer.throttleCoef = 1; Game.s.unlockLevel = 2; Go("Paths").Add<Paths>();
            EngineHost.Step(5);
            Assert.Equal(1.1f, racer.throttleCoef, 4);                      // the level's bonus once, not once a step
            foreach (var car in GameData.s.settings.carPrefabs) car.GetComponent<mgCar>().useParachuteSpawn = false;
            for (int i = 0; i < 2; i++)                                     // a player joins and leaves, the second time before the bots are out
            {
                BotManager.s.otherPlayerJoinedRoom();
                BotManager.s.allPlayersLeftRoom();
                EngineHost.StepSeconds(0.5f);
            }
            EngineHost.StepSeconds(5);
            Assert.Equal(new[] { "Ann", "Bob" }, BotManager.s.bots.Select(b => b.nickname));
            Assert.Equal(client.curEntity.throttleCoef + 0.07f, BotManager.s.bots[1].curEntity.throttleCoef, 4);   // + variance · botSpeedCoef
            NoErrors();
        }
    
        // A jet launched from its team's carrier: at "spawnPos", the camera behind it, on the runway (deck trigger)
        // with its heading locked until it leaves the deck. A planet pulls bodies to its centre with G·M·m/R², and
        // LookUp turns an object along the planet's up.
        [Fact]
        public void MODE_9_JetLaunchesFromCarrierAndPlanetPulls()
        {
            EngineHost.Reset();
            mgPlanet planet = null; Transform sign = null; Rigidbody crate = null;
            var client = SinglePlayer(PlayMode.Arena, extra: g =>
            {
                g.GetComponent<Game>().assignGravity = 0;
                EngineHost.SetLayerName(VehWorld.GroundLayer, "Ground");
                Go("Ground", null, 0, -0.5f, 0).Add<BoxCollider>(c => c.size = new Vector3(2000, 1, 2000)).gameObject.layer = VehWorld.GroundLayer;
                var pause = Go("PauseMenu");
                pause.SetActive(false);
                PauseMenuPanel.s = pause.Add<PauseMenuPanel>();
                var deck = Go("Carrier", GameObject.Find("BaseTeam-red"), 0, 0, 20);
                deck.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(20, 2, 60); });
                deck.Add<AircraftCarrier>(c => { c.teamName = TeamName.Red; c.runwaySnd = VehWorld.Clip("runway"); });
                Object.FindObjectOfType<GameData>().settings.carPrefabs[0] = VehWorld.CarPrefab(c =>
                {
                    c.GetComponent<mgCar>().pentityType = PentityType.Jet;
                    c.Add<JetParams>(j => j.trailRenderers = new TrailRenderer[0]);
                });
                planet = Go("Planet", null, 0, -20000, 0).Add<mgPlanet>(p => p.gravityEnabled = true);
                sign = Go("Sign", null, 100, -20000, 0).Add<LookUp>().transform;
                crate = Go("Crate", null, 100, 50, 0).Add<Rigidbody>();
            });
            var jet = client.drivingCar;
            var spawn = GameObject.Find("BaseTeam-red/spawnPos").transform;
            jet.jetParams.aircraftCarrier.init(jet);
            Assert.Equal(spawn.position, jet.tf.position);
            Assert.Equal(spawn.position - spawn.forward * 20 + Vector3.up * 10, Game.s.cam.transform.position);
            jet.jetParams.isOnRunway = false;
            EngineHost.StepSeconds(0.1f);
            Assert.True(jet.jetParams.isOnRunway);
            jet.tf.Rotate(0, 30, 0);
            EngineHost.Step();
            Assert.Equal(spawn.rotation, jet.tf.rotation);
            jet.tf.position += Vector3.up * 30;
            EngineHost.StepSeconds(0.1f);
            Assert.False(jet.jetParams.isOnRunway);
            Assert.Equal(1f, Vector3.Dot(Vector3.right, sign.forward), 4);
            planet.addRigidbody(crate);
            EngineHost.Step();
            Assert.Equal(-6.67408f * 1.5e9f / 20000 / 20000 * Time.fixedDeltaTime, crate.linearVelocity.y, 3);
            NoErrors();
        }
    }
}
