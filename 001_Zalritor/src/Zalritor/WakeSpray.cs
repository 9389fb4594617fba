/*
 * Scales a wake spray particle system with the parent car's motion on water. Start records the
 * authored size, rate and speed and disables emission. Each physics step computes a splash
 * magnitude while the car is on water and within 200 units of the camera, or lets it fade
 * otherwise, then multiplies the recorded values by it.
 */
using UnityEngine;

namespace Zalritor
{
	public class WakeSpray : MonoBehaviour
	{
		private mgCar car;

		private ParticleSystem ps;

		private float initialStartSize;

		private float initialEmissionRate;

		private float initialRateOverDist;

		private float initialStartSpeed;

		private float visibleRange = 200f;

		public float amount = 1f;

		public bool stayOnWaterSurface;

		public bool affectSize = true;

		public bool affectRate = true;

		public bool affectSpeed = true;

		public bool instantOffWhenAboveWater;

		private float splashMag;

		private void Awake()
		{
			car = GetComponentInParent<mgCar>();
		}

		private void Start()
		{
			ps = GetComponent<ParticleSystem>();
			initialStartSize = ps.main.startSize.constant;
			initialEmissionRate = ps.emission.rateOverDistance.constant;
			initialRateOverDist = ps.emission.rateOverDistance.constant;
			initialStartSpeed = ps.main.startSpeed.constant;
			ParticleSystem.EmissionModule emission = ps.emission;
			emission.enabled = false;
		}

		private void FixedUpdate()
		{
			ParticleSystem.MainModule main = ps.main;
			ParticleSystem.EmissionModule emission = ps.emission;
			if (car.distToCam <= visibleRange && car.cOnWater > 0)
			{
				if (!emission.enabled)
				{
					emission.enabled = true;
				}
				// Example: speed 10, no spin, depth 0, amount 1 gives 30, so size triples, rate
				// grows by sqrt(30), about 5.5, and start speed by 30.
				splashMag = car.curVelMag * (1f + car.rb.angularVelocity.magnitude * 0.25f) * (car.underwaterDepth + 3f) * amount;
			}
			else
			{
				if (instantOffWhenAboveWater)
				{
					splashMag = 0f;
				}
				else
				{
					// At 0.98 per step a magnitude of 30 falls below the 0.1 cutoff after about
					// 280 steps.
					splashMag *= 0.98f;
				}
				if (splashMag < 0.1f && emission.enabled)
				{
					emission.enabled = false;
				}
			}
			if (affectSize)
			{
				main.startSize = initialStartSize * splashMag * 0.1f;
			}
			if (affectRate)
			{
				emission.rateOverDistance = Mathf.Sqrt(splashMag) * initialEmissionRate;
			}
			if (affectSpeed)
			{
				main.startSpeed = initialStartSpeed * splashMag;
			}
		}
	}
}
