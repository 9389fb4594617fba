// Stand-in for UnityEngine.UI.Graphic's layout part and RawImage (a graphic sits on a RectTransform; nothing is drawn).
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic
    {
        public RectTransform rectTransform => transform as RectTransform;
    }

    public partial class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }
}
