using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Zalritor {
	// add this to any UI or Selectable component to access the Pointer Enter/Exit events

	public class PointerEventsController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {

		Selectable btn;

		void Start() {
			btn = GetComponent<Selectable>();
		}

		public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData) {
            if (btn == null || btn.IsInteractable ())
            {
				Game.setCursorHover(true);
			}
		}

		public void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData) {
			Game.setCursorHover(false);	// also when the button was switched off while hovered
		}
	}

}
