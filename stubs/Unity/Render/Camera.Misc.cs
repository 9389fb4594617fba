// Stand-in for Unity's camera render step (plain: nothing is drawn): after LateUpdate each enabled camera's scripts get OnPreCull, OnPreRender, OnPostRender.
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public partial class Camera
    {
#pragma warning disable CA2255
        [ModuleInitializer]
        internal static void InitRender() => EngineHost.FrameEnd += RenderAll;
#pragma warning restore CA2255

        static readonly string[] s_RenderMessages = { "OnPreCull", "OnPreRender", "OnPostRender" };

        static void RenderAll()
        {
            foreach (var cam in EngineHost.All<Camera>().ToList())
            {
                if (!cam.isActiveAndEnabled) continue;
                foreach (var msg in s_RenderMessages)
                    foreach (var mb in cam.GetComponents<MonoBehaviour>()) if (mb.isActiveAndEnabled) EngineHost.Call(mb, msg);
            }
        }
    }
}
