/*
 * Turns this object each frame so its forward axis points at target.
 */
using UnityEngine;

public class PointAtTarget : MonoBehaviour {

	public Transform target;

	Transform tf;

	void Start () {
		tf = transform;
	}
	
	void Update () {
		tf.LookAt(target.position);
	}
}
