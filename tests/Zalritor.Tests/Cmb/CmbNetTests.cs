// CMB jobs that cross the network: spawn (CMB-1) and damage/kills (CMB-6), with two players in one room on the
// room server stand-in. The game runs as player A; player B's copies only record the RPCs they receive (CmbKit.Ghost).
using System;
using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;
using Zalritor.Net.Colyseus;
using Zalritor.Server;
using static Zalritor.Tests.Cmb.CmbKit;

namespace Zalritor.Tests.Cmb
{
    public class CmbNetTests : IDisposable
    {
        readonly WebApplication app;
        readonly string url;
        ColyseusProvider a, b;
        Player me, other;
        Ghost otherOnB, meOnB;

        public CmbNetTests() { (app, url) = ServerHost.Start(); }

        public void Dispose()
        {
            System.IO.File.WriteAllLines("/tmp/cmb_logs.txt", EngineHost.Logs);
            NetworkProvider.Current = null;
            PhotonNetwork.SendMonoMessageTargets = null;
            app.StopAsync(new CancellationTokenSource(200).Token).Wait();
        }

        // A (red, the game's client) and B (blue) each spawn their player prefab, as GameManager.startClient does.
        void Spawn(string teamB = "blue")
        {
            Map();
            (a, b) = Room(url);
            As(a, () => PhotonNetwork.player.SetCustomProperties(Props("red", 1, "Ann")));
            As(b, () => PhotonNetwork.player.SetCustomProperties(Props(teamB, 1, "Bob")));
            Until(() => a.GetPlayerById(2).CustomProperties["teamName"] != null);
            me = As(a, () => PhotonNetwork.Instantiate("NetPlayer", Vector3.zero, Quaternion.identity, 0, null)).GetComponent<Player>();
            var bGo = As(b, () => PhotonNetwork.Instantiate("NetPlayer", Vector3.zero, Quaternion.identity, 0, null));
            try {
            Until(() => me.photonID > 0 && bGo.GetPhotonView().viewID > 0 && Player.players.Count == 2
                && UnityEngine.Object.FindObjectsOfType<Ghost>().Length == 2);
            } catch { throw new Exception($"{me.photonID} {bGo.GetPhotonView().viewID} {Player.players.Count} {UnityEngine.Object.FindObjectsOfType<Ghost>().Length}"); }
            other = Player.players.Single(p => p != me);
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
    }
}
