/*
 * Sways this bone about an axis by a curve value that advances with how far the root object moves,
 * and puts back the starting rotation when disabled.
 */
using UnityEngine;

public class BoneAnim : MonoBehaviour {
	public Vector3 axis = Vector3.up;
	public AnimationCurve animCurve = AnimationCurve.EaseInOut(0,0,1,1);
	public float magnitude = 1f;
	public float freq = 1f;
	
	Quaternion origRot;
	
	Transform tf;
	float t;
	Vector3 prevRootPos;
	
	void Start () {
	  tf = transform;
	  origRot = tf.rotation;
	  prevRootPos = tf.root.position;
	}
	
	void OnEnable () {
	  t = 0;
	}
	
	void OnDisable () {
	  tf.rotation = origRot;
	}
	
	void LateUpdate () {
		// Distance moved this frame is scaled by deltaTime again, so a root that stands still
		// freezes t and the sway.
		var moveAmt  = (tf.root.position - prevRootPos).magnitude * Time.deltaTime;
	  t += freq * moveAmt;
	  // t wraps at the curve's last key time, and the result is added to the current rotation each
	  // frame rather than set.
	  tf.Rotate(axis * animCurve.Evaluate(t%animCurve.keys[animCurve.keys.Length-1].time) * magnitude);
		
		prevRootPos = tf.root.position;
	}
}
