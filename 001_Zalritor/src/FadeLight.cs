/*
 * Each frame, sets the light's intensity to its value at Start times an animation curve sampled at
 * seconds since Start.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class FadeLight : MonoBehaviour
{
	public AnimationCurve anim;

	Light light;
	float spawnTime;
	float intensity;

	void Start()
	{
		light = GetComponent<Light>();
		intensity = light.intensity;
		spawnTime = Time.time;
	}

	void Update()
	{
		light.intensity = intensity * anim.Evaluate(Time.time - spawnTime);
	}
}
