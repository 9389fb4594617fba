// CMB jobs of the map's world on one machine (single player): the pickup car pool, self-destruct, asteroids and orbs,
// minions and the health drink, on CmbKit's map with the client in a car at the origin.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Zalritor.Tests.Cmb.CmbKit;

namespace Zalritor.Tests.Cmb
{
    /// <summary>
    /// Each test resets the engine, then builds the map and the client through Start before adding
    /// its own objects.
    /// </summary>
    public class CmbWorldTests
    {
        Player me;

        /// <summary>
        /// Builds CmbKit's map and one red client with id 1 in single-player battle. Optional
        /// prefab edits run first, so the client's car is made from the edited prefabs. One frame
        /// is stepped so the new scripts run.
        /// </summary>
        void Start(System.Action prefabs = null)
        {
            Map();
            // MakeAsset takes a function that returns a value, so the callback's edits are wrapped
            // and Settings is returned.
            if (prefabs != null) EngineHost.MakeAsset(() => { prefabs(); return Settings; });
            Game.isSinglePlayer = true;
            Game.s.gameState = GameState.Battle;
            me = new GameObject("Client").AddComponent<Player>();
            me.init(true, 1, 1, "red");
            // A kinematic body keeps the client's car where it was put while frames and seconds
            // are stepped.
            me.curEntity.rb.isKinematic = true;
            EngineHost.Step();
        }

        /// <summary>
        /// Two spawns, at x = 50 and x = -50, should each get one vacant pickup car when the
        /// game-started event fires.
        /// </summary>
        [Fact]
        public void CMB_8_GameStartPutsAVacantPickupCarOnEachSpawn()
        {
            EngineHost.Reset();
            Start();
            var spawns = Go("CarSpawns");
            Go("s1", spawns, 50); Go("s2", spawns, -50);
            GameManager.s.OnGameStarted.RemoveAllListeners();           // the flags' part is MODE-1's
            var cm = Go("CarManager").AddComponent<CarManager>();
            cm.Set("carSpawnsObj", spawns);
            cm.carPrefabs = Settings.carPrefabs;
            GameManager.s.OnGameStarted.Invoke();
            // Net ids follow the spawn order and start at 1.
            Assert.Equal(new[] { 1, 2 }, cm.cars.Select(c => c.netID));
            Assert.All(cm.cars, c => Assert.True(c.isBuilt && c.isPickUp && !c.hasPlayer));
            Assert.All(cm.cars, c => Assert.Equal("PickUpCar", c.tag));
            Assert.Equal(new[] { 50f, -50f }, cm.cars.Select(c => c.spawnTF.position.x));
            // The first car is returned because all the cars are vacant.
            Assert.Same(cm.cars[0], cm.getAvailableCar());
            // A negative amount is damage: 100 + (-30) leaves 70.
            cm.causeDamage(cm.cars[1], -30);
            Assert.Equal(70, cm.cars[1].health);
        }

        [Fact]
        public void CMB_9_SelfDestroyButtonBleedsTheCarThenDestroysIt()
        {
            EngineHost.Reset();
            Start();
            Settings.selfDestroyEnabled = true;
            EngineHost.StepSeconds(10);                              // resets are 10 s apart, counted from the start
            EngineHost.SetButton("SelfDestroy", true);
            EngineHost.Step();
            EngineHost.SetButton("SelfDestroy", false);
            // The reset message shows on the frame of the press, and the health bleed begins.
            Assert.Contains("..RESETING..", Informed());
            EngineHost.StepSeconds(3);
            Assert.InRange(me.curEntity.health, 50, 60);             // 0.3 a step
            // After 7.2 s of bleeding in all, the health is at or below 0 and one death is
            // counted.
            EngineHost.StepSeconds(4.2f);
            Assert.True(me.curEntity.health <= 0);
            Assert.Equal(1, me.deathsDone);
            // Pressing again right after the death hits the cooldown and gets the wait message
            // instead of a new reset.
            EngineHost.SetButton("SelfDestroy", true);
            EngineHost.Step();
            Assert.Contains("[You cannot Reset for 3 seconds]", Informed());
        }

