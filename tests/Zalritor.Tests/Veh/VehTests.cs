// VEH section: vehicles and movement, driven through the game's own classes on the engine stand-in.
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Zalritor.Tests.Veh.VehWorld;

namespace Zalritor.Tests.Veh
{
    public class VehTests : System.IDisposable
    {
        /// <summary>
        /// Resets the static single-player flag after each test, as in VehMoreTests.
        /// </summary>
        public void Dispose() => Game.isSinglePlayer = false;

        /// <summary>
        /// Also used by VehMoreTests. It builds a fresh engine and scene, drives one car made from
        /// CarPrefab with more applied to the prefab, then steps 30 frames to let it settle.
        /// </summary>
        internal static mgCar Car(System.Action<GameObject> more = null)
        {
            EngineHost.Reset();
            Scene();
            var car = Drive(CarPrefab(more));
            EngineHost.Step(30);
            return car;
        }

        [Fact]
        public void VEH_1_DriveFromInput()
        {
            var car = Car();
            EngineHost.SetAxis("Vertical", 1);
            EngineHost.SetAxis("Horizontal", 0.5f);
            EngineHost.Step(60);
            var wc = car.GetComponentInChildren<WheelCollider>();
            // After 60 steps with full throttle and half steer, all four wheels are on the ground.
            // Each wheel's motor torque is expected to be engineThrottle times 100, and its steer
            // angle 0.5 times 40, which is 20 degrees.
            Assert.Equal((1f, 0.5f, 4), (car.throttle, car.steer, car.wheelsOnGround));
            Assert.Equal(car.engineThrottle * 100, wc.motorTorque, 3);
            Assert.Equal(0.5f * 40, wc.steerAngle, 3);
            // recordSpeed must have kept up with curSpeed, and the car must have turned, with a
            // yaw above 1.
            Assert.True(car.curSpeed > 1 && car.recordSpeed >= car.curSpeed, "speed " + car.curSpeed);
            Assert.True(car.tf.eulerAngles.y > 1, "yaw " + car.tf.eulerAngles.y);
            // The altitude text shows the car's y rounded to a whole number, for example 1.4 shows
            // 1.
            Assert.Equal(Mathf.RoundToInt(car.tf.position.y).ToString(), CanvasGame.s.txtAltitude.text);
            Assert.Equal("", Errors());
        }

        [Fact]
        public void VEH_1_ReverseBrakesWithTailLightsAndIdleStops()
        {
            var car = Car();
            var tail = car.tf.Find("Body/Lights/TailLightL").gameObject;
            EngineHost.SetAxis("Vertical", 1);
            EngineHost.Step(60);
            Assert.False(tail.activeSelf);
            // Reverse while still rolling forward (relative z above 1) counts as braking:
            // brakeInput is 1 and the tail light is shown.
            EngineHost.SetAxis("Vertical", -1);
            EngineHost.Step(2);
            Assert.True(car.relativeVelocity.z > 1);
            Assert.Equal((1f, true, true), (car.brakeInput, car.isBraking, tail.activeSelf));
            EngineHost.SetAxis("Vertical", 0);
            // With no input the car holds the brake at 5000 torque and must drop below 0.5 speed
            // within 3 seconds.
            EngineHost.StepSeconds(3);
            var wc = car.GetComponentInChildren<WheelCollider>();
            Assert.Equal((1f, 5000f), (car.brakeInput, wc.brakeTorque));
            Assert.True(car.curSpeed < 0.5f, "still moving " + car.curSpeed);
        }

        [Fact]
        public void VEH_1_CarBelowTheGroundSnapsAboveIt()
        {
            var car = Car();
            // Dropped to y -20, the car must be back at 1.5 or above within 5 steps.
            car.tf.position = new Vector3(0, -20, 0);
            EngineHost.Step(5);
            Assert.True(car.tf.position.y >= 1.5f, "y " + car.tf.position.y);
        }

