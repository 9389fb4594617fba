// VEH section, part two: soldier move and look, car camera, wheel effects and the rigidbody helpers.
using UnityEngine;
using UnityEngine.AI;
using Xunit;
using Zalritor.Tests.Cmb;
using static Zalritor.Tests.Veh.VehWorld;

namespace Zalritor.Tests.Veh
{
    public class VehMoreTests : System.IDisposable
    {
        /// <summary>
        /// xUnit disposes the class after each test, and Game.isSinglePlayer is static, so
        /// resetting it here keeps one test's value out of the next.
        /// </summary>
        public void Dispose() => Game.isSinglePlayer = false;

        // A soldier prefab: body, walker, mouse look, camera poses, one gun and its gunventories, footsteps.
        static mgSoldier Soldier(System.Action build = null)
        {
            // Starts from a fresh engine and scene, where build adds extra scene objects such as
            // Bases for the jet test. It then makes a soldier asset, spawns one instance and steps
            // it 30 frames.
            EngineHost.Reset();
            Scene(build: build);
            var prefab = EngineHost.MakeAsset(() =>
            {
                var s = Go("Soldier");
                s.Add<Rigidbody>(r => r.mass = 80);
                s.Add<CapsuleCollider>(c => { c.height = 2; c.center = Vector3.up; });
                // Camera poses are children at fixed heights: holder 1.6, jump 1.8, crouch 0.9,
                // and the far pose 4 behind and 1 above the holder. The crouch test expects the
                // holder to settle at the crouch height.
                var holder = Go("CamHolder", s, 0, 1.6f, 0);
                Go("Gun", s).Add<mgGun>(g => g.isPanningEnabled = false);
                var guns = Go("Guns", s);
                Go("Rifle", guns).Add<TestGun>();
                s.Add<NavMeshAgent>();
                s.Add<NavMeshController>();
                s.Add<SoldierController>();
                s.Add<mgSoldier>(m =>
                {
                    m.camHolderTF = holder.transform;
                    m.camJumpPosTF = Go("CamJump", s, 0, 1.8f, 0).transform;
                    m.camCrouchPosTF = Go("CamCrouch", s, 0, 0.9f, 0).transform;
                    m.camPosNearTF = Go("CamNear", holder).transform;
                    m.camPosFarTF = Go("CamFar", holder, 0, 1, -4).transform;
                    m.hideHeadObj = Go("Head", s, 0, 1.7f, 0);
                    m.gunContainer = guns.Add<GunventoryContainer>();
                    // Both gunventories are assigned by field name, not through public members.
                    Set(m, "gunventoryClient", Go("GunventoryClient", s).Add<Gunventory>());
                    Set(m, "gunventoryNet", Go("GunventoryNet", s).Add<Gunventory>());
                });
                s.Add<mgPlayer3rdPersonMouseLook>();
                s.Add<CarCam>(c => c.deathCam = new AnimationCurve());
                Go("Feet", s).Add<Footsteps>(f =>
                {
                    f.audioSrc = f.gameObject.Add<AudioSource>();
                    f.climbSounds = new[] { Clip("climb") };
                });
                return s;
            });
            var soldier = (mgSoldier)Spawn(prefab);
            // Thirty steps let the spawned soldier settle before the round is started by hand.
            EngineHost.Step(30);
            soldier.stopFreezeMode(); // the round starts (GameManager): the cursor leaves its default
            return soldier;
        }

