/*
 * Once, delay seconds after Start, sets every listed Behaviour and Renderer to enableBool, so the
 * same component can switch things either on or off.
 */
using UnityEngine;

public class DelayEnable : MonoBehaviour
{
	//------------------------------------------------------------------------------
	// Public Variables
	//------------------------------------------------------------------------------
	
	public float delay = 1;
	public bool enableBool = true;
	public Behaviour[] behaviours;
	public Renderer[] renderers;
	
	void Start()
	{
		// Invoke looks the method up by name, so this string must match doEnableChange exactly.
		Invoke("doEnableChange", delay);
	}

	void doEnableChange()
	{
		foreach (Behaviour beh in behaviours)
			beh.enabled = enableBool;
		foreach (Renderer rend in renderers)
			rend.enabled = enableBool;
	}
}
