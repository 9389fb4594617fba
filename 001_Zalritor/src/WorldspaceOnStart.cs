using UnityEngine;

public class WorldspaceOnStart : MonoBehaviour {

	// Use this for initialization
	void Start () {
		transform.parent = null;
		Destroy(this);
	}
	
}
