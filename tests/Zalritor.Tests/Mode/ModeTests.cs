// MODE jobs: capture the flag, soccer, race, start lights, play modes, bots, remote sync, room events, carrier and planet.
using System.Linq;
using UnityEngine;
using Xunit;
using static Zalritor.Tests.Mode.ModeScene;

namespace Zalritor.Tests.Mode
{
    public class ModeTests
    {
        [Fact]
        public void MODE_1_GrabEnemyFlagAndCaptureAtOwnBase()
        {
            EngineHost.Reset();
            var client = SinglePlayer(PlayMode.Arena);
            var g = Game.s;
            NoErrors();
            Assert.Equal("red", client.teamName);
            g.startGameState(GameState.Battle);
            EngineHost.Step(2);
            var blue = FlagManager.s.flagBlue;
            System.IO.File.WriteAllLines("/tmp/modetests/log.txt", EngineHost.Logs);
            Assert.True(blue.attachedToBase);
            EngineHost.Contact(client.curEntity.gameObject, blue.gameObject);
            Assert.Same(client.curEntity, blue.ownerPentity);
            Assert.Same(blue, client.curEntity.flagAttached);
            Assert.False(blue.attachedToBase);
            Assert.Equal("You grabbed blue flag!", g.lastInformMsg);
            EngineHost.Contact(client.curEntity.gameObject, Base.red.triggerObj);
            Assert.Equal(1, g.teamRedFlags);
            Assert.Equal(1, client.flagsWon);
            Assert.Equal(GameState.FlagCaptured, g.gameState);
            Assert.True(blue.attachedToBase);
        }
    }
}
