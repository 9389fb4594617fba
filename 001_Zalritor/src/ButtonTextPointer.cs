/*
 * Recolours a button's child Text to match hover and interactable state. Start caches the text's
 * original colour. Pointer enter turns it white and exit restores it. Update polls the button
 * every frame, so a change in interactability swaps the text to disabledClr or back to the
 * hover-aware colour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class ButtonTextPointer : MonoBehaviour,IPointerEnterHandler,IPointerExitHandler
{
	public Color disabledClr;
	public Color hoverClr;
	
	private Color origClr;
	
	private Button btn;
	private Text txt;

	private bool isInteractable;

	/// <summary>
	/// Kept so that a button re-enabled while under the pointer returns to white rather than to the
	/// original colour.
	/// </summary>
	private bool pointerIsHovering;


	void Start ()
	{
		txt = GetComponentInChildren<UnityEngine.UI.Text>();
		origClr = txt.color;
		
		btn = GetComponent<Button>();
		isInteractable = btn.IsInteractable();
		if (!btn.IsInteractable() ) {
			txt.color = disabledClr;
			isInteractable = false;
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		pointerIsHovering = true;
		if (btn.IsInteractable()) {
			txt.color = Color.white;
		}
	}	
	public void OnPointerExit(PointerEventData eventData)
	{
		pointerIsHovering = false;
		if (btn.IsInteractable()) {
			txt.color = origClr;
		}
	}

	private void Update()
	{
		if (!isInteractable &&btn.IsInteractable() ) { //active, enable
			txt.color = pointerIsHovering ? Color.white : origClr;
			isInteractable = true;
		}
		else if ( isInteractable && !btn.IsInteractable() ) { //conditions for disabled
			txt.color = disabledClr;
			isInteractable = false;
		}
	}
}
