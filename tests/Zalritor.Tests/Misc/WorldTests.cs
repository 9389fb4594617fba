// MISC-19..23: mesh combining and clustering, terrain stitching, mud tracks, tank-kit parts, the water-volume logger.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Zalritor.Tests.Misc
{
    public class WorldTests
    {
        /// <summary>
        /// Each part is an active child with an empty Mesh and the given material, placed at a
        /// world position.
        /// </summary>
        static GameObject Part(string name, Transform parent, Vector3 pos, Material mat)
        {
            var g = M.Go(name, true, parent); g.transform.position = pos;
            g.AddComponent<MeshFilter>().sharedMesh = new Mesh();
            g.AddComponent<MeshRenderer>().sharedMaterial = mat;
            return g;
        }

        [Fact]
        public void MISC_19_ChildMeshesCombinedAndClustered()
        {
            EngineHost.Reset();
            var mat = new Material(new Shader());
            // GetComponent<MeshRenderer> follows AddComponent<CombineChildren> directly, so comb
            // is expected to have a renderer without the test adding one.
            var comb = M.Go("comb", false); comb.AddComponent<Zalritor.CombineChildren>().GetComponent<MeshRenderer>().sharedMaterial = mat;
            var a = Part("a", comb.transform, Vector3.zero, mat); var b = Part("b", comb.transform, Vector3.right, mat);
            comb.SetActive(true); EngineHost.Step();
            // The children are deactivated, while comb stays active and holds the combined mesh.
            Assert.True(comb.activeSelf); Assert.False(a.activeSelf || b.activeSelf);
            Assert.NotNull(comb.GetComponent<MeshFilter>().sharedMesh);

            var city = M.Go("city", false); city.AddComponent<Zalritor.ClusterObjs>();
            // The houses at x = 0 and 1 are one unit apart, and so are those at 100 and 101. The
            // 99-unit gap between the pairs is expected to split them into two clusters.
            foreach (var x in new[] { 0, 1, 100, 101 }) Part("house" + x, city.transform, new Vector3(x, 0, 0), mat);
            city.SetActive(true);
            EngineHost.Step();
            var groups = Enumerable.Range(0, city.transform.childCount).Select(i => city.transform.GetChild(i)).ToList();
            Assert.Equal(new[] { "ClusterGroup", "ClusterGroup" }, groups.Select(g => g.name));
            // Each group is active, has no children left, and holds its own combined mesh.
            Assert.All(groups, g => Assert.True(g.gameObject.activeSelf && g.childCount == 0 && g.GetComponent<MeshFilter>().sharedMesh != null));

            var mg = M.Go("mg").AddComponent<mgCombineChildren>();
            var other = new Material(new Shader());
            // p and q use different materials, so one "Combined mesh" object is expected for each
            // material.
            var p = Part("p", mg.transform, Vector3.zero, mat); var q = Part("q", mg.transform, Vector3.up, other);
            // updateMesh is called directly on an already active object, not through activation.
            mg.updateMesh();
            Assert.False(p.GetComponent<Renderer>().enabled || q.GetComponent<Renderer>().enabled);
            Assert.Equal(2, mg.GetComponentsInChildren<Transform>().Count(t => t.name == "Combined mesh"));
            M.NoErrors();
        }
    
        [Fact]
        public void MISC_20_TerrainsStitchedAndTextureQueried()
        {
            EngineHost.Reset();
            // All three terrains share this one TerrainData, 100 by 100 units with a 4x4 alphamap,
            // so a write to it shows on every tile.
            var data = new TerrainData { size = new Vector3(100, 50, 100), alphamapResolution = 4 };
            var t = new Terrain[3];
            // t1 lies on +x of t0 and t2 on +z of t0, which makes them t0's right and top
            // neighbours.
            var at = new[] { Vector3.zero, new Vector3(100, 0, 0), new Vector3(0, 0, 100) };
            for (int i = 0; i < 3; i++) { t[i] = M.Go("t" + i).AddComponent<Terrain>(); t[i].terrainData = data; t[i].transform.position = at[i]; }
            M.Go("stitch").AddComponent<TerrainStitch.TerrainNeighbours>();
            EngineHost.Step();
            // Nothing lies at -x, so t0's left neighbour stays null.
            Assert.Equal((t[1], t[2], (Terrain)null), (t[0].rightNeighbor, t[0].topNeighbor, t[0].leftNeighbor));
            Assert.Equal((t[0], t[0]), (t[1].leftNeighbor, t[2].bottomNeighbor));
            // This is a single alphamap cell with three layers: layer 0 has weight 0.1 and layer 2
            // has weight 0.9.
            var splat = new float[1, 1, 3]; splat[0, 0, 2] = 0.9f; splat[0, 0, 0] = 0.1f;
            // The cell is written at alphamap column 2, row 1.
            data.SetAlphamaps(2, 1, splat);
            // On t0 this point is 60/100 and 30/100 across. With 4 cells per side that is 2.4 and
            // 1.2, which fall in cell (2, 1), the one written above.
            var pos = new Vector3(60, 0, 30);
            Assert.Equal(new[] { 0.1f, 0f, 0.9f }, TerrainSurface.GetTextureMix(pos));
            // Layer 2 is the heaviest at the written cell. The origin's cell is untouched, so its
            // main texture is 0.
            Assert.Equal((2, 0), (TerrainSurface.GetMainTexture(pos), TerrainSurface.GetMainTexture(Vector3.zero)));
            M.NoErrors();
        }

        [Fact]
        public void MISC_21_MouseDragPaintsTracksAndMarksPoints()
        {
            EngineHost.Reset();
            var cam = M.Go("cam"); cam.tag = "MainCamera"; cam.AddComponent<Camera>();
            // Euler 90 about X makes the camera look straight down from y = 10 onto the mud.
            cam.transform.position = new Vector3(0, 10, 0); cam.transform.rotation = Quaternion.Euler(90, 0, 0);
            var mud = M.Go("mud", false); mud.AddComponent<BoxCollider>().size = new Vector3(10, 0.1f, 10);
            mud.AddComponent<MeshRenderer>().sharedMaterial = new Material(new Shader());
            mud.AddComponent<DrawTracksWithMouse>().drawShader = new Shader();
            mud.SetActive(true);
            EngineHost.Step();
            // Props reads the material's internal "m_Props" dictionary through Get, which holds
            // the values set on it.
            System.Collections.Generic.IDictionary<string, object> Props(object m) => (System.Collections.Generic.IDictionary<string, object>)m.Get("m_Props");
            var draw = Props(mud.GetComponent<DrawTracksWithMouse>().Get("drawMat"));
            var splat = (RenderTexture)Props(mud.GetComponent<MeshRenderer>().material)["_Splat"];
            // The splat texture is 1024 pixels wide. The brush size is 8 and the transparency is 1
            // (spelled "_Trasparency" in the key).
            Assert.Equal((1024, 8f, 1f), (splat.width, draw["_BrushSize"], draw["_Trasparency"]));
            EngineHost.SetMousePosition(new Vector3(640, 360, 0));
            EngineHost.SetMouseButton(0, true); EngineHost.Step();
            var uv = (Vector4)draw["_Coordinate"];
            // The mouse point hits the mud at its centre, giving UV (0.5, 0.5).
            Assert.Equal((0.5f, 0.5f), ((float)System.Math.Round(uv.x, 3), (float)System.Math.Round(uv.y, 3)));
            // The right button is used instead of the left. The point it marks is expected at y =
            // 0.05, the top face of the 0.1-thick mud box.
            EngineHost.SetMouseButton(0, false); EngineHost.SetMouseButton(1, true); EngineHost.Step();
            Assert.True((db.shapes[1].from - new Vector3(0, 0.05f, 0)).magnitude < 1e-3f);
            // The rock is wider and higher than the mud, so it sits between the camera and the
            // mud.
            var rock = M.Go("rock"); rock.AddComponent<BoxCollider>().size = new Vector3(20, 0.1f, 20); rock.transform.position = new Vector3(2, 1, 0);
            EngineHost.SetMouseButton(0, true); EngineHost.Step();
            // The coordinate is unchanged, because the left click now hits the rock, not the mud.
            Assert.Equal(uv, draw["_Coordinate"]);   // another collider in front paints nothing here
            M.NoErrors();
        }

        [Fact]
        public void MISC_22_TankPartsSetUpBodyWheelsAndLight()
        {
            EngineHost.Reset();
            var tank = M.Go("tank", false);
            // The starting damping of 0.1 is the value expected back once the landing ends.
            var rb = tank.AddComponent<Rigidbody>(); rb.useGravity = false; rb.linearDamping = 0.1f;
            var body = M.Go("body", true, tank.transform).AddComponent<ChobiAssets.PTM.MainBody_Setting_CS>();
            // Soft landing lasts 0.5 s. During it the rigidbody's damping and constraints are
            // changed.
            body.Soft_Landing_Flag = true; body.Landing_Time = 0.5f;
            var wheel = M.Go("wheel", true, tank.transform).AddComponent<ChobiAssets.PTM.Wheel_Resize_CS>();
            M.Go("light", true, tank.transform).AddComponent<ChobiAssets.PTM.Main_Light_Control_CS>();
            // The wheel collider is offset to local x = 1, and the mesh is expected to follow its
            // world pose.
            var wc = M.Go("wc", true, tank.transform).AddComponent<WheelCollider>(); wc.transform.localPosition = new Vector3(1, 0, 0);
            var mesh = M.Go("mesh", true, tank.transform).AddComponent<TankWheel>(); mesh.followTF = wc.transform;
            tank.SetActive(true);
            // Main_Light_Control_CS.Instance already holds a light straight after activation,
            // before any step.
            Assert.NotNull(ChobiAssets.PTM.Main_Light_Control_CS.Instance.Main_Light);
            EngineHost.Step();
            // After one step the test expects 14 solver iterations, layer 23 on the body, and
            // damping raised to 20 during the landing.
            Assert.Equal((14, 23, 20f), (rb.solverIterations, body.gameObject.layer, rb.linearDamping));
            // The wheel is expected at scale 0.55 on the first step, and back at 1 after the
            // landing, with its resize component removed.
            Assert.Equal(Vector3.one * 0.55f, wheel.transform.localScale);
            wc.GetWorldPose(out var pose, out _);
            Assert.Equal(pose, mesh.transform.position);
            EngineHost.StepSeconds(0.5f);
            // Once the 0.5 s landing time passes, the damping returns to 0.1 and all constraints
            // are cleared.
            Assert.Equal((0.1f, RigidbodyConstraints.None), (rb.linearDamping, rb.constraints));
            Assert.Equal(Vector3.one, wheel.transform.localScale);
            Assert.Null(wheel.GetComponent<ChobiAssets.PTM.Wheel_Resize_CS>());
            M.NoErrors();
        }

        [Fact]
        public void MISC_23_WaterVolumeListenerLogsEnterAndExit()
        {
            EngineHost.Reset();
            var water = M.Go("water"); water.AddComponent<BoxCollider>().isTrigger = true; water.AddComponent<LuxWater.LuxWater_WaterVolume>();
            // The camera has a collider and a kinematic rigidbody, which Unity needs in order to
            // report trigger contacts with the water.
            var cam = M.Go("cam"); cam.transform.position = Vector3.up * 10; cam.AddComponent<Camera>(); cam.AddComponent<SphereCollider>(); cam.AddComponent<Rigidbody>().isKinematic = true;
            var listener = M.Go("listener"); listener.AddComponent<LuxWater_WaterVolumeListener>();
            // One enter and one exit are simulated while the listener exists.
            EngineHost.Contact(cam, water); EngineHost.Contact(cam, water, false);
            // After the listener is destroyed, the next enter must not be logged.
            Object.DestroyImmediate(listener);
            EngineHost.Contact(cam, water);
            // Exactly two matching logs are expected, in order, "Entered." then "Exited.", with
            // nothing from the contact after the destroy.
            Assert.Equal(new[] { "Entered.", "Exited." }, EngineHost.Logs.FindAll(l => l.EndsWith("ed.")));
            M.NoErrors();
        }
    }
}
