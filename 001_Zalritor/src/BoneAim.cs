/*
 * After animation each frame, turns this bone part-way toward a target by blending its animated
 * local rotation with a look-at-plus-offset rotation.
 */
using UnityEngine;

public class BoneAim : MonoBehaviour {
	public Transform target;
	
	public Vector3 rotate;
	private Transform tf;
	
	void Start () {
		tf = transform;

	}

	public void assignTarget( Transform newTarget ) {
		target = newTarget;
	}

	public Vector3 axis = Vector3.up;
	public float amount = 0.25f;
	void LateUpdate(){
		var rot = tf.localRotation;
		tf.LookAt( target, axis);
		tf.Rotate( rotate);

		// With amount 0.25, a quarter of the aimed rotation is blended in; 1 aims fully and 0
		// ignores the target.
		tf.localRotation = Quaternion.Slerp( rot, tf.localRotation, amount);
		
	}
	
}
