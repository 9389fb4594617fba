// MISC-4..6: camera rigs, transform follow/look-at/procedural motion, procedural bone animation;
// the garage (UI-1) and intro (FLOW-1) camera rigs.
using UnityEngine;
using Xunit;

namespace Zalritor.Tests.Misc
{
    public class MotionTests
    {
        static void Near(Vector3 e, Vector3 a, float tol = 1e-3f) => Assert.True((e - a).magnitude < tol, $"expected {e}, got {a}");

        // A target car held still by the test (kinematic) but reporting a velocity, as the rigs read it.
        static Rigidbody Target(Vector3 vel)
        {
            var t = M.Go("target"); var rb = t.AddComponent<Rigidbody>();
            rb.isKinematic = true; rb.linearVelocity = vel;
            return rb;
        }

        [Fact]
        public void MISC_4_CameraRigsSitBehindTheTargetsVelocity()
        {
            EngineHost.Reset();
            var rb = Target(new Vector3(100, 0, 0));
            var cam = M.Go("cam", false); cam.tag = "MainCamera"; cam.AddComponent<Camera>();
            var f = cam.AddComponent<CamFollow>(); f.target = rb.transform; f.targetRB = rb;
            cam.SetActive(true);
            EngineHost.Step(2);
            Near(new Vector3(-4, 4, 0), cam.transform.position);
            Object.Destroy(f);

            var me = M.Go("rig", false).AddComponent<CamFollowMe>(); me.target = rb.transform; me.targetRB = rb;
            me.gameObject.SetActive(true);
            EngineHost.Step(2);
            rb.linearVelocity = new Vector3(0, 0, 100);
            EngineHost.Step(2);
            Near(new Vector3(0, 4, -4), cam.transform.position);
            rb.transform.rotation = Quaternion.Euler(0, 90, 0);
            me.reset();
            Near(new Vector3(-4, 4, 0), cam.transform.position);
            M.NoErrors();
        }
    