        [Fact]
        public void CMB_11_ShotAsteroidBurstsIntoOrbsThatHealAndFuelTheClient()
        {
            EngineHost.Reset();
            Start();
            // A dashboard for CarDash with speed texts under Speedometer and the two turbo bubble
            // rects.
            var dash = Go("carDash");
            Go("CurSpeedTxt", Go("Speedometer", dash)).AddComponent<Text>();
            Go("RecordSpeedTxt", dash.transform.Find("Speedometer").gameObject).AddComponent<Text>();
            Go("TurboBubbles", dash).AddComponent<RectTransform>();
            Go("TurboBubblesOV", dash).AddComponent<RectTransform>().gameObject.AddComponent<Image>();
            dash.AddComponent<CarDash>();
            // The rock prefab bursts into Fragments and drops orbs that have no gravity and no
            // explode force, so they stay where they spawn.
            var rock = EngineHost.MakeAsset(() =>
            {
                var a = Go("Rock");
                a.tag = "Asteroid";
                a.AddComponent<Rigidbody>().useGravity = false;
                a.AddComponent<SphereCollider>();
                a.AddComponent<Exploder.ExploderObject>();
                var ast = a.AddComponent<Asteroid>();
                ast.heatExplode = 5;
                ast.spawnOnExplode = new[] { Go("Fragments") };
                var orb = Go("Orb");
                orb.AddComponent<Rigidbody>().useGravity = false;
                var o = orb.AddComponent<Orb>();
                o.explodeForce = 0;
                o.absorbSnds = new[] { AudioClip.Create("absorb", 4410, 1, 44100, false) };
                ast.orbPrefab = orb;
                return a;
            });
            var am = Go("Asteroids").AddComponent<AsteroidManager>();
            am.asteroidPrefabs = new[] { rock };
            am.planetTF = Go("Planet").transform;
            // Four asteroids are placed 20 to 30 from the planet with no height spread.
            am.totalAsteroids = 4; am.minArea = 20; am.maxArea = 30; am.heightRange = 0; am.sizeVary = 1;
            EngineHost.Step();
            var rocks = Object.FindObjectsOfType<Asteroid>();
            Assert.Equal(4, rocks.Length);
            var target = rocks[0];
            float sq = target.transform.localScale.sqrMagnitude;
            // The expected orb count is 1 + round(sq²), where sq is the squared length of the
            // scale; a unit scale (1,1,1) gives sq = 3 and 1 + 9 = 10 orbs.
            int orbs = 1 + Mathf.RoundToInt(sq * sq);
            var car = (mgCar)me.curEntity;
            // Regen and recharge are set to zero, so only absorbed orbs can change health and
            // turbo.
            car.health = 50; car.turboJuice = 0;
            car.healthRegenRate = car.turboJuiceRechargeRate = 0;
            // A mask of -1 takes in every layer, so the bullet can hit the asteroid whatever its
            // layer.
            Settings.bulletLayerMask = -1;
            var from = new Vector3(0, 2, 0);
            var b = Object.Instantiate(EngineHost.MakeAsset(() => Bullet()), from, Quaternion.identity);
            var proj = b.GetComponent<mgProjectile>();
            proj.impactObjects.Add(EngineHost.MakeAsset(() => Go("Asteroid")));
            // Fired from 2 above the origin straight at the chosen asteroid.
            proj.fire(me, b, false, (target.transform.position - from).normalized);
            EngineHost.StepSeconds(0.2f);
            Assert.False(target.gameObject.activeSelf);               // burst into fragments
            Assert.NotNull(GameObject.Find("Fragments(Clone)"));
            Assert.Equal(4, Object.FindObjectsOfType<Asteroid>().Length);
            target.doHit(1);                                           // hit again before it is gone: no second burst
            Assert.Equal(4, Object.FindObjectsOfType<Asteroid>().Length);
            EngineHost.StepSeconds(4);
            Assert.Empty(Object.FindObjectsOfType<Orb>());
            // Each orb adds 10 health and 10 turbo, capped at 100; with 10 orbs, health is
            // min(100, 150) = 100 and turbo is 100.
            Assert.Equal(Mathf.Min(100, 50 + 10 * orbs), car.health, 0.01);
            Assert.Equal(Mathf.Min(100, 10 * orbs), car.turboJuice, 0.01);
        }

