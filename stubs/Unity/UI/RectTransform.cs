// Stand-in for UnityEngine.RectTransform and RectTransformUtility (anchors, size and offsets; a root Canvas spans the screen).
namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f);
        Vector2 m_SizeDelta = new Vector2(100, 100), m_Pivot = new Vector2(0.5f, 0.5f);

        // Moving the anchors keeps anchoredPosition and sizeDelta, as in Unity.
        public Vector2 anchorMin { get => m_AnchorMin; set { var ap = anchoredPosition; m_AnchorMin = value; anchoredPosition = ap; } }
        public Vector2 anchorMax { get => m_AnchorMax; set { var ap = anchoredPosition; m_AnchorMax = value; anchoredPosition = ap; } }

        // A root Canvas is as big as the screen; others keep their own size delta.
        public Vector2 sizeDelta
        {
            get => IsRootCanvas ? new Vector2(Screen.width, Screen.height) : m_SizeDelta;
            set => m_SizeDelta = value;
        }

        static Vector2 Mul(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);

        bool IsRootCanvas => GetComponent<Canvas>() != null && (parent == null || parent.GetComponentInParent<Canvas>() == null);

        // Size of the rectangle: the size delta plus the part of the parent's size spanned by the anchors.
        internal Vector2 Size
        {
            get
            {
                var p = parent as RectTransform;
                var ps = p != null ? p.Size : Vector2.zero;
                return sizeDelta + Mul(m_AnchorMax - m_AnchorMin, ps);
            }
        }

        // The point in the parent's space that anchoredPosition is measured from.
        Vector2 AnchorReference
        {
            get
            {
                if (!(parent is RectTransform p)) return Vector2.zero;
                var ps = p.Size;
                var anchor = new Vector2(Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
                return Mul(anchor - p.m_Pivot, ps);
            }
        }

        // Position of the pivot relative to the anchors (kept in localPosition).
        public Vector2 anchoredPosition
        {
            get { var lp = localPosition; return new Vector2(lp.x, lp.y) - AnchorReference; }
            set { var r = AnchorReference; localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z); }
        }

        // Lower-left corner relative to the lower-left anchor.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Mul(sizeDelta, m_Pivot);
            set
            {
                var offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Mul(offset, new Vector2(1 - m_Pivot.x, 1 - m_Pivot.y));
            }
        }

        // Upper-right corner relative to the upper-right anchor.
        public Vector2 offsetMax
        {
            get => anchoredPosition + Mul(sizeDelta, new Vector2(1 - m_Pivot.x, 1 - m_Pivot.y));
            set
            {
                var offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Mul(offset, m_Pivot);
            }
        }
    }

    public static partial class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
            var p = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }
    }
}
