/*
 * In Awake, instantiates the prefab as a child of this object with zero offset, no rotation and
 * unit scale.
 */
using UnityEngine;

public class InstaFab : MonoBehaviour {

	public GameObject _prefab;
	
	void Awake () {
		GameObject go = Instantiate(_prefab);
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = new Vector3( 1, 1, 1 );
	}
}
