// CMB jobs on one machine (single player): the map's objects from CmbKit, a client and an enemy player in cars,
// driven by frames, contacts and the scripts' own calls.
using System.Linq;
using UnityEngine;
using Xunit;
using static Zalritor.Tests.Cmb.CmbKit;

namespace Zalritor.Tests.Cmb
{
    public class CmbTests
    {
        Player me, enemy;

        // The map with the client (red) at the origin and an enemy (blue) 30 ahead, both in cars.
        void Start(bool withEnemy = true)
        {
            Map();
            Game.isSinglePlayer = true;
            Game.s.gameState = GameState.Battle;
            me = NewPlayer("red", true, 1);
            me.curEntity.tf.position = Vector3.zero;
            if (withEnemy) { enemy = NewPlayer("blue", false, 2); enemy.curEntity.tf.position = new Vector3(0, 0, 30); }
            EngineHost.Step();
        }

        static Player NewPlayer(string team, bool client, int id)
        {
            var p = new GameObject(client ? "Client" : "Other" + id).AddComponent<Player>();
            p.init(client, id, id, team);
            if (!client) Game.s.addOtherPlayer(p);
            return p;
        }

        // A bullet root (tag "Bullet", as Lake.cs reads it) fired by the given player.
        static mgProjectile BulletOf(Player p, Vector3 at)
        {
            var b = Object.Instantiate(EngineHost.MakeAsset(() => Bullet()), at, Quaternion.identity);
            b.tag = "Bullet";
            b.AddComponent<SphereCollider>();
            var proj = b.GetComponent<mgProjectile>();
            proj.player = p;
            return proj;
        }

        [Fact]
        public void CMB_13_ClientBulletOnTheHeartScoresAValentineAndMovesIt()
        {
            EngineHost.Reset();
            Start(false);
            var heart = Go("Heart", null, 0, 300, 800);
            heart.AddComponent<SphereCollider>();
            heart.AddComponent<Rigidbody>().useGravity = false;
            var h = heart.AddComponent("Zalritor.Heart");
            h.Set("detonator", EngineHost.MakeAsset(() => Go("Detonator")));
            EngineHost.Step();
            Assert.True(EngineHost.Contact(heart, BulletOf(me, heart.transform.position).gameObject));
            EngineHost.Step();
            Assert.Equal(50, me.xpEarned);
            Assert.Equal("Valentine +50xp", CanvasGame.s.tXPmsg.text);
            Assert.NotNull(GameObject.Find("Detonator(Clone)"));
            Assert.False(heart);
            var next = GameObject.Find("Heart(Clone)").transform.position;
            Assert.InRange(next.z, 500, 1300);
            Assert.InRange(next.y, 300, 500);
        }

        // A remote shot shows along the direction it came with; a slow frame scales a bullet's damage by the blend.
        [Fact]
        public void CMB_3_RemoteShotKeepsItsDirectionAndSlowFrameDamageBlends()
        {
            EngineHost.Reset();
            Start();
            var gun = enemy.curEntity.gun;
            var ctl = Go("Rifle").AddComponent<TestGun>();
            gun.curGunController = ctl;
            gun.showFire(Vector3.zero, Vector3.left);
            Assert.Equal(Vector3.left, ctl.shown);
            Settings.multiplyBulletDmgByFPS = true;
            Settings.multiplyBulletDmgByFPSCoef = 0.5f;
            EngineHost.FrameDelta = 0.0334f;                          // twice the normal frame time
            EngineHost.Step();
            var b = BulletOf(me, Vector3.zero);
            float d = b.damage;
            b.fire(me, b.gameObject);
            Assert.Equal(d * 1.5f, b.damage, 3);
        }

        // A soldier's gun that turns an aim object outside the soldier finds its soldier all the same.
        [Fact]
        public void CMB_3_SoldierGunTurningAnOutsideObjectFindsItsSoldier()
        {
            EngineHost.Reset();
            Map();
            var s = Go("Soldier");
            s.AddComponent<Rigidbody>();
            var soldier = s.AddComponent<mgSoldier>();
            soldier.camHolderTF = Go("CamHolder", s).transform;
            var gun = Go("Gun", s).AddComponent<mgGun>();
            gun.rotateObj = Go("Aim");
            gun.init();
            Assert.Same(soldier, gun.pentity);
        }

        // A bot's bullet with team blasts hits a vacant pickup car; the client rams a car nobody drives that is no pickup.
        [Fact]
        public void CMB_6_DriverlessCarsTakeBotShotsAndRamsWithoutFault()
        {
            EngineHost.Reset();
            Start(false);
            var spawns = Go("CarSpawns");
            Go("s1", spawns, 50);
            GameManager.s.OnGameStarted.RemoveAllListeners();           // the flags' part is MODE-1's
            var cm = Go("CarManager").AddComponent<CarManager>();
            cm.Set("carSpawnsObj", spawns);
            cm.carPrefabs = Settings.carPrefabs;
            GameManager.s.OnGameStarted.Invoke();
            var bot = NewPlayer("blue", false, 2);
            bot.isBot = true;
            var b = BulletOf(bot, Vector3.zero);
            b.pentity = bot.curEntity;
            b.damageBlasts = new[] { EngineHost.MakeAsset(() => Go("Blast")) };
            b.causeDamage(bot.curEntity, cm.cars[0], -20, Vector3.zero);
            Assert.Equal(80, cm.cars[0].health);
            EngineHost.SetLayerName(10, "Vehicle");
            var car = Object.Instantiate(Settings.carPrefabs[0], new Vector3(0, 0, 3), Quaternion.identity);
            var zone = Go("DmgZone", car);
            zone.layer = 10;
            zone.AddComponent<BoxCollider>();
            zone.AddComponent("Zalritor.CarDmgZone");
            Assert.True(EngineHost.Contact(me.curEntity.GetComponent<BoxCollider>(), zone.GetComponent<BoxCollider>()));
            Assert.DoesNotContain(EngineHost.Logs, l => l.Contains("CarDmgZone"));
        }

