/*
 * Re-raises Unity's mouse callbacks for this object's collider as UnityEvents that can be assigned
 * in the inspector, one per callback. The null checks skip events that were never assigned.
 */
using UnityEngine;
using UnityEngine.Events;

public class MouseEvents : MonoBehaviour
{
	public UnityEvent onMouseEnter;
	public UnityEvent onMouseExit;
	
	public UnityEvent onMouseDown;
	public UnityEvent onMouseUp;

	public UnityEvent onMouseOver;
	public UnityEvent onMouseDrag;
	
	void OnMouseEnter()
	{
		if ( onMouseEnter != null )
			onMouseEnter.Invoke();
	}	
	void OnMouseExit()
	{
		if ( onMouseExit != null )
			onMouseExit.Invoke();
	}
	void OnMouseDown()
	{
		if ( onMouseDown != null )
			onMouseDown.Invoke();
	}
	void OnMouseUp()
	{
		if ( onMouseUp != null )
			onMouseUp.Invoke();
	}
	void OnMouseOver()
	{
		if ( onMouseOver != null )
			onMouseOver.Invoke();
	}
	void OnMouseDrag()
	{
		if ( onMouseDrag != null )
			onMouseDrag.Invoke();
	}
	
}
