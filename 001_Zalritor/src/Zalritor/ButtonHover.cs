/*
 * Swaps the mouse cursor to a hover texture and turns the child Text white while the pointer is
 * over an interactable Selectable. Both are restored on exit, or on click when cursorOffOnClick is
 * set. The texture and isHovering are static, so every instance shares them, and other code can
 * call setCursorHover. An object without a Selectable counts as always interactable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Zalritor
{
    public class ButtonHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        public static Texture2D cursorHover;
        public static bool isHovering;
        public bool cursorOffOnClick = true;

        Selectable btn;
        Text txt;
        Color txtClr;

        // Use this for initialization
        void Start()
        {
            btn = GetComponent<Selectable>();

            txt = GetComponentInChildren<Text>();
            if (txt) {
                // Original text colour, put back on exit and on click.
                txtClr = txt.color;
            }

            // Every instance's Start loads the texture again into the same shared static field.
            cursorHover = Resources.Load("Cursor-Hover") as Texture2D;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!btn || btn.IsInteractable()) {
                isHovering = true;
                setCursorHover(true);
                if (txt) {
                    txt.color = Color.white;
                }
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (isHovering) {   // also when the button was switched off while hovered
                isHovering = false;
                setCursorHover(false);
                if (txt) {
                    txt.color = txtClr;
                }
            }
        }

        public static void setCursorHover(bool isHovering)
        {
            if (isHovering) {
                Cursor.SetCursor(cursorHover, Vector2.zero, CursorMode.Auto);
            } else {
                // Passing a null texture brings back the default system cursor.
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (cursorOffOnClick) {
                // A button disabled while hovered keeps its hover look until the pointer leaves,
                // which OnPointerExit handles through isHovering.
                if (!btn || btn.IsInteractable()) {
                    setCursorHover(false);
                    if (txt) {
                        txt.color = txtClr;
                    }
                }
            }
        }
    }
}
