// MISC-1..3: start-time helpers, timed destroy and spawn-on-destroy, audio one-shots; footsteps (VEH-8).
using System.Linq;
using UnityEngine;
using Xunit;

namespace Zalritor.Tests.Misc
{
    public class StartupTests
    {
        [Fact]
        public void MISC_1_StartTimeHelpersSetUpTheScene()
        {
            EngineHost.Reset();
            // The root starts inactive so that every component added below is configured before
            // its Awake and Start run on SetActive(true).
            var root = M.Go("root", false);
            // "a" and "b" start inactive and "hide" starts active, so each helper's effect shows
            // as a change of state.
            GameObject a = M.Go("a", false), b = M.Go("b", false), hide = M.Go("hide");
            // The light and both renderers start disabled. The first is turned on by
            // EnableOnStart, and the other two by DelayEnable after 0.5 s.
            var beh = M.Go("beh").AddComponent<Light>(); beh.enabled = false;
            var rend = M.Go("rend").AddComponent<MeshRenderer>(); rend.enabled = false;
            var late = M.Go("late").AddComponent<MeshRenderer>(); late.enabled = false;
            var own = root.AddComponent<MeshRenderer>();
            var ps = root.AddComponent<ParticleSystem>();
            // The prefab is an asset, so InstaFab's copy is named "fab(Clone)" and can be found
            // under root below.
            var prefab = EngineHost.MakeAsset(() => new GameObject("fab"));
            // The child has world position (1, 2, 3) under root. The test expects it to be
            // unparented at the same world position, with WorldspaceOnStart removed from it.
            var child = M.Go("child", true, root.transform); child.transform.position = new Vector3(1, 2, 3);
            child.AddComponent<WorldspaceOnStart>();
            // The Awake list takes effect during SetActive(true), so "a" is active at once. The
            // Start list waits for the first step, so "b" is still off until then.
            root.AddComponent<ActivateOnStart>().Set("activateOnAwakeObjs", new[] { a }).Set("activateOnStartObjs", new[] { b });
            // An empty components array means only the renderer list has any effect here.
            root.AddComponent<EnableOnStart>().Set("components", new MonoBehaviour[0]).Set("renderers", new Renderer[] { rend });
            root.AddComponent<HideOnAwake>().objs = new[] { hide };
            var de = root.AddComponent<DelayEnable>(); de.delay = 0.5f; de.behaviours = new Behaviour[] { beh }; de.renderers = new Renderer[] { late };
            // DisableRenderer acts on root's own MeshRenderer ("own"), and PlayParticles starts
            // root's ParticleSystem.
            root.AddComponent<DisableRenderer>(); root.AddComponent<PlayParticles>();
            root.AddComponent<InstaFab>()._prefab = prefab;
            root.SetActive(true);
            // This is checked before any step, which separates the Awake work from the Start work.
            Assert.True(a.activeSelf); Assert.False(b.activeSelf);
            EngineHost.Step();
            Assert.True(b.activeSelf); Assert.False(hide.activeSelf); Assert.True(rend.enabled);
            Assert.False(own.enabled); Assert.True(ps.isPlaying);
            Assert.Null(child.transform.parent); Assert.Equal(new Vector3(1, 2, 3), child.transform.position);
            Assert.Null(child.GetComponent<WorldspaceOnStart>());
            var fab = root.transform.Find("fab(Clone)");
            // The clone is parented under root at local position zero.
            Assert.NotNull(fab); Assert.Equal(Vector3.zero, fab.localPosition);
            Assert.False(beh.enabled || late.enabled);
            // This is exactly DelayEnable's 0.5 s delay. Before it, both the light and the late
            // renderer stay off.
            EngineHost.StepSeconds(0.5f);
            Assert.True(beh.enabled && late.enabled);
            M.NoErrors();
        }
    
        [Fact]
        public void MISC_2_TimedDestroyAndSpawnAtLastPose()
        {
            EngineHost.Reset();
            // The camera stays at the origin, and WaitForDestroy measures its distance from it.
            var cam = M.Go("cam"); cam.tag = "MainCamera"; cam.AddComponent<Camera>();
            var prefab = EngineHost.MakeAsset(() => new GameObject("boom"));
            // DeadTime destroys this object after 1 s. SpawnOnDestroy then creates the boom prefab
            // where the object last stood.
            var dead = M.Go("dead", false); dead.AddComponent<DeadTime>().LifeTime = 1f;
            dead.AddComponent<SpawnOnDestroy>().spawnPrefab = prefab;
            dead.SetActive(true);
            var far = M.Go("far", false); far.transform.position = new Vector3(0, 0, 100);
            // With relativeToDistance set and the object 100 units from the camera, the test
            // expects it to be gone after one step, not after 0.9 s.
            var w = far.AddComponent<WaitForDestroy>(); w.lifeTime = 0.9f; w.relativeToDistance = true;
            far.SetActive(true);
            EngineHost.Step();
            // Unity's bool conversion on a GameObject is false once the object is destroyed, which
            // is how the destruction is asserted here.
            Assert.False(far);
            // The object is moved after it started, so the spawn position shows that the last pose
            // is used, not the starting one.
            dead.transform.position = new Vector3(5, 0, 0);
            // At 0.9 s the object is still alive. The next 0.1 s brings the total to the 1 s
            // LifeTime, when it is destroyed.
            EngineHost.StepSeconds(0.9f);
            Assert.True(dead);
            EngineHost.StepSeconds(0.1f);
            Assert.False(dead);
            var boom = GameObject.Find("boom(Clone)");
            Assert.Equal(new Vector3(5, 0, 0), boom.transform.position);
        }
    
