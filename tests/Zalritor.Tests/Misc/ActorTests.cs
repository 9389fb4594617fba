// MISC-10..13: event relays and lifecycle logger, pedestrians, waypoint traffic, closest-enemy tracker;
// the health pickup (CMB-14) and the soldier bot's NavMesh walk (MODE-6).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Zalritor.Tests.Misc
{
    public class ActorTests
    {
        static UnityEvent Counting(List<string> log, string what) { var e = new UnityEvent(); e.AddListener(() => log.Add(what)); return e; }

        [Fact]
        public void MISC_10_TriggerMouseAndLifecycleRelays()
        {
            EngineHost.Reset();
            var log = new List<string>();
            var zone = M.Go("zone", false); zone.AddComponent<BoxCollider>().isTrigger = true;
            var te = zone.AddComponent<TriggerEvent>(); te.onEnter = Counting(log, "enter"); te.onExit = Counting(log, "exit");
            var ta = zone.AddComponent<Quest.TriggerAction>(); ta.colliderTags = new List<string> { "Player" };
            ta.action = Counting(log, "action"); ta.delayedAction = Counting(log, "delayed"); ta.delay = 0.5f;
            var me = zone.AddComponent<MouseEvents>(); me.onMouseDown = Counting(log, "down"); me.onMouseExit = null;
            var ge = zone.AddComponent<GameObjEvents>();
            ge.OnAwakeAction = Counting(log, "awake"); ge.OnStartAction = Counting(log, "start"); ge.OnDisableAction = Counting(log, "disable");
            zone.AddComponent<dbObjEvents>();
            zone.SetActive(true);
            var other = M.Go("other"); other.transform.position = Vector3.right * 10; other.AddComponent<BoxCollider>(); other.AddComponent<Rigidbody>().useGravity = false;
            var player = M.Go("player"); player.transform.position = Vector3.right * 20; player.tag = "Player"; player.AddComponent<BoxCollider>(); player.AddComponent<Rigidbody>().useGravity = false;
            EngineHost.Step();
            EngineHost.Contact(other, zone);
            Assert.Equal(other.GetComponent<Collider>(), te.otherCol);
            EngineHost.Contact(player, zone); EngineHost.Contact(player, zone, false);
            zone.SendMessage("OnMouseDown"); zone.SendMessage("OnMouseExit");
            EngineHost.StepSeconds(0.5f);
            zone.SetActive(false);
            Assert.Equal(new[] { "awake", "start", "enter", "enter", "action", "exit", "down", "delayed", "disable" }, log);
            Assert.Contains(EngineHost.Logs, l => l.StartsWith("OnDisable zone"));
            M.NoErrors();
        }

        [Fact]
        public void MISC_11_PedestriansWanderAndHideFarAway()
        {
            EngineHost.Reset();
            var cam = M.Go("cam"); cam.tag = "MainCamera"; cam.AddComponent<Camera>();
            var ground = M.Go("ground"); var box = ground.AddComponent<BoxCollider>(); box.size = new Vector3(1000, 1, 1000); box.center = Vector3.down * 0.5f;
            var ped = M.Go("ped", false);
            M.Go("model", false, ped.transform);
            var p = ped.AddComponent<Pedestrian>();
            ped.SetActive(true);
            EngineHost.Step();
            Assert.True(ped.transform.GetChild(0).gameObject.activeSelf);
            Assert.Equal(0f, ped.transform.position.y, 3);
            Assert.InRange(ped.transform.position.magnitude, 0, 200);
            var walked = false;
            for (int i = 0; i < 300 && !walked; i++) { EngineHost.Step(); walked = ped.GetComponent<Animator>().GetBool("isWalking"); }
            Assert.True(walked);
            cam.transform.position = ped.transform.position + Vector3.up * 500;
            EngineHost.StepSeconds(1.1f);
            Assert.False(ped.transform.GetChild(0).gameObject.activeSelf);
            p.getEaten();
            Assert.False(ped.GetComponent<Wander>().enabled || ped.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled);
            p.revive();
            Assert.True(ped.GetComponent<Wander>().enabled && ped.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled);
            M.NoErrors();
        }
    
        [Fact]
        public void MISC_12_TrafficTeleportsToWaypointsAndDrivesOn()
        {
            EngineHost.Reset();
            var scene = M.Go("scene", false);
            scene.AddComponent<WaypointManager>();
            var wps = new Waypoint[2];
            for (int i = 0; i < 2; i++) { wps[i] = M.Go("wp" + i, true, scene.transform).AddComponent<Waypoint>(); wps[i].transform.position = new Vector3(0, 0, 50 * i); }
            wps[0].connectionPoints = new List<Waypoint> { wps[1] }; wps[1].connectionPoints = new List<Waypoint> { wps[0] };
            var cars = M.Go("cars", true, scene.transform);
            var settings = ScriptableObject.CreateInstance<DriverSettings>(); settings.speed = 1;
            for (int i = 0; i < 2; i++) M.Go("car" + i, true, cars.transform).AddComponent<HoleIO.Driver>().settings = settings;
            scene.AddComponent<HoleIO.DriverManager>().carsContainer = cars;
            scene.SetActive(true);
            EngineHost.Step();
            var car0 = scene.transform.Find("car0");
            Assert.Equal((Vector3.zero, new Vector3(0, 0, 50)), (car0.position, scene.transform.Find("car1").position));
            Assert.False(cars.activeSelf);
            EngineHost.StepSeconds(1f);
            Assert.InRange(car0.position.z, 10, 50);
            M.NoErrors();
        }

        [Fact]
        public void MISC_13_TrackerFindsTheClosestEnemyIncludingLaterOnes()
        {
            EngineHost.Reset();
            var cam = M.Go("cam"); cam.tag = "MainCamera"; cam.AddComponent<Camera>();
            var far = M.Go("far"); far.tag = "Enemy"; far.transform.position = new Vector3(0, 0, 100);
            cam.AddComponent<EnemyFinder>();
            EngineHost.Step();
            Assert.Equal(far, EnemyFinder.closestEnemy);
            var near = M.Go("near"); near.tag = "Enemy"; near.transform.position = new Vector3(0, 0, 10);
            EngineHost.StepSeconds(0.3f);
            Assert.Equal(near, EnemyFinder.closestEnemy);
            M.NoErrors();
        }

        [Fact]
        public void MODE_6_SoldierBotWarpsToTheNavMeshAndWalksToTheCamera()
        {
            EngineHost.Reset();
            var cam = M.Go("cam"); cam.tag = "MainCamera"; cam.AddComponent<Camera>(); cam.transform.position = new Vector3(0, 1.7f, 40);
            var box = M.Go("ground").AddComponent<BoxCollider>(); box.size = new Vector3(1000, 1, 1000); box.center = Vector3.down * 0.5f;
            var bot = M.Go("bot", false); bot.transform.position = new Vector3(0, 3, 0);
            var rb = bot.AddComponent<Rigidbody>();
            var nav = bot.AddComponent<NavMeshController>();
            bot.SetActive(true);
            Assert.False(nav.enabled);   // waits for mgSoldier to enable it
            nav.enabled = true;
            EngineHost.StepSeconds(0.2f);
            Assert.Equal(0f, bot.transform.position.y, 3);
            Assert.True(rb.isKinematic);
            var speed = bot.GetComponent<UnityEngine.AI.NavMeshAgent>().speed;
            Assert.True(speed >= 0.5f && speed * 2 == System.MathF.Round(speed * 2));   // id / 2
            EngineHost.StepSeconds(2f);
            Assert.True(bot.transform.position.z > 0.5f && bot.transform.position.y < 0.01f);
            M.NoErrors();
        }
    }
}
