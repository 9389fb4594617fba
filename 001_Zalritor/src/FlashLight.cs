/*
 * Multiplies the light's intensity by dimCoef every physics step, so it decays geometrically.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class FlashLight : MonoBehaviour
{
	public float dimCoef = 0.9f;
	
	Light light;

	void Start()
	{
		light = GetComponent<Light>();
	}

	void FixedUpdate() {
		light.intensity *= dimCoef;
	}
}