        // Game.s and GameData.s as the arena scene holds them (their Awake is not run: objects stay inactive).
        static Zalritor.Game Game(params AudioClip[] hinge)
        {
            // Both static singletons, GameData.s and Game.s, are assigned directly, because the
            // objects stay inactive and their own Awake never runs.
            var gd = M.Go("GameData", false).AddComponent<Zalritor.GameData>();
            gd.settings = ScriptableObject.CreateInstance<Zalritor.GameSettings>();
            Zalritor.GameData.s = gd;
            var g = M.Go("Game", false);
            var game = Zalritor.Game.s = g.AddComponent<Zalritor.Game>();
            // The hinge clips passed in become GameAudio's door hinge clips, which DoorHingeAudio
            // draws from in MISC-3.
            game.gaudio = g.AddComponent<GameAudio>(); game.gaudio.doorHingeClips = hinge;
            return game;
        }

        [Fact]
        public void MISC_3_AudioOneShotsAndAmbientSounds()
        {
            EngineHost.Reset();
            // 44100 samples at 44100 Hz make a clip exactly 1 s long. That length is why the
            // one-shot object below lives for about a second.
            var clip = AudioClip.Create("c", 44100, 1, 44100, false);
            // Audio.Play creates the "AudioObj" object that is found by name below.
            Audio.Play(clip, 0.5f);
            var obj = GameObject.Find("AudioObj");
            Assert.True(obj.GetComponent<AudioSource>().isPlaying);
            // The object is still there after one step and gone after one more second, which
            // matches the clip's 1 s length.
            EngineHost.Step();
            Assert.True(obj);
            EngineHost.StepSeconds(1f);
            Assert.False(obj);

            var car = M.Go("car"); car.transform.position = new Vector3(3, 0, 0);
            // The source is parented to the car and is fully 3D (spatialBlend 1), with volume 0.7,
            // and it is already playing.
            var src = RTCCreateAudioSource.NewAudioSource(car, "engine", 2, 0.7f, clip, true, true, false);
            Assert.Equal((car.transform, 1f, 0.7f, true), (src.transform.parent, src.spatialBlend, src.volume, src.isPlaying));

            var game = Game(clip, clip, clip);
            // Both hit-blast arrays share one single-clip array, so RandomSound has a clip
            // whichever of the two it reads.
            game.sndHitBlasts = game.sndHitBlastMix = new[] { clip };
            var amb = M.Go("amb", false); var asrc = amb.AddComponent<AudioSource>();
            amb.AddComponent<Zalritor.RandomSound>().type = Zalritor.SoundType.HitBlast;
            amb.SetActive(true); EngineHost.Step();
            // Besides playing, the ambient source is switched to linear rolloff.
            Assert.True(asrc.isPlaying); Assert.Equal(AudioRolloffMode.Linear, asrc.rolloffMode);

            var door = M.Go("door", false);
            // The door has no gravity, and the hinge axis is up, so it can only swing about Y.
            var rb = door.AddComponent<Rigidbody>(); rb.useGravity = false; door.AddComponent<BoxCollider>();
            door.AddComponent<HingeJoint>().axis = Vector3.up;
            door.AddComponent<Zalritor.DoorHingeAudio>();
            door.SetActive(true); EngineHost.Step();
            var wall = M.Go("wall"); wall.AddComponent<BoxCollider>();
            // Setting a spin of 5 rad/s about Y just before the contact means the door hits the
            // wall while swinging.
            rb.angularVelocity = new Vector3(0, 5, 0);
            EngineHost.Contact(door, wall);
            // The test added no AudioSource to the door, so the one found playing here is expected
            // to come from DoorHingeAudio.
            Assert.True(door.GetComponent<AudioSource>().isPlaying);

            var chance = M.Go("chance", false); chance.AddComponent<AudioSource>().clip = clip;
            // Both settings are zero. Under them the test expects the object to switch itself off
            // during its first activation, and to stay on and play its clip after the second.
            var cd = chance.AddComponent<ChanceDisable>(); cd.disableChance = 0; cd.delaySecsRange = 0;
            chance.SetActive(true);
            Assert.False(chance.activeSelf);
            chance.SetActive(true); EngineHost.Step();
            Assert.True(chance.activeSelf && chance.GetComponent<AudioSource>().isPlaying);
            M.NoErrors();
        }
    }
}