        [Fact]
        public void VEH_2_TurboBurnsJuiceAndRecharges()
        {
            var car = Car();
            var fx = car.tf.Find("Body/TurboFX").gameObject;
            // The expected numbers imply a burn of 30 per second (91 after the first step, 61 one
            // second later), so the juice runs out about 3 seconds in and turbo and its FX switch
            // off. Recharge is 5 per second (0 to 10 in 2 seconds) and stops at 100, so 99.99 plus
            // one second gives 100.
            EngineHost.SetButton("Turbo", true);
            EngineHost.Step(1);
            Assert.Equal((91f, true, true, 1f), (car.turboJuice, car.turboActive, fx.activeSelf, car.throttle));
            EngineHost.StepSeconds(1);
            Assert.Equal(61f, car.turboJuice, 0);
            EngineHost.StepSeconds(2.1f);
            Assert.Equal((false, false), (car.turboActive, fx.activeSelf));
            Assert.True(car.turboJuice < 1, "juice " + car.turboJuice);
            EngineHost.SetButton("Turbo", false);
            car.turboJuice = 0;
            EngineHost.StepSeconds(2);
            Assert.Equal(10f, car.turboJuice, 0);
            car.turboJuice = 99.99f;
            EngineHost.StepSeconds(1);
            Assert.Equal(100f, car.turboJuice, 3);
        }

        [Fact]
        public void VEH_3_JumpFromGroundThenHeldBoostsCostJuice()
        {
            // jumpInitForce 5 is expected to give an upward velocity of 10 on the first step.
            // Holding the button for 20 more steps costs turbo juice, leaving 86 to 90.5.
            var car = Car(c => c.GetComponent<mgCar>().jumpInitForce = 5);
            EngineHost.SetButton("Jump", true);
            EngineHost.Step(1);
            Assert.True(car.isJumping);
            Assert.Equal(10f, car.rb.linearVelocity.y, 1);
            EngineHost.Step(20);
            Assert.InRange(car.turboJuice, 86f, 90.5f);
            Assert.Equal("", Errors());
        }

        [Fact]
        public void VEH_3_RightClickWhileSteeringRolls()
        {
            // NametagPos gives the car a place for the info tag built from CmbKit.InfoTag.
            var car = Car(c => Go("NametagPos", c, 0, 3, 0));
            GameData.s.settings.playerInfoTagPrefab = EngineHost.MakeAsset(Cmb.CmbKit.InfoTag);
            var other = Go("Other", null, 10).Add<Player>();   // a remote player's car and a vacant one stay put
            other.init(false, 2, 2, "blue");
            // The remote car is the other player's curEntity, and the vacant car is a copy of the
            // first car prefab at x 20.
            var (remote, vacant) = ((mgCar)other.curEntity, Object.Instantiate(GameData.s.settings.carPrefabs[0], new Vector3(20, 0.01f, 0), Quaternion.identity).GetComponent<mgCar>());
            EngineHost.StepSeconds(1);
            // A right click with steer held must start a stunt roll on the local car only. The
            // torque goal is not reached at once but within 1.2 more seconds.
            EngineHost.SetAxis("Horizontal", 1);
            EngineHost.SetMouseButton(1, true);
            EngineHost.Step(1);
            EngineHost.SetMouseButton(1, false);
            Assert.True(car.isStuntRolling);
            Assert.False(car.reachedRollTorqueGoal);
            Assert.Equal((false, false, false), (remote.isStuntRolling, remote.isJumping, vacant.isStuntRolling));
            Assert.DoesNotContain("checkRollStatus", Errors());
            EngineHost.StepSeconds(1.2f);
            Assert.True(car.reachedRollTorqueGoal);
        }

