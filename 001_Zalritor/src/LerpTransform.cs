/*
 * Places this object between its starting local pose and goalTF's local pose by amount times
 * lerpCoef, recomputing only when amount changes.
 */
using UnityEngine;

public class LerpTransform : MonoBehaviour
{
	public float amount = 0;
	public float lerpCoef = 0.5f;
	public Transform goalTF;
	
	Transform tf;
	Transform origTF;
	float prevAmount = 0;

	void Awake() {
		tf = transform;
		// The starting pose is stored on a new scene object named dummy.
		origTF = copyTrans(tf);
	}
	
	void FixedUpdate() {
		if (amount != prevAmount) {

			// Lerp clamps its factor to 0..1, so amount 1 with lerpCoef 0.5 stops halfway, while
			// amount 2 reaches the goal.
			tf.localPosition = Vector3.Lerp( origTF.localPosition, goalTF.localPosition, amount*lerpCoef );
			tf.localRotation = Quaternion.Lerp( origTF.localRotation, goalTF.localRotation, amount*lerpCoef );
			tf.localScale = Vector3.Lerp( origTF.localScale, goalTF.localScale, amount*lerpCoef );
			
			prevAmount = amount;
		}
	}

	Transform copyTrans(Transform t)
	{
		Transform tfpos = new GameObject("dummy").transform;
		tfpos.localPosition = t.localPosition;
		tfpos.localRotation = t.localRotation;
		tfpos.localScale = t.localScale;
		return tfpos;
	}
}
