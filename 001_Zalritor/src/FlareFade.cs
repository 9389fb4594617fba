/*
 * Drives a lens flare's brightness from distance along the camera's view axis, fading it by 10%
 * per physics step beyond maxDist.
 */
using UnityEngine;

public class FlareFade : MonoBehaviour
{
	public float brightnessCoef = 50;
	public float maxDist = 1000;
	
	Transform tf;
	Transform camTF;
	LensFlare flare;
	float brightness;
	

	void Start()
	{
		camTF = Camera.main.transform;
		tf = transform;
		flare = GetComponent<LensFlare>();
		brightness = flare.brightness * brightnessCoef;
	}

	void FixedUpdate()
	{
		float forwardDist = Vector3.Dot(tf.position - camTF.position, camTF.forward);

		if (forwardDist < maxDist)
		{
			// With the defaults, a flare of brightness 1 at 100 units ahead gets 50/100 = 0.5,
			// halved to 0.25.
			flare.brightness = Mathf.Clamp01(brightness / forwardDist) * 0.5f;
			return;
		}
		flare.brightness *= 0.9f;
	}
}