        [Fact]
        public void CMB_12_MinionsEscortTheOwnerAndShootWhereItAims()
        {
            EngineHost.Reset();
            // The car prefab gets 2 minions, a bot brain and a disabled Minion, before the
            // client's car is made from it.
            Start(() =>
            {
                var car = Settings.carPrefabs[0];
                car.GetComponent<mgCar>().numMinions = 2;
                car.AddComponent<BotBrain>();
                car.AddComponent<Minion>().enabled = false;
            });
            EngineHost.Step();
            // The client's own car also carries the prefab's disabled Minion, so only the enabled
            // copies count as escorts.
            var minions = Object.FindObjectsOfType<Minion>().Where(m => m.enabled).ToArray();
            Assert.Equal(2, minions.Length);
            Assert.All(minions, m => Assert.Equal("Minion", m.tag));
            Assert.All(minions, m => Assert.StartsWith("Minion ", m.GetComponent<Player>().nickname));
            // Once the owner moves to x = 100, both minions should come within 6 of it after 5 s,
            // one on each side.
            me.curEntity.tf.position = new Vector3(100, 0, 0);
            EngineHost.StepSeconds(5);
            Assert.All(minions, m => Assert.InRange(m.tf.position.x, 94f, 106f));
            Assert.NotEqual(minions[0].tf.position.x > 100, minions[1].tf.position.x > 100);
            // Holding the left button makes the owner fire. Each minion then shares the owner's
            // aim point and has a projectile of its own in the scene.
            EngineHost.SetMouseButton(0, true);
            EngineHost.StepSeconds(0.5f);
            var owner = me.curEntity.gun;
            Assert.True(owner.isFiring);
            Assert.All(minions, m => Assert.Equal(owner.aimPos, m.GetComponent<mgCar>().gun.aimPos));
            Assert.All(minions, m => Assert.Contains(Object.FindObjectsOfType<mgProjectile>(), p => p.player == m.GetComponent<Player>()));
        }

        [Fact]
        public void CMB_14_ClientDrinksTheHealthPickupWithE()
        {
            EngineHost.Reset();
            Start();
            var drink = Go("Health", null, 0, 0, 3);
            // The drink stays inactive while its parts are added, so it wakes with its collider
            // and trigger already set.
            drink.SetActive(false);
            drink.AddComponent<AudioSource>();
            drink.AddComponent<MeshRenderer>();
            var h = drink.AddComponent<HealthPickup>();
            h.collider = drink.AddComponent<BoxCollider>();
            h.trigger = drink.AddComponent<SphereCollider>();
            h.trigger.isTrigger = true;
            drink.SetActive(true);
            me.curEntity.health = 50;
            // Touching the trigger with the client car's box collider brings up the prompt on the
            // next frame.
            Assert.True(EngineHost.Contact(h.trigger, me.curEntity.GetComponent<BoxCollider>()));
            EngineHost.Step();
            Assert.Contains("Press E to Drink", Informed());
            EngineHost.SetKey(KeyCode.E, true);
            EngineHost.Step();
            // E adds 25 health: 50 becomes 75.
            Assert.InRange(me.curEntity.health, 75, 75.1f);
            // Right after drinking, the renderer and the trigger are off; the object itself is
            // gone about 4 s later.
            Assert.False(drink.GetComponent<MeshRenderer>().enabled || h.trigger.enabled);
            EngineHost.StepSeconds(4.1f);
            Assert.False(drink);
        }
    }
}
