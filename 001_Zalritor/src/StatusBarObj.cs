/*
 * Places this object above followTF every LateUpdate, growing it with camera distance and turning
 * it toward the camera.
 */
using UnityEngine;

//Attached to scale a parent to clone cam scale
//Also lookat camera.

public class StatusBarObj : MonoBehaviour
{
	public Transform followTF;
	public bool useCamLocalOffsetY;
	public float distScaleCoef = 0.05f;
	public float distScaleCoefY = 0.08f;
	public float distRaiseYCoef = 0.0002f;
	public float offsetY;
	public float minScale = 1;

	private Transform tf;
	private Transform camTF;

	void Start()
	{
		tf = transform;
		if (followTF == null) {
			followTF = tf.parent;
		}
		camTF = Camera.main.transform;
		offsetY += followTF.localPosition.y;
	}
	
	void LateUpdate()
	{
		var dist = Vector3.Distance( followTF.position, camTF.position );
		// The raise grows with distance. For example, offsetY 2 at 100 units gives 2 × 1.02 =
		// 2.04.
		tf.position = followTF.position + (useCamLocalOffsetY ? camTF.up : Vector3.up ) * offsetY * (1+dist*distRaiseYCoef);
		var scaleXZ = minScale+dist*distScaleCoef;
		var scaleY = minScale+dist*distScaleCoefY;
		tf.localScale = new Vector3( scaleXZ, scaleY, scaleXZ);

		tf.LookAt( camTF.position );
		// The half turn after LookAt leaves the local forward axis pointing away from the camera.
		tf.Rotate(0,180f, 0);
	}
}
