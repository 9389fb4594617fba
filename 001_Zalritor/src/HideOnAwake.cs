using UnityEngine;

public class HideOnAwake : MonoBehaviour {

	public GameObject[] objs;
	
	// Use this for initialization
	void Start () {
		foreach (GameObject go in objs)
			go.SetActive(false);
	}
}