        [Fact]
        public void MISC_5_FollowLookAtAndProceduralMotion()
        {
            EngineHost.Reset();
            var cam = M.Go("cam"); cam.tag = "MainCamera"; cam.AddComponent<Camera>();
            var t = M.Go("target").transform; t.position = new Vector3(0, 2, 10); t.rotation = Quaternion.Euler(0, 90, 0);
            var rb = t.gameObject.AddComponent<Rigidbody>(); rb.isKinematic = true;
            var root = M.Go("root", false);
            T Add<T>(string n, Vector3 p = default) where T : Component { var g = M.Go(n, true, root.transform); g.transform.position = p; return g.AddComponent<T>(); }
            Add<FollowRotation>("fr").followTF = t;
            var fy = M.Go("fy", true, root.transform).AddComponent(System.Type.GetType("FollowYpos, Zalritor")).Set("followObj", t).Set("yOffset", 1f);
            fy.transform.position = new Vector3(5, 0, 5);
            Add<PointAtTarget>("pt").target = t;
            Add<dbLookAt>("la").lookAtTF = t;
            Add<LockOrientation>("lo");
            var orig = Add<lockToOrigRot>("lr").transform;
            var rr = Add<ResetRotOnEnable>("rr").transform;
            var orbit = Add<Orbit>("orbit", new Vector3(0, 7, 0)).transform;
            Add<Rotateobject>("r1").speed = 90; Add<RotateObject>("r2").axisSpeed = new Vector3(90, 0, 0);
            Add<LateScale>("ls").mag = 3;
            var lt = Add<LerpTransform>("lt"); lt.goalTF = t; lt.amount = 1;
            var tw = Add<TweenFragment>("tw"); tw.TargetPos = t; tw.LerpTime = 0.2f;
            var sf = Add<SmoothFollowRB>("sf"); sf.targetRB = rb; sf.moveRate = 0.5f; sf.offsetPos = Vector3.up;
            var fx = Add<MatchScaleFX>("fx"); fx.matchTF = t; fx.light = fx.gameObject.AddComponent<Light>(); fx.light.range = 5; fx.tfs = new[] { orig };
            var rel = Add<RelativeWorldPos>("rel"); rel.transform.localPosition = Vector3.right;
            var nm = Add<NoiseMotion>("nm", new Vector3(0, 5, 0)); Add<SwarmCenter>("sw").speed = 90;
            root.AddComponent<Zalritor.PlayerEntity>().enabled = false;
            var joints = new[] { M.Go("j0"), M.Go("j1"), M.Go("j2") };
            Add<Zalritor.Antennae>("ant").jointObjs = joints;
            root.SetActive(true);
            EngineHost.Step();
            joints[0].transform.localPosition = Vector3.right;
            Quaternion r1 = root.transform.Find("r1").rotation, r2 = root.transform.Find("r2").rotation, r3 = root.transform.Find("sw").rotation;
            orig.rotation = rr.rotation = Quaternion.Euler(0, 45, 0);
            rr.gameObject.SetActive(false);
            t.localScale = Vector3.one * 2; root.transform.position = Vector3.up;
            EngineHost.StepSeconds(1f);
            Assert.Equal(t.localRotation, root.transform.Find("fr").localRotation);
            Near(new Vector3(5, 3, 5), fy.transform.position);
            Near((t.position - Vector3.up).normalized, root.transform.Find("pt").forward);
            Near((t.position - Vector3.up).normalized, root.transform.Find("la").forward);
            Near(Vector3.up, root.transform.Find("lo").forward);
            Assert.Equal(Quaternion.identity, orig.rotation); Assert.Equal(Quaternion.identity, rr.rotation);
            Near(new Vector3(Mathf.Sin(Time.time), 8, Mathf.Cos(Time.time)), orbit.position);
            Assert.Equal(90f, Vector3.Angle(r1 * Vector3.forward, root.transform.Find("r1").forward), 1);
            Assert.Equal(90f, Vector3.Angle(r2 * Vector3.forward, root.transform.Find("r2").forward), 1);
            Assert.Equal(90f, Vector3.Angle(r3 * Vector3.forward, root.transform.Find("sw").forward), 1);
            Assert.InRange(nm.transform.position.x, 0.05f, 1f);
            Assert.Equal(Vector3.one * 3, root.transform.Find("ls").localScale);
            Near(t.localPosition * 0.5f + Vector3.up, lt.transform.position);
            Near(t.position, tw.transform.position);
            Near(t.position + t.up, sf.transform.position);
            Assert.Equal((10f, Vector3.one * 2), (fx.light.range, orig.localScale));
            Near(new Vector3(1, 1, 0), rel.transform.position);
            Assert.Equal((Vector3.zero, -Vector3.right), (joints[0].transform.position, joints[1].transform.position));
            M.NoErrors();
        }
    
        [Fact]
        public void MISC_6_BonesAimAndSwayWithTheRoot()
        {
            EngineHost.Reset();
            var root = M.Go("root", false); root.transform.position = new Vector3(100, 0, 0);
            var aim = M.Go("aim", true, root.transform).AddComponent<BoneAim>(); aim.amount = 0.5f;
            var sway = M.Go("sway", true, root.transform).AddComponent<BoneAnim>();
            root.SetActive(true);
            aim.assignTarget(M.Go("t").transform); aim.target.position = new Vector3(110, 0, 0);
            EngineHost.Step();
            Assert.Equal(45f, Vector3.Angle(Vector3.forward, aim.transform.forward), 1);
            Assert.Equal(Quaternion.identity, sway.transform.rotation);
            for (int i = 0; i < 20; i++) { root.transform.position += Vector3.forward; EngineHost.Step(); }
            Assert.NotEqual(Quaternion.identity, sway.transform.rotation);
            sway.enabled = false;
            Assert.Equal(Quaternion.identity, sway.transform.rotation);
            M.NoErrors();
        }

        [Fact]
        public void UI_1_GarageCamEasesTowardItsPointAndAims()
        {
            EngineHost.Reset();
            var cam = M.Go("cam"); cam.tag = "MainCamera"; cam.AddComponent<Camera>();
            var gc = M.Go("rig", false).AddComponent<GarageCam>();
            gc.targetTF = M.Go("spot").transform; gc.targetTF.position = new Vector3(10, 0, 0);
            gc.aimAt = M.Go("car").transform; gc.aimAt.position = new Vector3(10, 0, 10);
            gc.speed = 50;
            gc.gameObject.SetActive(true);
            EngineHost.StepSeconds(2f);
            Near(new Vector3(10, 0, 0), cam.transform.position, 0.01f);
            Near(Vector3.forward, cam.transform.forward, 0.01f);
        }
    }
}
