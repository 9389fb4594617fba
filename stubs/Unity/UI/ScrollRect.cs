// Stand-in for UnityEngine.UI.ScrollRect and Scrollbar (scroll position state, kept equal to the vertical scrollbar's value).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class ScrollRect : UIBehaviour
    {
        [SerializeField] Scrollbar m_VerticalScrollbar;
        float m_Vertical = 1f;

        public Scrollbar verticalScrollbar
        {
            get => m_VerticalScrollbar;
            set { if (m_VerticalScrollbar != null) m_VerticalScrollbar.owner = null; m_VerticalScrollbar = value; if (value != null) { value.owner = this; value.value = m_Vertical; } }
        }

        // 1 is the top of the content, 0 the bottom.
        public float verticalNormalizedPosition
        {
            get => m_Vertical;
            // Here the position is only a stored number clamped to 0..1, whereas Unity computes it
            // from the content and viewport bounds.
            set { m_Vertical = Mathf.Clamp01(value); if (m_VerticalScrollbar != null && m_VerticalScrollbar.value != m_Vertical) m_VerticalScrollbar.value = m_Vertical; }
        }
    }

    public partial class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;
        internal ScrollRect owner;

        public float value
        {
            get => m_Value;
            set { m_Value = Mathf.Clamp01(value); if (owner != null) owner.verticalNormalizedPosition = m_Value; }
        }
    }
}
