// UI-12 distance culling and LOD by camera distance (mgLOD scaled by fps).
using UnityEngine;
using Xunit;
using Zalritor.Optimization;
using static Zalritor.Tests.Ui.K;

namespace Zalritor.Tests.Ui
{
    /// <summary>
    /// Places one object for each distance component along the z axis and, after two frames, checks
    /// which parts are on as seen from the main camera. It then moves the camera to z 90 and, after
    /// just over a second, checks that the LOD model returns and the camera-distance part turns
    /// off.
    /// </summary>
    public class LodTests
    {
        [Fact]
        public void UI_12_PartsSwitchByCameraDistance()
        {
            EngineHost.Reset();
            GameObject near = null, far = null, dd = null, ad = null, dcd = null, lod = null, model = null;
            Rigidbody rb = null;
            Scene("Map", null, () =>
            {
                Go("Tools").Add<Framerate>();
                GameObject At(string n, float z) { var g = Go(n); g.transform.position = new Vector3(0, 0, z); return g; }
                // The part's object is 50 away, beyond its limit of 30.
                dd = Go("ddPart"); At("dd", 50).Add<DisableDist>(d => { d.objs = new[] { dd }; d.components = new MonoBehaviour[0]; d.MaxDist = 30; });
                ad = At("adPart", 50); At("ad", 0).Add<ActiveDistance>(a => { a.range = 30; a.objs = new[] { ad }; });
                dcd = Go("dcdPart"); At("dcd", 10).Add<DisableCamDist>(d => { d.objs = new[] { dcd }; d.components = new Behaviour[0]; });
                rb = At("rb", 1000).Add<Rigidbody>(); rb.gameObject.Add<CullRB>();
                lod = At("lod", 100); lod.Art();
                model = Go("model", lod); model.Art();
                // mgLOD hides its model child while the camera is far and shows it again when the
                // camera comes near.
                lod.Add("mgLOD");
            });
            EngineHost.Step(2);
            Assert.False(dd.activeSelf);
            Assert.False(ad.activeSelf);
            Assert.True(dcd.activeSelf);
            Assert.False(rb.detectCollisions);   // beyond 150 · quality level 5
            Assert.False(model.activeSelf);
            Assert.True(lod.activeSelf);         // mgLOD keeps its own object, so its loop goes on
            Camera.main.transform.position = new Vector3(0, 0, 90);
            EngineHost.StepSeconds(1.1f);
            Assert.True(model.activeSelf);
            Assert.False(dcd.activeSelf);   // now 80 from the camera, beyond 15
        }
    }
}
