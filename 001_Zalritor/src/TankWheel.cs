/*
 * Each frame moves this wheel mesh to the world pose position of the followed WheelCollider, or to
 * the followed transform's position if it has none.
 */
using UnityEngine;

public class TankWheel : MonoBehaviour {
	public Transform followTF;
	public Vector3 offset = Vector3.zero;

	private WheelCollider wc;
	private Transform tf;
	private bool hasWheelCol = false;

	void Awake() {
		tf = transform;

		// Only the position of the pose is used below, so the wheel's rotation is left as it is.
		wc = followTF.GetComponent<WheelCollider>();
		hasWheelCol = (wc != null);
	}
	
	void Update() {
		if(hasWheelCol){
			Vector3 pos;
			Quaternion quatern;

			wc.GetWorldPose(out pos, out quatern);

			tf.position = pos;
		}else{
			tf.position = followTF.position;
		}

		if(offset != Vector3.zero){

			// The offset is in the parent's local axes and scale, so it turns with the hull; a
			// parent is required.
			tf.position += tf.parent.TransformVector( offset);
		}

	}
}
