// MISC-7..9: secondary cameras, reflection-probe refresh, light and flare fades.
using UnityEngine;
using Xunit;

namespace Zalritor.Tests.Misc
{
    /// <summary>
    /// The fixture's calls to EngineHost.Reset at the start of each test keep a tagged main camera,
    /// GL.invertCulling and other engine state from carrying over between tests.
    /// </summary>
    public class RenderTests
    {
        // Stands for a post-effect sitting on a camera: counts renders and sees the culling state inside one.
        class RenderSpy : MonoBehaviour { public int renders; public bool inverted; void OnPostRender() { renders++; inverted = GL.invertCulling; } }

        /// <summary>
        /// The main camera carries the "MainCamera" tag, which is how Unity's Camera.main finds it.
        /// Its field of view is set to 75, not the default of 60, so a copied value can be told
        /// apart from an untouched one.
        /// </summary>
        static Camera MainCam()
        {
            var g = M.Go("main"); g.tag = "MainCamera";
            var c = g.AddComponent<Camera>(); c.fieldOfView = 75; return c;
        }

        [Fact]
        public void MISC_7_SecondaryCamerasRenderFlippedSlowAndMatched()
        {
            EngineHost.Reset();
            MainCam();
            // Each camera's components are added before SetActive(true), so every component sees
            // its camera and its configured fields when it wakes.
            var depth = M.Go("depth", false); var dc = depth.AddComponent<Camera>();
            var spy = depth.AddComponent<RenderSpy>(); depth.AddComponent<DepthCam>(); depth.AddComponent<MatchFOV>();
            depth.SetActive(true);
            var slow = M.Go("slow", false); var sc = slow.AddComponent<Camera>();
            var slowSpy = slow.AddComponent<RenderSpy>(); slow.AddComponent<SlowRenderCam>().FPS = 10;
            slow.SetActive(true);
            var far = M.Go("far"); var fc = far.AddComponent<Camera>(); var farSpy = far.AddComponent<RenderSpy>();
            // SlowRenderCam is pointed at fc through renderCam. The "far" object has no
            // SlowRenderCam of its own, so its render count reflects only the rate set from this
            // separate object.
            var rate = M.Go("rate", false); rate.AddComponent<SlowRenderCam>().renderCam = fc; rate.SetActive(true);   // a camera on another object
            EngineHost.StepSeconds(1f);
            // DepthCam is expected to ask for a depth texture, and MatchFOV is expected to copy
            // the main camera's 75 degrees.
            Assert.Equal((DepthTextureMode.Depth, 75f), (dc.depthTextureMode, dc.fieldOfView));
            // The spy saw culling inverted during the depth camera's render, but the global flag
            // is false again afterwards, so the inversion lasts only for that camera's render.
            Assert.True(spy.inverted); Assert.False(GL.invertCulling);
            // A negative m11 means the projection's Y axis is flipped. The inverted culling above
            // keeps faces from being culled the wrong way under that flip.
            Assert.True(dc.projectionMatrix.m11 < 0);
            // FPS 10 over one second gives 10 renders, and 11 covers a render that lands on the
            // one-second boundary.
            Assert.InRange(slowSpy.renders, 10, 11); Assert.InRange(farSpy.renders, 10, 11);
            // The slow camera's own Camera stays disabled, so its counted renders are not ordinary
            // per-frame renders.
            Assert.False(sc.enabled);
            M.NoErrors();
        }

        [Fact]
        public void MISC_8_ReflectionProbesRenderAtStartAndPeriodically()
        {
            EngineHost.Reset();
            var g = M.Go("probes", false); var probe = g.AddComponent<ReflectionProbe>();
            // Refresh every 1 s from ReflectionProbeUpdater and every 2 s from SlowUpdateRefProbe.
            // Both components share the one probe, so their renders add up.
            g.AddComponent<ReflectionProbeUpdater>().freq = 1; g.AddComponent<SlowUpdateRefProbe>().updateInterval = 2;
            // The baseline is read before activation, so both components' Start renders fall after
            // it.
            int before = probe.RenderProbe();
            g.SetActive(true);
            // The step is 4.1 s rather than 4 s so that the 4-second ticks of both components land
            // inside the window, even with rounding in the accumulated step time.
            EngineHost.StepSeconds(4.1f);
            // The probe's render id counts every render since the test's own call: 1 + 5 (Start, 1..4 s) + 3 (Start, 2, 4 s).
            Assert.Equal(9, probe.RenderProbe() - before);
            // Both components leave the probe in ViaScripting mode, so it renders only when it is
            // called and never on its own.
            Assert.Equal(UnityEngine.Rendering.ReflectionProbeRefreshMode.ViaScripting, probe.refreshMode);
            M.NoErrors();
        }

        [Fact]
        public void MISC_9_LightsAndFlaresFade()
        {
            EngineHost.Reset();
            var cam = MainCam();
            // The curve falls from 1 at time 0 to 0 at time 1. The light starts at intensity 2,
            // and after 31 steps it is expected at 1.
            var fade = M.Go("fade", false); fade.AddComponent<Light>().intensity = 2;
            fade.AddComponent<FadeLight>().anim = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
            // Expecting 0.5^25 after 31 steps means dimCoef is applied 25 times, so six of the
            // steps do not dim.
            var flash = M.Go("flash", false); flash.AddComponent<Light>(); flash.AddComponent<FlashLight>().dimCoef = 0.5f;
            // The two flares sit 100 and 2000 units along +z from the main camera at the origin.
            // Their distance decides how each one fades.
            var near = M.Go("near", false); near.transform.position = new Vector3(0, 0, 100); near.AddComponent<LensFlare>(); near.AddComponent<FlareFade>();
            var far = M.Go("far", false); far.transform.position = new Vector3(0, 0, 2000); far.AddComponent<LensFlare>(); far.AddComponent<FlareFade>();
            // Activating all four together starts their per-step counts on the same step.
            foreach (var g in new[] { fade, flash, near, far }) g.SetActive(true);
            EngineHost.Step(31);
            Assert.Equal(1f, fade.GetComponent<Light>().intensity, 2);
            // The precision of 6 decimals works because 0.5^25 is about 3e-8, which is effectively
            // zero at that precision.
            Assert.Equal(Mathf.Pow(0.5f, 25), flash.GetComponent<Light>().intensity, 6);
            Assert.Equal(0.25f, near.GetComponent<LensFlare>().brightness, 4);
            // The far flare is expected to have been multiplied by 0.9 once per dimming step, 25
            // times, the same count as the flash light.
            Assert.Equal(Mathf.Pow(0.9f, 25), far.GetComponent<LensFlare>().brightness, 4);
            M.NoErrors();
        }
    }
}