        [Fact]
        public void VEH_8_SoldierWalksLooksAndSwitchesCameraModes()
        {
            var soldier = Soldier();
            var cam = Camera.main.transform;
            Assert.Same(soldier.camHolderTF, cam.parent);
            Assert.True(soldier.inFirstPersonMode);
            Assert.False(soldier.hideHeadObj.activeSelf);
            // One step of 45 on Mouse X is expected to turn the soldier to a yaw of 90. The
            // following second of forward walking then moves it along +x: between 3 and 6 units,
            // with z within half a unit of 0.
            EngineHost.SetAxis("Mouse X", 45);
            EngineHost.Step(1);
            EngineHost.SetAxis("Mouse X", 0);
            EngineHost.SetAxis("Vertical", 1);
            EngineHost.StepSeconds(1);
            EngineHost.SetAxis("Vertical", 0);
            Assert.Equal(90f, soldier.tf.eulerAngles.y, 1);
            Assert.InRange(soldier.tf.position.x, 3f, 6f);
            Assert.InRange(soldier.tf.position.z, -0.5f, 0.5f);
            EngineHost.SetKey(KeyCode.LeftControl, true);         // crouch: camera and body come down
            EngineHost.StepSeconds(2);
            EngineHost.SetKey(KeyCode.LeftControl, false);
            // Both end at 0.9: the holder at the CamCrouch pose, and the capsule at half its
            // height of 2.
            Assert.Equal(0.9f, soldier.camHolderTF.localPosition.y, 1);
            Assert.Equal(0.9f, soldier.controller.bodyCol.height, 1);
            // Scrolling back once switches to third person: the head object is shown and the
            // camera sits on the far pose.
            EngineHost.SetAxis("Mouse ScrollWheel", -1);
            EngineHost.Step(1);
            EngineHost.SetAxis("Mouse ScrollWheel", 0);
            Assert.Equal((false, true), (soldier.inFirstPersonMode, soldier.hideHeadObj.activeSelf));
            Assert.True(Vector3.Distance(soldier.camPosFarTF.position, cam.position) < 0.01f);
            EngineHost.SetMouseButton(1, true);                // a click locks the cursor; the right button aims
            EngineHost.Step(1);
            Assert.Equal((true, CursorLockMode.Locked), (soldier.inFirstPersonMode, Cursor.lockState));
            // The field of view is forced to 40 while aiming, and releasing the right button is
            // expected to bring it back to 60.
            Camera.main.fieldOfView = 40;
            EngineHost.SetMouseButton(1, false);
            EngineHost.Step(1);
            Assert.Equal(60f, Camera.main.fieldOfView);
            Assert.True(Errors() == "", Errors());
        }

