// MODE jobs: capture the flag, soccer, race, start lights, play modes, bots, remote sync, room events, carrier and planet.
using System.Linq;
using UnityEngine;
using Xunit;
using static Zalritor.Tests.Mode.ModeScene;

namespace Zalritor.Tests.Mode
{
    public class ModeTests : Cmb.ServerTest
    {
        // The other player's grab, drop and capture reach the host through its RPCs; the host (master) keeps the owner prop.
        [Fact]
        public void MODE_1_RemoteGrabDropAndCapture()
        {
            EngineHost.Reset();
            Host(Server(), PlayMode.Arena);
            var (b, view, bee) = Joiner(url, "blue");
            var red = FlagManager.s.flagRed;
            string Owner() => (string)PhotonNetwork.room.CustomProperties["flagOwner_red"];
            void Send(string rpc, params object[] args) => As(b, () => { view.RPC(rpc, PhotonTargets.Others, args); return 0; });
            Send("RPCgrabFlag", 1000, view.viewID, "red");
            Until(() => red.ownerPentity == bee.curEntity);
            Assert.Equal(view.viewID.ToString(), Owner());
            Assert.Equal("Bee grabbed red flag!", Game.s.lastInformMsg);
            Send("RPCdropFlag", Game.s.client.photonID, "red");             // not the holder: ignored
            Send("RPCgrabFlag", 500, view.viewID, "blue");                   // a first grab of the other flag applies
            Send("RPCgrabFlag", 400, Game.s.client.photonID, "blue");        // an older grab does not
            Until(() => FlagManager.s.flagBlue.isAttachedToPentity);
            EngineHost.StepSeconds(0.5f);
            Assert.Same(bee.curEntity, FlagManager.s.flagBlue.ownerPentity);
            Assert.Same(bee.curEntity, red.ownerPentity);
            Send("RPCflagWon", view.viewID, "Bee captured the flag!");
            Until(() => Game.s.teamBlueFlags == 1);
            Assert.True(red.attachedToBase);
            Assert.Equal("", Owner());
            Assert.Equal(1, bee.flagsWon);
            Assert.Equal(GameState.FlagCaptured, Game.s.gameState);
            Assert.Equal("Bee captured the flag!", Game.s.lastInformMsg);
            NoErrors();
        }

