/*
 * In Start, enables every listed MonoBehaviour and Renderer; each array entry must be non-null.
 */
using UnityEngine;

public class EnableOnStart : MonoBehaviour {

	public MonoBehaviour[] components;
	public Renderer[] renderers;

	// Use this for initialization
	void Start () {
		foreach (MonoBehaviour comp in components)
			comp.enabled = true;
		foreach (Renderer renderer in renderers)
			renderer.enabled = true;
	}
}