        [Fact]
        public void VEH_8_LadderClimbsByCameraPitchWithClimbSteps()
        {
            var soldier = Soldier();
            // The trigger box is 10 high and centred at y 5, so it spans 0 to 10 and contains the
            // soldier standing at the origin. Looking up and then walking forward is expected to
            // climb.
            var ladder = Go("Ladder", null, 0, 5, 0);
            ladder.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(4, 10, 4); });
            ladder.Add<Ladder>(l => l.pivotTF = ladder.transform);
            EngineHost.SetAxis("Mouse Y", 20); // look up
            EngineHost.Step(1);
            EngineHost.SetAxis("Mouse Y", 0);
            EngineHost.SetAxis("Vertical", 1);
            EngineHost.StepSeconds(0.5f);
            Assert.True(soldier.onLadder);
            Assert.True(soldier.tf.position.y > 0.5f, "y " + soldier.tf.position.y);
            var feet = soldier.GetComponentInChildren<Footsteps>();
            // doSound is called directly, and the test expects it to start the feet's audio source
            // while the soldier is on the ladder.
            feet.doSound();
            Assert.True(feet.audioSrc.isPlaying);
        }

        /// <summary>
        /// Points the car at its own CarCam and runs init, startCam and moveCamToCar in that order,
        /// so the camera is placed before any step.
        /// </summary>
        static void StartCam(mgCar car)
        {
            car.carCam = car.GetComponent<CarCam>();
            car.carCam.init();
            car.carCam.startCam();
            car.carCam.moveCamToCar();
        }

        [Fact]
        public void VEH_9_CarCamFollowsBehindAndAbove()
        {
            var car = VehTests.Car();
            StartCam(car);
            var cam = Camera.main.transform;
            var cc = car.carCam;
            // Right after moveCamToCar the camera sits exactly height above the car.
            Assert.Equal(car.tf.position.y + cc.height, cam.position.y, 3);
            EngineHost.SetAxis("Vertical", 1);
            EngineHost.StepSeconds(1);
            // After one second of throttle the camera has moved more than 10 along z, following
            // the car forward.
            Assert.True(cam.position.z > 10);
            EngineHost.SetAxis("Vertical", 0);
            EngineHost.StepSeconds(5);                        // stopped: the camera catches up
            // The rest pose is dist behind the car along its forward axis. Both points are
            // compared after ClampY0, and the camera must face roughly the car's way, with a dot
            // product above 0.5.
            var behind = car.tf.position - car.tf.forward * cc.dist;
            Assert.True(Vector3.Distance(behind.ClampY0(), cam.position.ClampY0()) < 0.5f, "cam " + cam.position + " car " + car.tf.position);
            Assert.True(Vector3.Dot(cam.forward, car.tf.forward) > 0.5f);
            // A far height change (over 20) is not eased until within 20.
            car.rb.isKinematic = true;
            car.tf.position += Vector3.up * 40;
            EngineHost.StepSeconds(1);
            Assert.InRange(cam.position.y, car.tf.position.y + cc.height - 10, car.tf.position.y + cc.height);
        }

        [Fact]
        public void VEH_9_LeavingTheCarGivesTheCameraBackToTheSoldier()
        {
            var soldier = Soldier();
            // The car is spawned at x 10 just above the ground, with a gun child, and init is
            // called directly.
            var car = Object.Instantiate(CarPrefab(c => Go("Gun", c).Add<mgGun>()), new Vector3(10, 0.01f, 0), Quaternion.identity).GetComponent<mgCar>();
            car.init();
            car.insertPlayer(soldier.player);               // CarManager.insertPlayer, then Driver.clientEnterCar
            StartCam(car);
            // While the soldier drives, CarCam.s is the car's camera. Ejecting is expected to hand
            // it back to the soldier's CarCam and to Game.s.carCam.
            Assert.Same(car.GetComponent<CarCam>(), CarCam.s);
            EngineHost.Step(5);
            car.ejectPlayer(false);                         // CarManager.exitPlayer
            Assert.Same(soldier.GetComponent<CarCam>(), CarCam.s);
            Assert.Same(CarCam.s, Game.s.carCam);
        }

        [Fact]
        public void VEH_12_WheelsSteerSpinAndSkidFxStartAndStop()
        {
            // Each wheel gets a looping skid source, smoke, and skid marks with a slip limit of
            // 0.05, so hard cornering is expected to pass the limit.
            var car = VehTests.Car(c =>
            {
                foreach (var w in c.GetComponentsInChildren<WheelCollider>())
                {
                    var g = w.gameObject;
                    g.Add<AudioSource>(a => { a.clip = Clip("skid"); a.loop = true; });
                    g.Add<WheelEffects>(e => e.skidSmoke = Go("Smoke", g).Add<ParticleSystem>());
                    g.Add<Skidmarks>(s => Set(s, "m_SlipLimit", 0.05f));
                }
                Go("Contrail", c).Add<TrailRenderer>().gameObject.Add<Contrail>();
            });
            var fl = car.tf.Find("WheelFL");
            var fx = fl.GetComponent<WheelEffects>();
            EngineHost.SetAxis("Vertical", 1);
            EngineHost.SetAxis("Horizontal", 1);
            EngineHost.StepSeconds(1);
            // Full steer is expected to turn the front-left wheel 35 to 40 degrees and spin its
            // first child. The trail width should be a tenth of curVelMag, for example 2 at 20.
            Assert.InRange(fl.localEulerAngles.y, 35f, 40.01f);
            Assert.NotEqual(Quaternion.identity, fl.GetChild(0).localRotation);
            Assert.Equal(car.curVelMag * 0.1f, car.GetComponentInChildren<TrailRenderer>().widthMultiplier, 1);
            Assert.True(fl.GetComponent<AudioSource>().isPlaying && fx.skidSmoke.isPlaying);
            EngineHost.SetAxis("Vertical", 0);
            EngineHost.SetAxis("Horizontal", 0);
            // Five idle seconds let the car slow down, after which the skid sound and smoke are
            // expected to stop.
            EngineHost.StepSeconds(5);
            Assert.False(fl.GetComponent<AudioSource>().isPlaying || fx.skidSmoke.isPlaying);
            Assert.True(Errors() == "", Errors());
        }

        [Fact]
        public void VEH_12_WheelDebrisScattersAroundTheWheel()
        {
            // A dirtForceCoef of 100 throws the debris hard enough to leave the wheel line.
            var car = VehTests.Car(c => { foreach (var w in c.GetComponentsInChildren<SuperWheel>()) w.dirtForceCoef = 100; });
            EngineHost.SetAxis("Vertical", 1);
            EngineHost.StepSeconds(1);
            var chunks = (GameObject[])Get(DebriManager.s, "skidChunks");   // dropped behind wheels at x = -1 and 1
            // A chunk dropped straight behind a wheel sits 1 from the car's x. At least one must
            // be more than 0.02 off that distance, which shows the debris was scattered.
            Assert.Contains(chunks, c => Mathf.Abs(Mathf.Abs(c.transform.position.x - car.tf.position.x) - 1) > 0.02f);
        }

        [Fact]
        public void VEH_12_JetExhaustStartsWhenAVacantJetIsEntered()
        {
            var soldier = Soldier(Bases);
            // The jet is vacant at x 10 and y 50, and its exhaust particle system starts at zero
            // emission.
            var jet = Object.Instantiate(CarPrefab(c =>
            {
                c.GetComponent<mgCar>().pentityType = PentityType.Jet;
                c.Add<JetParams>(j => j.trailRenderers = new TrailRenderer[0]);
                Go("Gun", c).Add<mgGun>();
                var exhaust = Go("Exhaust", c);
                exhaust.Add<ParticleSystem>(p => p.emissionRate = 0);
                exhaust.Add<LensFlare>();
                exhaust.Add<JetEffect>();
            }), new Vector3(10, 50, 0), Quaternion.identity).GetComponent<mgCar>(); // vacant, in the air
            jet.init();
            EngineHost.Step(5);
            // Entering the jet and giving it 60 of forward speed must raise the exhaust emission
            // within 0.3 seconds.
            jet.insertPlayer(soldier.player);
            jet.rb.linearVelocity = jet.tf.forward * 60;
            EngineHost.StepSeconds(0.3f);
            Assert.True(jet.GetComponentInChildren<ParticleSystem>().emissionRate > 0);
            Assert.True(Errors() == "", Errors());
        }

        [Fact]
        public void VEH_13_FrozenUntilHitThenFallsIntoResetAndDriftKeepsWorldVelocity()
        {
            // A bare scene with no soldier: a crate at y 10 and a rock it can touch.
            EngineHost.Reset();
            Scene();
            var fx = EngineHost.MakeAsset(() => Go("HitFX"));
            var crate = Go("Crate", null, 0, 10, 0);
            crate.Add<BoxCollider>();
            crate.Add<Rigidbody>();
            crate.Add<RTCSetCom>(c => c.COM = Vector3.down);
            crate.Add<SleepRBuntilHit>(s => s.fx = fx);
            // The reset zone spans y 0 to 2 and is 10 wide, under the crate.
            var zone = Go("ResetZone", null, 0, 1, 0);
            zone.Add<BoxCollider>(c => { c.isTrigger = true; c.size = new Vector3(10, 2, 10); });
            zone.Add<ResetBoundary>(r => r.resetPos = Go("ResetPos", null, 0, 100, 50).transform);
            var rock = Go("Rock", null, 0, 20, 0);
            rock.Add<BoxCollider>();
            EngineHost.Step(10);
            // A contact reported this early leaves the crate where it is; the contact is then
            // cleared.
            Assert.True(EngineHost.Contact(crate, rock));     // too early: stays
            EngineHost.Contact(crate, rock, false);
            EngineHost.Step(120);
            // After 120 steps the crate still hangs at y 10, with the centre of mass set by
            // RTCSetCom. The second contact wakes it and spawns the hit FX copy.
            Assert.Equal((Vector3.down, 10f), (crate.GetComponent<Rigidbody>().centerOfMass, crate.transform.position.y));
            Assert.True(EngineHost.Contact(crate, rock));
            Assert.NotNull(GameObject.Find("HitFX(Clone)"));
            EngineHost.StepSeconds(2);
            Assert.Equal(50f, crate.transform.position.z);      // moved to resetPos (and falls again)
            var txt = Go("DmgTxt");
            txt.transform.rotation = Quaternion.Euler(0, 90, 0);
            // A velocity of 10 along world x for 1 second must put the text at (10, 0, 0) even
            // though it is turned 90 degrees about y. The velocity is therefore applied in world
            // space, not along the object's own axes.
            txt.Add<InheritVelocity>().init(new Vector3(10, 0, 0), 1f);
            EngineHost.StepSeconds(1);
            Assert.True(Vector3.Distance(new Vector3(10, 0, 0), txt.transform.position) < 0.01f, "at " + txt.transform.position);
        }

        [Fact]
        public void VEH_13_MatchCapsuleKeepsItsCapsuleAndRemoveCollidersKeepsDisabledOnes()
        {
            EngineHost.Reset();
            Scene();
            var body = Go("Body").Add<CapsuleCollider>(c => { c.radius = 2; c.height = 5; });
            var hitbox = Go("Hitbox", body.gameObject).Add<CapsuleCollider>();
            // The hitbox is expected to take the body's radius 2 and height 5.
            Go("Matcher").Add<MatchCapsule>(m => { m.capsule = hitbox; m.otherCapsule = body; });
            var ship = Go("Ship");
            Go("Bolt", ship).Add<BoxCollider>();
            Go("Hull", ship).Add<BoxCollider>(c => { c.size = Vector3.one * 10; c.enabled = false; });
            // RemoveColliders is expected to strip the enabled Bolt collider and keep the disabled
            // Hull collider.
            ship.Add<RemoveColliders>();
            EngineHost.Step(2);
            Assert.Equal((2f, 5f), (hitbox.radius, hitbox.height));
            Assert.Null(ship.transform.Find("Bolt").GetComponent<Collider>());
            Assert.NotNull(ship.transform.Find("Hull").GetComponent<Collider>());
        }
    }
}
