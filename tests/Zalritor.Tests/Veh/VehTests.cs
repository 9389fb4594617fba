// VEH section: vehicles and movement, driven through the game's own classes on the engine stand-in.
using UnityEngine;
using Xunit;
using static Zalritor.Tests.Veh.VehWorld;

namespace Zalritor.Tests.Veh
{
    public class VehTests
    {
        static mgCar Car(System.Action<GameObject> more = null)
        {
            EngineHost.Reset();
            Scene();
            var car = Drive(CarPrefab(more));
            EngineHost.Step(10);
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
            Assert.Equal((1f, 0.5f, 4), (car.throttle, car.steer, car.wheelsOnGround));
            Assert.Equal(car.engineThrottle * 100, wc.motorTorque, 3);
            Assert.Equal(0.5f * 40, wc.steerAngle, 3);
            Assert.True(car.curSpeed > 1 && car.recordSpeed >= car.curSpeed, "speed " + car.curSpeed);
            Assert.True(car.tf.eulerAngles.y > 1, "yaw " + car.tf.eulerAngles.y);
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
            EngineHost.SetAxis("Vertical", -1);
            EngineHost.Step(2);
            Assert.True(car.relativeVelocity.z > 1);
            Assert.Equal((1f, true, true), (car.brakeInput, car.isBraking, tail.activeSelf));
            EngineHost.SetAxis("Vertical", 0);
            EngineHost.StepSeconds(3);
            var wc = car.GetComponentInChildren<WheelCollider>();
            Assert.Equal((1f, 5000f), (car.brakeInput, wc.brakeTorque));
            Assert.True(car.curSpeed < 0.5f, "still moving " + car.curSpeed);
        }

        [Fact]
        public void VEH_1_CarBelowTheGroundSnapsAboveIt()
        {
            var car = Car();
            car.tf.position = new Vector3(0, -20, 0);
            EngineHost.Step(2);
            Assert.True(car.tf.position.y >= 2f - 0.5f, "y " + car.tf.position.y);
        }

        [Fact]
        public void VEH_2_TurboBurnsJuiceAndRecharges()
        {
            var car = Car();
            var fx = car.tf.Find("Body/TurboFX").gameObject;
            EngineHost.SetButton("Turbo", true);
            EngineHost.Step(1);
            Assert.Equal((91f, true, true, 1f), (car.turboJuice, car.turboActive, fx.activeSelf, car.throttle));
            EngineHost.StepSeconds(1);
            Assert.Equal(61f, car.turboJuice, 0);
            EngineHost.StepSeconds(2.5f);
            Assert.Equal((0f, false, false), (car.turboJuice, car.turboActive, fx.activeSelf));
            EngineHost.SetButton("Turbo", false);
            EngineHost.StepSeconds(2);
            Assert.Equal(10f, car.turboJuice, 0);
            car.turboJuice = 99.99f;
            EngineHost.StepSeconds(1);
            Assert.Equal(100f, car.turboJuice, 3);
        }

        [Fact]
        public void VEH_3_JumpFromGroundThenHeldBoostsCostJuice()
        {
            var car = Car(c => c.GetComponent<mgCar>().jumpInitForce = 5);
            EngineHost.SetButton("Jump", true);
            EngineHost.Step(1);
            Assert.True(car.isJumping);
            Assert.Equal(10f, car.rb.linearVelocity.y, 1);
            EngineHost.Step(20);
            Assert.Equal(10, car.cJumpFrames > 10 ? 10 : car.cJumpFrames);
            Assert.True(car.turboJuice < 90, "juice " + car.turboJuice + " frames " + car.cJumpFrames);
        }

        [Fact]
        public void VEH_3_RightClickWhileSteeringRolls()
        {
            var car = Car();
            EngineHost.StepSeconds(1);
            EngineHost.SetAxis("Horizontal", 1);
            EngineHost.SetMouseButton(1, true);
            EngineHost.Step(1);
            EngineHost.SetMouseButton(1, false);
            Assert.True(car.isStuntRolling);
            Assert.False(car.reachedRollTorqueGoal);
            EngineHost.StepSeconds(1.2f);
            Assert.True(car.reachedRollTorqueGoal);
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
                foreach (var (x, z) in new[] { (-1f, 1.5f), (1f, 1.5f), (-1f, -1.5f), (1f, -1.5f) })
                    Go("Wheel", t, x, 0.3f, z).Add<WheelCollider>();
                t.Add<PlayerEntity>(p =>
                {
                    p.enableIfClient = p.enableIfNotClient = p.activateOnInitObjs = p.deactivateOnDeathObjs = p.deactivateInWater = new GameObject[0];
                    p.enableCompsIfClient = new MonoBehaviour[0];
                });
                t.Add<mgTank>(m => m.wheelSlipCurve = new AnimationCurve());
                return t;
            });
            var tank = Spawn(prefab).GetComponent<mgTank>();
            EngineHost.SetAxis("Horizontal", 1);
            EngineHost.SetKey(KeyCode.Z, true);
            EngineHost.Step(30);
            Assert.Equal((1f, 1f, 4), (tank.throttle, tank.steer, tank.wheelsOnGround));
            Assert.True(tank.transform.eulerAngles.y > 1, "yaw " + tank.transform.eulerAngles.y);
            Assert.Equal("", Errors());
        }
    }
}
