/*
 * Keeps a screen-space UI element over a 3D target. Every LateUpdate it projects a point above
 * followTF to screen coordinates, shifts them to the canvas's centre-based anchored position, and
 * shrinks the element with distance.
 */
using UnityEngine;

//For 2d UI to follow 3d transform

public class UIFollowObj : MonoBehaviour
{
	public float height = 1;
	public Transform followTF;

	public bool useCamLocalOffsetY = true;
	public float distRaiseYCoef = 0.02f;
	
	public float distScaleCoef = 0.0003f;
	public float minScale = 0.4f;
	public float maxScale = 1;
	
	private RectTransform canvasRect;
	private RectTransform rect;
	private Camera cam;
	private Transform camTF;

	void Start()
	{
		var canvas = transform.GetComponent<Canvas>();
		if (canvas == null)
			canvas = transform.GetComponentInParent<Canvas>();
		if ( canvas == null )
			canvas = FindObjectOfType<Canvas>();
		canvasRect = canvas.GetComponent<RectTransform>();
		rect = GetComponent<RectTransform>();
		cam = Camera.main;
		camTF = cam.transform;
	}

	void LateUpdate()
	{
		// A non-positive local z means the target is level with or behind the camera, so the
		// element is hidden with zero scale instead of being projected.
		if ( camTF.InverseTransformPoint( followTF.position ).z > 0 ) {
			var dist = Vector3.Distance( followTF.position, camTF.position );
			var pos = followTF.position  + ( useCamLocalOffsetY ? camTF.up : Vector3.up ) * height * (1+dist*distRaiseYCoef);
			Vector2 screenPos=RectTransformUtility.WorldToScreenPoint(cam, pos);
			rect.anchoredPosition = screenPos - canvasRect.sizeDelta/2;
			
			// At 1000 units the scale is 1 − 0.3 = 0.7. From 2000 units on, it stays at minScale
			// 0.4.
			float scale = 1f - (dist * distScaleCoef);
			scale = Mathf.Clamp( scale, minScale, maxScale );
			rect.localScale = Vector3.one * scale;
			
		}
		else {
			rect.localScale = Vector3.zero;
		}
	}
}
