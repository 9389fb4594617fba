/*
 * Moves UI focus with Tab and Shift+Tab along each Selectable's down and up navigation links,
 * wrapping around at either end.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

//TAB to change fields
public class InputNav : MonoBehaviour
{
	EventSystem system;

	void Start ()
	{
		system = EventSystem.current;
	}
	
	void Update () 
	{
		// Acts only on the frame Tab goes down while something is selected.
		if ( system.currentSelectedGameObject == null || Input.GetKeyDown(KeyCode.Tab) == false ) return;
		
		var selectable = system.currentSelectedGameObject.GetComponent<Selectable>();
		if ( selectable == null ) return;

		bool isShift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
		var next = isShift ? selectable.FindSelectableOnUp() : selectable.FindSelectableOnDown();

		// With no neighbour in the chosen direction, it walks the opposite way to the last
		// reachable selectable. Tab on the bottom field wraps to the top one, and Shift+Tab on the
		// top field wraps to the bottom one.
		if ( next == null ) {
			next = selectable;
			if (isShift) {		//Go to Bottom
				Selectable nextF;
				while ( ( nextF = next.FindSelectableOnDown() ) != null ) {
					next = nextF;
				}
			}
			else { 
				Selectable nextF;
				while ( ( nextF = next.FindSelectableOnUp() ) != null ) {
					next = nextF;	  //Go to Top
				}
			}
		}
		
		var inputfield = next.GetComponent<InputField>();
		if ( inputfield != null )
			inputfield.OnPointerClick( new PointerEventData( system ) );  //show keyboard on mobile
		
		system.SetSelectedGameObject( next.gameObject );
	}
}