        [Fact]
        public void VEH_4_JetLeavesRunwayFliesAndExplodesWithNoGroundBelow()
        {
            EngineHost.Reset();
            // The jet is built in a scene with Bases added, at y 50 and z -400. There it is
            // expected to be on the runway at full throttle with an altitude of 50.
            Scene(build: Bases);
            var jet = Drive(CarPrefab(c =>
            {
                c.GetComponent<mgCar>().pentityType = PentityType.Jet;
                c.Add<JetParams>(j => j.trailRenderers = new TrailRenderer[0]);
            }), at: new Vector3(0, 50, -400));
            EngineHost.Step(5);
            Assert.Equal((1f, true), (jet.throttle, jet.jetParams.isOnRunway));
            Assert.Equal(50f, jet.altitude, 0);
            // Moved to x 1400 it must leave the runway while moving forward. At x 3000, with no
            // ground below, it must die and log Exploded Underground!.
            jet.tf.position = new Vector3(1400, 50, -400);
            EngineHost.Step(30);
            Assert.False(jet.jetParams.isOnRunway);
            Assert.True(Vector3.Dot(jet.rb.linearVelocity, jet.tf.forward) > 1, "v " + jet.rb.linearVelocity);
            Assert.True(jet.isAlive);
            jet.tf.position = new Vector3(3000, 50, 0);
            EngineHost.Step(2);
            Assert.False(jet.isAlive);
            Assert.Contains(EngineHost.Logs, l => l.Contains("Exploded Underground!"));
        }

        [Fact]
        public void VEH_5_WaterFloatsAndDrownsTheCar()
        {
            // fx_splash lets the test find the splash copy, and the listener counts that
            // OnCarEnteredWater fires exactly once.
            var car = Car(c => c.GetComponent<mgCar>().fx_splash = Go("Splash"));
            int entered = 0;
            car.OnCarEnteredWater.AddListener(() => entered++);
            car.tf.position = new Vector3(0, 20, 0);
            // Water is at y 3 under a car dropped from 20. Within 1.5 seconds the car must float
            // between 1 and 3 and lose health, and 3 more seconds drown it.
            Game.s.waterY = 3;
            EngineHost.StepSeconds(1.5f);
            Assert.Equal((true, 1), (car.isFloating, entered));
            Assert.NotNull(GameObject.Find("Splash(Clone)"));
            Assert.InRange(car.tf.position.y, 1f, 3f);
            Assert.True(car.health < 100);
            EngineHost.StepSeconds(3);
            Assert.False(car.isAlive);
        }