        // A mine (a bot entity carrying its projectile) dropped by the client near the enemy.
        static ExplosiveMine Mine(Vector3 at)
        {
            var m = Go("Mine", null, at.x, at.y, at.z);
            m.SetActive(false);
            m.AddComponent<Rigidbody>().isKinematic = true;
            var pe = m.AddComponent<PlayerEntity>();
            pe.enableIfClient = pe.enableIfNotClient = pe.activateOnInitObjs = pe.deactivateOnDeathObjs = pe.deactivateInWater = new GameObject[0];
            pe.enableCompsIfClient = new MonoBehaviour[0];
            m.AddComponent<Player>();
            var proj = m.AddComponent<mgProjectile>();
            proj.explodeDistThresh = 10; proj.life = 60;
            proj.blueFX = Go("blueFX", m); proj.redFX = Go("redFX", m);
            foreach (var fx in new[] { proj.blueFX, proj.redFX }) { fx.AddComponent<Light>(); fx.AddComponent<TrailRenderer>(); }
            var mine = m.AddComponent<ExplosiveMine>();
            m.AddComponent<BotBrain>();
            mine.explosionObj = EngineHost.MakeAsset(() => Go("MineBlast"));
            mine.hideOnExplodeObjs = new[] { Go("Body", m) };
            Go("NametagPos", m);
            Go("Gun", m).AddComponent<mgGun>().firePoint = m.transform;
            mine.launchSounds = new AudioClip[0];
            m.SetActive(true);
            return mine;
        }

        // The container's guns woke before the soldier had its gun; Gunventory.init hands it on.
        [Fact]
        public void CMB_4_GunventoryHandsTheSoldiersGunToTheContainerGuns()
        {
            EngineHost.Reset();
            Map();
            var s = Go("Soldier");
            s.SetActive(false);
            s.AddComponent<Rigidbody>();
            var soldier = s.AddComponent<mgSoldier>();
            soldier.camHolderTF = Go("CamHolder", s).transform;
            Go("Gun", s).AddComponent<mgGun>();
            var box = Go("Guns", s);
            Go("Rifle", box).AddComponent<TestGun>();
            Go("Pistol", box).AddComponent<TestGun>();
            var container = box.AddComponent<GunventoryContainer>();
            var inv = Go("Gunventory", s).AddComponent<Gunventory>();
            s.SetActive(true);
            Assert.Null(container.guns[0].mgGun);                     // woke before the soldier had its gun
            soldier.init();
            inv.init(soldier, container);
            Assert.All(container.guns, g => Assert.Same(soldier.gun, g.mgGun));
            Assert.Same(container.guns[0], soldier.gun.curGunController);
            inv.changeGun(1);
            Assert.Equal(1, inv.currentGunID);
            Assert.Same(container.guns[1], soldier.gun.curGunController);
            Assert.Equal(new[] { false, true }, container.guns.Select(g => ((TestGun)g).equipped));
        }

        [Fact]
        public void CMB_10_MineArmsAndBlowsUpNearAnEnemy()
        {
            EngineHost.Reset();
            Start();
            enemy.curEntity.rb.isKinematic = true;                   // the enemy waits beside the mine
            var mine = Mine(new Vector3(0, 0, 28));
            EngineHost.StepSeconds(2.2f);
            Assert.True(mine.timeAlive > 2);                         // armed: its projectile flies with it
            Assert.Null(GameObject.Find("MineBlast(Clone)"));        // while the enemy stays
            enemy.curEntity.tf.position = new Vector3(0, 0, 45);     // and leaves
            EngineHost.Step(2);
            Assert.NotNull(GameObject.Find("MineBlast(Clone)"));
            Assert.False(mine.hideOnExplodeObjs[0].activeSelf);
            EngineHost.StepSeconds(16);
            Assert.False(mine);
        }
    }

    /// <summary>A container weapon (the kit's guns need the soldier's rig; this one only records being equipped).</summary>
    public class TestGun : GunController
    {
        public bool equipped;
        public Vector3? shown;
        public override void showFire(mgGun g, Vector3? dir) => shown = dir;
        public override mgProjectile projectile => null;
        public override bool isAiming { get; set; }
        public override int totalAmmo { get; set; }
        public override int currentAmmo { get; set; }
        public override void equip(bool b) => equipped = b;
        public override bool CanShoot() => true;
        public override bool CanThrowGrenade() => true;
        public override void SetMeleeMode(bool b) { }
    }

    static class GoExt
    {
        public static Component AddComponent(this GameObject g, string type) => g.AddComponent(typeof(Game).Assembly.GetType(type));
    }
}
