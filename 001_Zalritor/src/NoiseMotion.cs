/*
 * Moves the object around its start position on a looping path of amplitude amount, driven by an
 * internal clock.
 */
using UnityEngine;

public class NoiseMotion : MonoBehaviour
{
	[SerializeField] float amount = 1f;
	[SerializeField] float freq = 0.1f;
	
	float t;
	Vector3 origPos;
	
	void Start()
	{
		origPos = transform.position;
	}
	
	void FixedUpdate()
	{
		// Each step adds the physics step plus a random jitter of up to 0.1 to the clock, so the
		// speed wobbles.
		t += Time.fixedDeltaTime + Random.value * 0.1f;

		float addX = Mathf.Sin(t * freq) * amount;
		float addY = Mathf.Cos(t * freq) * amount;
		float addZ = Mathf.Sin(t * freq) * amount;

		transform.position = origPos + new Vector3(addX, addY, addZ);
	}
}
