/*
 * Each LateUpdate, places the object at its parent's world position plus its starting local
 * offset, scaled by how much its own scale has grown and optionally by its parent's distance from
 * the main camera.
 */
using UnityEngine; 

public class RelativeWorldPos : MonoBehaviour
{
	[SerializeField][Range(-0.01f, 0.01f)]public float camDistCoef = 0;
    [SerializeField] bool considerScale = true;

    float startScale;
    Vector3 localStartPos;
	Transform tf;
	Transform camTF;

	void Start()
	{
		camTF = (Camera.main) ? Camera.main.transform : null;
		if (camTF == null) Debug.LogError("OOPS! CameraMain is Missing!");
		tf = transform;
		localStartPos = tf.localPosition;
		startScale = 1;
		if (considerScale)
		{
			if (tf.localScale.x != tf.localScale.y || tf.localScale.y != tf.localScale.z)
			{
				Debug.LogError("OOPS! Uniform Scale Required!");
				considerScale = false;
			}
			else
				startScale = tf.localScale.y;
		}
	}

	void LateUpdate()
	{
		float coef = 1;
		if (considerScale)
			coef = 1f + (tf.localScale.y - startScale);
		if (camDistCoef != 0)
			coef = coef + Vector3.Distance(tf.parent.position, camTF.position) * camDistCoef;
		// The offset is applied along world axes, without the parent's rotation or scale.
		tf.position = tf.parent.position + (localStartPos * coef);
	}
}
