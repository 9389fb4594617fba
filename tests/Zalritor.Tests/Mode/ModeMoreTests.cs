// MODE jobs: play modes (defend), bots, aircraft carrier and planet gravity.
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

        // Alone on the test map: two named enemy bots spawn at the enemy side, chase the client and shoot.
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
            NoErrors();
        }
    }
}
