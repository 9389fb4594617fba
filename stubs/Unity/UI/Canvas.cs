// Stand-in for UnityEngine.Canvas and CanvasRenderer (nothing is drawn; layout is not computed).
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public partial class Canvas : Behaviour
    {
        public static void ForceUpdateCanvases() { }
    }

    public partial class CanvasRenderer : Component
    {
        Texture m_Texture;
        public void SetTexture(Texture texture) => m_Texture = texture;
    }
}