        [Fact]
        public void MODE_1_GrabEnemyFlagAndCaptureAtOwnBase()
        {
            EngineHost.Reset();
            var client = SinglePlayer(PlayMode.Arena);
            var g = Game.s;
            NoErrors();
            Assert.Equal("red", client.teamName);
            EngineHost.StepSeconds(5);                                        // a capture within 5 s of the last is refused
            var blue = FlagManager.s.flagBlue;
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

        // A finisher reports its own photon id to the master, which ranks it and informs everyone (the rank on the car).
        [Fact]
        public void MODE_3_RemoteFinisherIsRankedByTheMaster()
        {
            EngineHost.Reset();
            Host(Server(), PlayMode.Arena);
            var (b, view, bee) = Joiner(url, "blue");
            As(b, () => { view.RPC("RPCrankWon", PhotonTargets.MasterClient, view.viewID, 12.5); return 0; });
            Until(() => Game.rankCount == 1);
            Assert.Equal(1, bee.drivingCar.rankWon);
            Assert.Equal(12.5, bee.drivingCar.rankWonElapsedTime);
            Assert.Equal("Bee finished 1st place!", Game.s.lastInformMsg);
            NoErrors();
        }

        // Single player: the finish ranks the client's car, counts the race won and hands the rank to the XP save.
        [Fact]
        public void MODE_3_SinglePlayerFinishRanksTheCar()
        {
            EngineHost.Reset();
            var client = SinglePlayer(PlayMode.Arena);
            phpLogin.formLogin = "pilot";
            client.drivingCar.netcar.rankWonBot(client.photonID);
            Assert.Equal(1, client.drivingCar.rankWon);
            Assert.Equal(1, PlayerPrefs.GetInt("pilot.RacesWon"));
            Assert.Equal("You finished 1st place!", Game.s.lastInformMsg);
            client.drivingCar.netcar.rankWonBot(client.photonID);
            Assert.Equal(2, client.drivingCar.rankWon);
            Assert.Equal(1, PlayerPrefs.GetInt("pilot.RacesWon"));           // only a first place counts
            NoErrors();
        }

        // The race's track points come from the Paths object's children (the scene's markers), in order.
        [Fact]
        public void MODE_3_TrackPointsAreTheMarkers()
        {
            EngineHost.Reset();
            SinglePlayer(PlayMode.Arena, extra: g =>
            {
                var paths = Go("Paths");
                for (int i = 0; i < 3; i++) Go("p" + i, paths, 0, 0, 10 * i);
                paths.Add<Paths>();
            });
            Assert.Equal(new[] { 0f, 10f, 20f }, Paths.s.points.Select(p => p.position.z));
            Assert.Same(Paths.s, Game.s.paths);
        }

        // The start lights: red, yellow, green one countTime apart, then the light is gone.
        [Fact]
        public void MODE_4_StartLightsCountDown()
        {
            EngineHost.Reset();
            Stoplight light = null;
            SinglePlayer(PlayMode.Arena, extra: g =>
            {
                var s = Go("Stoplight");
                light = s.Add<Stoplight>(x => { x.countTime = 1; x.redLight = Go("red", s).Add<Light>(); x.yellowLight = Go("yellow", s).Add<Light>(); x.greenLight = Go("green", s).Add<Light>(); });
            });
            light.StartCoroutine(light.startCountdown());
            bool On(Light l) => l.gameObject.activeSelf;
            Assert.True(On(light.redLight) && !On(light.yellowLight) && !On(light.greenLight));
            EngineHost.StepSeconds(1);
            Assert.True(!On(light.redLight) && On(light.yellowLight));
            EngineHost.StepSeconds(1);
            Assert.True(!On(light.yellowLight) && On(light.greenLight));
            EngineHost.StepSeconds(2);                                       // the fourth step ends it
            Assert.False(light);
            NoErrors();
        }

        // A remote car follows the owner's stream (9 values); with recording on, each state is kept.
        [Fact]
        public void MODE_7_RemoteCarFollowsTheStreamAndIsRecorded()
        {
            EngineHost.Reset();
            var client = Host(Server(), PlayMode.Arena);
            var (b, view, bee) = Joiner(url, "blue");
            Game.s.startGameState(GameState.Battle);
            client.drivingCar.rb.linearVelocity = new Vector3(0, 0, 7);
            client.drivingCar.throttle = 0.5f;
            client.drivingCar.steer = -0.25f;
            var write = new PhotonStream(true, null);
            Serialize(client.netPlayer, write);
            Assert.Equal(9, write.ToArray().Length);
            GameManager.s.isRecording = true;
            Serialize(bee.netPlayer, new PhotonStream(false, write.ToArray()));
            Assert.Equal(new Vector3(0, 0, 7), bee.drivingCar.rb.linearVelocity);
            Assert.Equal(0.5f, bee.drivingCar.throttle);
            Assert.Equal(-0.25f, bee.drivingCar.steer);
            Assert.Single((System.Collections.IList)bee.GetComponent<RecPlayer>().GetType().GetField("states", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(bee.GetComponent<RecPlayer>()));
            NoErrors();
        }

        // A leaver holding a flag: the flag goes home, the player and its car are removed; the view id followed the rebind.
        [Fact]
        public void MODE_8_LeaverIsCleanedUp()
        {
            EngineHost.Reset();
            var client = Host(Server(), PlayMode.Arena);
            Assert.Equal(client.netPlayer.photonView.viewID, client.photonID);
            var (b, view, bee) = Joiner(url, "blue");
            var car = bee.curEntity;
            As(b, () => { view.RPC("RPCgrabFlag", PhotonTargets.Others, 1000, view.viewID, "red"); return 0; });
            Until(() => FlagManager.s.flagRed.ownerPentity == car);
            var targets = PhotonNetwork.SendMonoMessageTargets;                // one process: keep b's own callbacks off a's objects
            PhotonNetwork.SendMonoMessageTargets = null;
            As(b, () => { PhotonNetwork.Disconnect(); return 0; });
            PhotonNetwork.SendMonoMessageTargets = targets;
            Until(() => !car);
            Assert.True(FlagManager.s.flagRed.attachedToBase);
            Assert.DoesNotContain(bee, Game.s.otherPlayers);
            NoErrors();
        }

        // The soccer map hosted: the ball at (0, 1, 0) between goal lines at z -50 and 50, no bots.
        SoccarBall Soccer()
        {
            SoccarBall ball = null;
            Host(Server(), PlayMode.Arena, ArenaMode.TeamDeathMatch, g =>
            {
                UnityEngine.Object.FindObjectOfType<GameData>().settings.isSoccarGame = true;
                Go("BotManager").Add<BotManager>(m => { m.totalBots = 0; m.bots = new System.Collections.Generic.List<Player>(); });
                var spawns = Go("Spawns");
                Go("spawnPos_red", spawns, 0, 1, -20);
                Go("spawnPos_blue", spawns, 0, 1, 20);
                var b = Go("Ball", null, 0, 1, 0);
                b.Add<Rigidbody>();
                b.Add<SphereCollider>();
                b.Add<AudioSource>();
                ball = b.Add<SoccarBall>(x => { x.explodePrefabs = new[] { Go("Boom") }; x.bounceSounds = new[] { AudioClip.Create("bounce", 1, 1, 44100, false) }; x.goalZ = 50; });
            });
            return ball;
        }

        // Two teammates of one id line up for the next soccer round: each gets its own place.
        [Fact]
        public void MODE_2_TeammatesOfOneIdLineUpApart()
        {
            EngineHost.Reset();
            Player.players.Clear();
            Player a = Go("A").Add<Player>(), b = Go("B").Add<Player>();
            Player.players.AddRange(new[] { a, b });
            Assert.NotEqual(a.getTeamPositionIndex(out _), b.getTeamPositionIndex(out _));
        }

        // Soccer: the client touches the ball and it crosses the blue goal line: the red team scores, the ball
        // goes home and is locked in goal mode, and 5 s later the round resets.
        [Fact]
        public void MODE_2_ClientPushesBallPastGoalLine()
        {
            EngineHost.Reset();
            var ball = Soccer();
            var client = Game.s.client;
            Game.s.startGameState(GameState.Battle);
            EngineHost.Step(2);
            ball.reportClientTouch();
            ball.transform.position = new Vector3(0, 1, 60);
            EngineHost.Step(2);
            Assert.True(ball.inGoalMode);
            Assert.Equal(1, Game.s.teamRedGoals);
            Assert.Equal(1, client.goalsWon);
            Assert.Equal(GameState.GoalWon, Game.s.gameState);
            Assert.Equal(new Vector3(0, 1, 0), ball.transform.position);
            Assert.Equal("1", PhotonNetwork.player.CustomProperties["goalsWon"]);
            EngineHost.StepSeconds(5.1f);
            Assert.False(ball.inGoalMode);
            Assert.Equal(-20, client.drivingCar.transform.position.z, 1);      // back on the team's line
            NoErrors();
        }

        // Soccer, the other player's touch: the ball rolls on with the touch's velocity (past the host's car) over the
        // goal line, and once that goal's round is reset the ball stays at its start.
        [Fact]
        public void MODE_2_RemoteTouchedBallRollsOnAndResetsToItsStart()
        {
            EngineHost.Reset();
            var ball = Soccer();
            var (b, view, bee) = Joiner(url, "blue");
            Game.s.startGameState(GameState.Battle);
            EngineHost.StepSeconds(1);                                        // a touch within 1 s of the client's own is ignored
            void Send(string rpc, params object[] args) => As(b, () => { view.RPC(rpc, PhotonTargets.Others, args); return 0; });
            Send("RPCTouchBall", view.viewID, new Vector3(10, 0, -20), Vector3.zero, new Vector3(0, 1, 0));
            Until(() => ball.lastTouchedBy == bee);
            EngineHost.StepSeconds(3);
            Assert.True(ball.transform.position.z < -50, "ball at " + ball.transform.position);
            Send("RPCGoalWon", view.viewID, ball.transform.position);
            Until(() => ball.inGoalMode);
            EngineHost.StepSeconds(5.1f);
            Game.s.startGameState(GameState.Battle);
            EngineHost.StepSeconds(1);
            Assert.Equal(Vector3.zero, ball.transform.position.newY(0));
            NoErrors();
        }

        // Defend runs the timed round (FLOW-15) but keeps the score: after the results a new round starts in Battle.
        [Fact]
        public void MODE_5_DefendRoundEndsAndNextRoundKeepsTheScore()
        {
            EngineHost.Reset();
            Host(Server(), PlayMode.Defend, extra: g =>
            {
                var s = Object.FindObjectOfType<GameData>().settings;
                s.totalTimePerRound = 2; s.waitBetweenRounds = 1;
                Go("Fireworks", GameObject.Find("BaseTeam-red")).Add<FinishBox>();
                Go("eventCamPos", GameObject.Find("BaseTeam-red"));
                Go("ResultsScreen").Add<ResultsScreen>(r =>
                {
                    r.mainPanel = Go("mainPanel", r.gameObject);
                    r.resultsMsgTxt = Go("msg", r.mainPanel).Add<UnityEngine.UI.Text>();
                    r.countdownTxt = Go("countdown", r.mainPanel).Add<UnityEngine.UI.Text>();
                    r.playerResultsParentTF = Go("rows", r.mainPanel).transform;
                    r.playerResultPrefab = EngineHost.MakeAsset(() =>
                    {
                        var row = Go("Row");
                        foreach (var n in new[] { "Rank", "Name", "Flags", "Goals", "Kills", "XP", "XPTotal", "Level" }) Go("Text_" + n, row).Add<UnityEngine.UI.Text>();
                        return row;
                    });
                });
            });
            Assert.Equal(PlayMode.Defend, Game.playMode);
            Game.s.addTeamKill(TeamName.Red);
            Until(() => Game.s.gameState == GameState.Results);
            Assert.Equal("red", Game.s.winningTeam);
            Until(() => Game.s.gameState == GameState.Battle);
            Assert.Equal(1, Game.s.teamRedKills);
            NoErrors();
        }
    }
}
