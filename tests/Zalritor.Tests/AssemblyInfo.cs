// Tests share the engine stand-in's static state, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Zalritor.Tests
{
    static class BuildList
    {
        // The game's build list starts Lobby, Garage (Game.offsetLevelNum); a scene keeps its index whichever test loads it first.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            UnityEngine.EngineHost.RegisterScene("Lobby", () => { });
            UnityEngine.EngineHost.RegisterScene("Garage", () => { });
        }
    }
}
