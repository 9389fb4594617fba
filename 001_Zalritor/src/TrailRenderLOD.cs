/*
 * Every second, scales a trail's vertex spacing and width with distance to the main camera.
 */
using UnityEngine;

public class TrailRenderLOD : MonoBehaviour
{
	TrailRenderer tr;

	Transform tf;

	Camera cam;

	void Start ()
	{
		tf = transform;
		tr = GetComponent<TrailRenderer>();
		cam = Camera.main;
	}

	void OnEnable()
	{
		// OnEnable runs before Start, but the first call comes 1 s later, after the fields are
		// set.
		InvokeRepeating("slowUpdate", 1f, 1);
	}

	void OnDisable()
	{
		CancelInvoke();
	}

	void slowUpdate()
	{
		float dist = Vector3.Distance(tf.position, cam.transform.position);
		// At 100 units this gives 3 for vertex spacing and 2.5 for width.
		tr.minVertexDistance = 2f + dist * 0.01f;
		tr.widthMultiplier = 2f + dist * 0.005f;
	}
}
