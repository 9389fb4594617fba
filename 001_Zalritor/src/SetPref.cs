/*
 * Writes the PlayerPrefs key named by prefName from UI controls and raises OnPrefValueChange after
 * every write. resetOnStart deletes the key when the object starts.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zalritor;

public class SetPref : MonoBehaviour
{
	public string prefName;
	public bool resetOnStart;
	public UnityEvent OnPrefValueChange = new UnityEvent();

	//call when created if pref is set (SetReticlePref)
	
	void Start()
	{
		if (resetOnStart) {
			PlayerPrefs.DeleteKey( prefName );
		}
	}
	
	public void setToggle( Toggle toggle )
	{
		PlayerPrefs.SetString( prefName, toggle.isOn ? "true":"false" );
		OnPrefValueChange.Invoke();
	}

	public void Set( string value )
	{
		PlayerPrefs.SetString( prefName, value );
		OnPrefValueChange.Invoke();
	}
	
	public void Set( int value )
	{
		PlayerPrefs.SetInt( prefName, value );
		OnPrefValueChange.Invoke();
	}
	
	public void Set( float value )
	{
		PlayerPrefs.SetFloat( prefName, value );
		OnPrefValueChange.Invoke();
	}
	
	public void Set( Dropdown dropdown )
	{
		// Stores the selected option's text through the string overload, which also raises the
		// event.
		Set( dropdown.options[ dropdown.value ].text );
	}

}
