// Stand-in for the player's hand on the UI (EngineHost part): pointer clicks and typing into input fields.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        static GameObject hovered;

        // Clicks the object as the mouse would: exit/enter on the hovered objects, selects the Selectable under it,
        // then OnPointerClick on the first object up the hierarchy with a click handler (Button.onClick, Toggle.isOn,
        // InputField focus...). False when the object is not active or nothing handled the click.
        public static bool Click(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            var es = EventSystem.current;
            var data = new PointerEventData(es);

            var oldChain = Chain(hovered);
            var newChain = Chain(go);
            foreach (var g in oldChain.Where(g => !newChain.Contains(g))) foreach (var h in Handlers<IPointerExitHandler>(g)) h.OnPointerExit(data);
            hovered = go;
            foreach (var g in newChain.Where(g => !oldChain.Contains(g))) foreach (var h in Handlers<IPointerEnterHandler>(g)) h.OnPointerEnter(data);

            if (es != null)
            {
                var sel = go.GetComponentInParent<Selectable>();
                es.SetSelectedGameObject(sel != null && sel.isActiveAndEnabled && sel.IsInteractable() ? sel.gameObject : null, data);
            }

            foreach (var g in newChain)
            {
                var handlers = Handlers<IPointerClickHandler>(g);
                if (handlers.Count == 0) continue;
                foreach (var h in handlers) h.OnPointerClick(data);
                return true;
            }
            return false;
        }

        // Types the text into the InputField on the object as a player would: clicks it (focus selects all), types each
        // character (onValueChanged each time, up to characterLimit) and presses Enter (onEndEdit).
        public static bool TypeText(GameObject go, string text)
        {
            var field = go != null ? go.GetComponent<InputField>() : null;
            if (field == null || !go.activeInHierarchy || !field.isActiveAndEnabled || !field.IsInteractable()) return false;
            Click(go);
            field.ActivateInputField();
            bool replace = true;
            foreach (char c in text ?? "")
            {
                field.text = (replace ? "" : field.text) + c;
                replace = false;
            }
            if (replace) field.text = "";
            field.DeactivateInputField();
            return true;
        }

        static List<GameObject> Chain(GameObject go)
        {
            var list = new List<GameObject>();
            for (var t = go != null ? go.transform : null; t != null; t = t.parent) list.Add(t.gameObject);
            return list;
        }

        // Enabled handlers of type T on one object.
        static List<T> Handlers<T>(GameObject go) where T : class =>
            go.GetComponents<MonoBehaviour>().Where(m => m != null && m.isActiveAndEnabled).OfType<T>().ToList();
    }
}
