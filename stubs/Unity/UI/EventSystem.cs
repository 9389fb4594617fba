// Stand-in for UnityEngine.EventSystems (EventSystem selection, event data and the pointer handler interfaces).
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public partial interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public partial interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public partial interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }

    public partial class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored here, whereas Unity keeps it with the event data.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public partial class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public partial class EventSystem : UIBehaviour
    {
        GameObject m_Selected;
        bool selecting;

        // The scene's first active and enabled EventSystem.
        public static EventSystem current => EngineHost.All<EventSystem>().FirstOrDefault(e => e.isActiveAndEnabled);

        public GameObject currentSelectedGameObject => m_Selected != null ? m_Selected : null;

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        // Deselects the old object and selects the new one, sending OnDeselect/OnSelect to their Selectables.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // A nested call returns silently here, whereas Unity logs an error before ignoring it.
            if (selecting) return;
            var old = currentSelectedGameObject;
            if (selected == old) return;
            selecting = true;
            try
            {
                // Only enabled Selectables get OnDeselect and OnSelect here, whereas Unity sends
                // them to every enabled deselect or select handler on the object.
                if (old != null) foreach (var s in old.GetComponents<Selectable>()) if (s.isActiveAndEnabled) s.OnDeselect(pointer);
                m_Selected = selected;
                if (selected != null) foreach (var s in selected.GetComponents<Selectable>()) if (s.isActiveAndEnabled) s.OnSelect(pointer);
            }
            finally { selecting = false; }
        }
    }
}