        [Fact]
        public void VEH_5_TunnelKeepsDryAndLakeClampsCarAndCamera()
        {
            var car = Car();
            var tunnel = Go("Tunnel", null, 0, 1, 0);
            tunnel.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(10, 4, 10); });
            // Inside the tunnel zone the car stays dry even with water at y 3: no floating,
            // cOnWater 0 and full health.
            tunnel.Add<UnderwaterTunnelZone>();
            EngineHost.Step(5);
            Game.s.waterY = 3;
            EngineHost.Step(10);
            Assert.Equal((false, 0, 100f), (car.isFloating, car.cOnWater, car.health));
            Object.DestroyImmediate(tunnel);
            // The global water is pushed far down so only the lake acts. The lake's trigger spans
            // y -10 to 10, and its surface is at 5.
            Game.s.waterY = -100000;
            var lake = Go("Lake", null, 0, 0, 0);
            lake.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(50, 20, 50); });
            lake.Add<Lake>(l => l.waterSurfaceTF = Go("Surface", lake, 0, 5, 0).transform);
            EngineHost.Step(10);
            Assert.True(car.isInLake);
            Assert.InRange(car.tf.position.y, 1.9f, 2.1f); // held at 5 - maxDepth 3 (less one step of fall)
            // The camera must stay at 9 or above, which is 4 above the lake surface.
            Assert.True(Camera.main.transform.position.y >= 9f - 0.01f);
        }

        [Fact]
        public void VEH_6_BuoyancyLiftsABodyBelowTheWater()
        {
            EngineHost.Reset();
            Scene();
            // Water is at 10, and a crate of mass 2 sits at y 5, rolled 30 degrees. Within half a
            // second it must rise above 5.5, with its up axis within 20 degrees of world up and
            // its forward within 1 degree of world forward.
            Game.s.waterY = 10;
            var box = Go("Crate", null, 20, 5, 0);
            box.transform.rotation = Quaternion.Euler(0, 0, 30);   // rolled, away from the world's origin
            box.Add<Rigidbody>(r => r.mass = 2);
            box.Add<BuoyancySimple>();
            EngineHost.StepSeconds(0.5f);
            Assert.True(box.transform.position.y > 5.5f, "y " + box.transform.position.y);
            Assert.InRange(Vector3.Angle(Vector3.up, box.transform.up), 0, 20);   // righted, keeping its heading
            Assert.InRange(Vector3.Angle(Vector3.forward, box.transform.forward), 0, 1);
        }

        [Fact]
        public void VEH_10_CarAudioLayersFollowSpeed()
        {
            var car = Car();
            var sources = car.GetComponents<AudioSource>();
            Assert.Equal(10, sources.Length); // turbo, skid, runway, 3 engine layers, jump, 3 crash
            EngineHost.SetAxis("Vertical", 1);
            EngineHost.Step(60);
            float v = Mathf.Abs(car.relativeVelocity.z);
            var mid = System.Array.Find(sources, a => a.clip != null && a.clip.name == "mid");
            // The mid layer's volume peaks at 0.5 at a forward speed of 20 and drops 0.005 per
            // unit away from it. For example, 30 gives (1 - 0.1) * 0.5 = 0.45.
            Assert.Equal((1f - Mathf.Abs(v - 20f) * 0.01f) * 0.5f, mid.volume, 2);
            Assert.True(mid.pitch > 0.5f);
            car.turnOffEngine();
            Assert.Equal(0, car.throttle);
            // A jump plays on the car's jump source, and a released jump fades it out and stops it.
            var jump = (AudioSource)Get(car.carSound, "sndJump");
            // A 10-second clip (441000 samples at 44100) outlasts the fade, so the stop must come
            // from stopJump, not from the clip ending. Ten steps later the sound still plays below
            // jumpVol, and within 2 seconds it has stopped.
            car.carSound.jumpSound = AudioClip.Create("jump", 441000, 1, 44100, false);
            car.carSound.jump();
            car.carSound.stopJump();
            EngineHost.Step(10);
            Assert.True(jump.isPlaying && jump.volume < car.carSound.jumpVol, "jump " + jump.volume);
            EngineHost.StepSeconds(2);
            Assert.False(jump.isPlaying);
            // In the garage the sound removes itself when the car gets its player.
            EngineHost.Reset();
            Scene().isInGarage = true;
            Drive(CarPrefab());
            EngineHost.Step();
            Assert.DoesNotContain("CarSound", Errors());
        }

        [Fact]
        public void VEH_11_DashShowsSpeedJuiceAndHealth()
        {
            EngineHost.Reset();
            Scene(build: () =>
            {
                var dash = Go("carDash");
                var speed = Go("Speedometer", dash);
                Go("CurSpeedTxt", speed).Add<Text>();
                Go("RecordSpeedTxt", speed).Add<Text>();
                // TurboBubbles starts at zero size, and the dash moves its bottom edge with the
                // juice.
                Go("TurboBubbles", dash).Add<RectTransform>(r => r.sizeDelta = Vector2.zero);
                Go("TurboBubblesOV", dash).Add<RectTransform>().gameObject.Add<Image>();
                Go("TurboJuiceTxt", dash).Add<Text>();
                dash.Add<CarDash>(d => d.turboSlider = Go("TurboSlider", dash).Add<Slider>());
            });
            var car = Drive(CarPrefab());
            EngineHost.SetAxis("Vertical", 1);
            EngineHost.Step(60);
            car.turboJuice = 40;
            car.health = 70;
            EngineHost.Step(2);
            var dash = CarDash.s.transform;
            // The dash reads the car before the car's own step: one step behind.
            Assert.InRange(int.Parse(dash.Find("Speedometer/CurSpeedTxt").GetComponent<Text>().text), Mathf.FloorToInt(car.curSpeed) - 1, Mathf.FloorToInt(car.curSpeed));
            Assert.InRange(int.Parse(dash.Find("Speedometer/RecordSpeedTxt").GetComponent<Text>().text), Mathf.FloorToInt(car.recordSpeed) - 1, Mathf.FloorToInt(car.recordSpeed));
            float juice = car.turboJuice;
            // The bottom offset is juice * 2 - 200, so 40 gives -120 and a full 100 gives 0. The
            // slider shows juice / 100, and the text shows the rounded juice.
            Assert.Equal(juice * 2 - 200, dash.Find("TurboBubbles").GetComponent<RectTransform>().offsetMin.y, 0);
            Assert.Equal(juice / 100, dash.GetComponentInChildren<Slider>().value, 2);
            Assert.Equal(Mathf.RoundToInt(juice).ToString(), dash.Find("TurboJuiceTxt").GetComponent<Text>().text);
            // Health 70 scales the health bar to 0.7.
            Assert.Equal(car.health / 100f, CanvasGame.s.healthRect.localScale.x, 2);
        }

        [Fact]
        public void VEH_7_TankDrivesSteersAndRightsItself()
        {
            EngineHost.Reset();
            Scene();
            var prefab = EngineHost.MakeAsset(() =>
            {
                var t = Go("Tank");
                t.Add<Rigidbody>(r => r.mass = 1000);
                t.Add<BoxCollider>(c => { c.size = new Vector3(2, 1, 4); c.center = new Vector3(0, 0.5f, 0); });
                // Four wheels at x ±1 and z ±1.5, each 0.3 up.
                foreach (var (x, z) in new[] { (-1f, 1.5f), (1f, 1.5f), (-1f, -1.5f), (1f, -1.5f) })
                    Go("Wheel", t, x, 0.3f, z).Add<WheelCollider>();
                t.Add<PlayerEntity>(p =>
                {
                    // Every PlayerEntity object list is set to one shared empty array, and the
                    // component list to an empty array.
                    p.enableIfClient = p.enableIfNotClient = p.activateOnInitObjs = p.deactivateOnDeathObjs = p.deactivateInWater = new GameObject[0];
                    p.enableCompsIfClient = new MonoBehaviour[0];
                });
                t.Add<mgTank>(m => m.wheelSlipCurve = new AnimationCurve());
                return t;
            });
            var tank = Spawn(prefab).GetComponent<mgTank>();
            EngineHost.SetAxis("Horizontal", 1);
            // Horizontal 1 with Z held must give throttle 1, steer 1 and four wheels down, and the
            // tank must turn.
            EngineHost.SetKey(KeyCode.Z, true);
            EngineHost.Step(30);
            Assert.Equal((1f, 1f, 4), (tank.throttle, tank.steer, tank.wheelsOnGround));
            Assert.True(tank.transform.eulerAngles.y > 1, "yaw " + tank.transform.eulerAngles.y);
            var botTank = Object.Instantiate(prefab, new Vector3(10, 0.01f, 0), Quaternion.identity).GetComponent<mgTank>();
            var bot = botTank.gameObject.Add<Player>();        // a bot's super turbo burns below 20 in 1.4 s, then its turbo stops
            bot.isBot = true;
            // insertPlayer puts the bot in the second tank. With superTurbo forced on, both turbo
            // flags must be off after 1.5 seconds.
            botTank.GetComponent<PlayerEntity>().insertPlayer(bot);
            botTank.superTurboActive = true;
            EngineHost.StepSeconds(1.5f);
            Assert.False(botTank.turboActive || botTank.superTurboActive);
            Assert.Equal("", Errors());
        }
    }
}
