// MISC-16..18: video playback, addressable instantiation, the exploder test scripts.
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Video;
using Xunit;

namespace Zalritor.Tests.Misc
{
    public class AssetTests
    {
        [Fact]
        public void MISC_16_VideoPlaysFromStreamingAssets()
        {
            EngineHost.Reset();
            var stream = M.Go("stream", false).AddComponent<VideoStream>();
            var web = M.Go("web", false).AddComponent<WebVideo>(); web.filename = "intro.mp4";
            stream.gameObject.SetActive(true); web.gameObject.SetActive(true);
            EngineHost.Step();
            var sp = stream.GetComponent<VideoPlayer>();
            Assert.Equal(Path.Combine(Application.streamingAssetsPath, "air-wars-2.mp4"), sp.url);
            Assert.Equal(Path.Combine(Application.streamingAssetsPath, "intro.mp4"), web.GetComponent<VideoPlayer>().url);
            Assert.True(sp.isPlaying && web.GetComponent<VideoPlayer>().isPlaying);
            M.NoErrors();
        }

        [Fact]
        public void MISC_17_AddressablesInstantiatedInOrder()
        {
            EngineHost.Reset();
            EngineHost.RegisterResource("Tree", () => new GameObject("Tree"));
            EngineHost.RegisterResource("Rock", () => new GameObject("Rock"));
            var data = M.Go("data", false).AddComponent<AssetObjectData>();
            data.Set("_references", new List<AssetReference> { new AssetReference("Rock"), new AssetReference("Tree") });
            data.gameObject.SetActive(true);
            EngineHost.Step();
            var done = (List<GameObject>)data.Get("_completedObj");
            Assert.Equal(new[] { "Rock(Clone)", "Tree(Clone)" }, done.ConvertAll(g => g.name));
            M.NoErrors();
        }

        [Fact]
        public void MISC_18_ExploderTestAndQuickStartExplode()
        {
            EngineHost.Reset();
            var ex = M.Go("exploder", false); ex.AddComponent<Exploder.ExploderObject>(); ex.AddComponent<Exploder.Utils.ExploderSingleton>();
            ex.SetActive(true);
            var crate = M.Go("crate", false); crate.AddComponent<QuickStart>(); crate.SetActive(true);
            var test = M.Go("test", false); test.AddComponent<Exploder.ExploderObject>(); test.AddComponent<ExploderTest>(); test.SetActive(true);
            EngineHost.Step();
            Assert.False(crate.activeSelf); Assert.True(test.activeSelf);
            EngineHost.StepSeconds(1f);
            Assert.False(test.activeSelf);
            M.NoErrors();
        }
    }
}
