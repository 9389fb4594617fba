// Stand-in for UnityEngine.UI.Selectable's interaction part (interactable state, selection, automatic up/down navigation).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class Selectable
    {
        [SerializeField] bool m_Interactable = true;

        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Image image { get; set; }

        /// <summary>
        /// Parent CanvasGroups that block interaction are ignored here, unlike Unity.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;

        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es != null) es.SetSelectedGameObject(gameObject);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        public Selectable FindSelectableOnUp() => FindSelectable(Vector3.up);
        public Selectable FindSelectableOnDown() => FindSelectable(Vector3.down);

        // Automatic navigation: the active, interactable Selectable lying most directly and closest in that direction.
        Selectable FindSelectable(Vector3 dir)
        {
            Selectable best = null;
            float bestScore = 0;
            var from = transform.position;
            foreach (var s in EngineHost.All<Selectable>())
            {
                if (s == this || !s.isActiveAndEnabled || !s.IsInteractable()) continue;
                // Distances run between pivots here, whereas Unity measures from this rect's edge
                // to the other rect's centre.
                var v = s.transform.position - from;
                float dot = Vector3.Dot(dir, v);
                if (dot <= 0) continue;
                float score = dot / v.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = s; }
            }
            return best;
        }
    }
}
