// CMB jobs that cross the network: spawn (CMB-1) and damage/kills (CMB-6), with two players in one room on the
// room server stand-in. The game runs as player A; player B's copies only record the RPCs they receive (CmbKit.Ghost).
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
using Zalritor.Net.Colyseus;
using static Zalritor.Tests.Cmb.CmbKit;

namespace Zalritor.Tests.Cmb
{
    public class CmbNetTests : ServerTest
    {
        ColyseusProvider a, b;
        Player me, other;
        Ghost otherOnB, meOnB;

        public CmbNetTests() { Server(); }

        // A (red, the game's client) and B (blue) each spawn their player prefab, as GameManager.startClient does.
        void Spawn(string teamB = "blue")
        {
            Player.players.RemoveAll(p => !p);   // players of earlier tests that never woke (no OnDestroy)
            Map();
            (a, b) = Room(url);
            phpLogin.formNickname = "Ann";
            GameObject bGo;
            (me, other, bGo) = CmbKit.Spawn(a, b, Props("red", 1, "Ann"), Props(teamB, 1, "Bob"));
            otherOnB = bGo.GetComponent<Ghost>();
            meOnB = UnityEngine.Object.FindObjectsOfType<Ghost>().Single(x => x != otherOnB);
        }

        [Fact]
        public void CMB_1_SpawnMakesTheLocalAndTheRemotePlayersCars()
        {
            EngineHost.Reset();
            Spawn();
            Assert.Same(me, Game.s.client);
            Assert.True(me.isClient);
            Assert.False(other.isClient);
            Assert.Equal(new[] { other }, Game.s.otherPlayers);
            Assert.Equal("Player", me.curEntity.tag);
            Assert.Equal("Enemy", other.curEntity.tag);
            Assert.Same(me.drivingCar, me.curEntity);
            Assert.True(me.isInCar && me.isAlive);
            Assert.Equal((TeamName.Red, TeamName.Blue), (me.teamNameEnum, other.teamNameEnum));
            Assert.True(other.isEnemy);
            Assert.Equal("Bob", other.nickname);
            Assert.Contains(other.gameObject, PhotonNetwork.SendMonoMessageTargets);
        }
    
        // B's shot reaches A: A's machine applies it to its own car, announces the new health and, at 0, the kill.
        [Fact]
        public void CMB_6_DamageFromTheOtherPlayerKillsTheClientAndIsAnnounced()
        {
            EngineHost.Reset();
            Spawn();
            As(b, () => otherOnB.GetComponent<PhotonView>().RPC("RPCdoDamage", PhotonTargets.All, other.photonID, me.photonID, -40f, Vector3.zero));
            Until(() => otherOnB.Heard.Contains($"newHealth:{me.photonID}:60"));
            Assert.InRange(me.curEntity.health, 60, 60.5f);
            As(b, () => otherOnB.GetComponent<PhotonView>().RPC("RPCdoDamage", PhotonTargets.All, other.photonID, me.photonID, -70f, Vector3.zero));
            Until(() => otherOnB.Heard.Contains($"newKill:{other.photonID}:{me.photonID}"));
            Assert.Equal(1, other.killsWon);
            Assert.False(me.curEntity.isAlive);
            Assert.Equal(1, me.deathsDone);
            Assert.Contains("Ann was killed by Bob!", Informed());
        }

        // A's hit on B is sent to B's machine and not applied on A's; B's kill report gives A the kill and XP.
        [Fact]
        public void CMB_6_ClientHitGoesToTheVictimAndItsKillReportScores()
        {
            EngineHost.Reset();
            Spawn();
            Assert.Equal(-25f, me.doDamage(other.curEntity, -25f, Vector3.zero, PlayerEntity.InjuryCause.Projectile));
            Until(() => meOnB.Heard.Contains($"doDamage:{me.photonID}:{other.photonID}:-25"));
            Assert.Equal(100, other.curEntity.health);
            As(b, () => otherOnB.GetComponent<PhotonView>().RPC("RPCnewHealth", PhotonTargets.All, other.photonID, 0f));
            As(b, () => otherOnB.GetComponent<PhotonView>().RPC("RPCnewKill", PhotonTargets.All, me.photonID, other.photonID));
            Until(() => me.killsWon == 1);
            Assert.False(other.curEntity.isAlive);
            Assert.True(me.xpEarned > 0);
            Assert.Equal("1", PhotonNetwork.player.CustomProperties["killsWon"]);
        }
    }
}
