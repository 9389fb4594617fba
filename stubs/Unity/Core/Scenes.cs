// Stand-in for UnityEngine.SceneManagement (scenes are builders registered with EngineHost) and Resources (assets registered with EngineHost).
using System;

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
    }

    public static partial class SceneManager
    {
        public static Scene GetActiveScene() => EngineHost.active;
        public static void LoadScene(string sceneName) => EngineHost.RequestLoad(EngineHost.SceneIndex(sceneName), sceneName);
        public static void LoadScene(int sceneBuildIndex) => EngineHost.RequestLoad(sceneBuildIndex, sceneBuildIndex.ToString());
    }
}

namespace UnityEngine
{
    public static partial class Resources
    {
        public static Object Load(string path) => EngineHost.LoadResource(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)EngineHost.LoadResource(path, typeof(T));
    }
}
