/*
 * Removes a wheel's grip while its car is in water and restores it afterward. Awake stores the
 * collider's authored forward and sideways stiffness and subscribes to the car's water enter and
 * exit events; every change multiplies those stored values, so coefficients never compound.
 */
using System.Collections;
using UnityEngine;

namespace Zalritor
{
	[RequireComponent(typeof(WheelCollider))]
	public class WaterWheelCol : MonoBehaviour
	{
		private mgCar car;

		private WheelCollider wcol;

		private float forwardStiffness;

		private float sidewaysStiffness;

		private void Awake()
		{
			car = transform.GetComponentInParents<mgCar>();
			if (!car)
			{
				Debug.LogError("OOPS! mgCar is missing from root!");
				return;
			}
			wcol = GetComponent<WheelCollider>();
			forwardStiffness = wcol.forwardFriction.stiffness;
			sidewaysStiffness = wcol.sidewaysFriction.stiffness;
			car.OnCarEnteredWater.AddListener(delegate
			{
				setIsInWater(true);
			});
			car.OnCarExitedWater.AddListener(delegate
			{
				setIsInWater(false);
			});
		}

		private void OnDisable()
		{
			StopAllCoroutines();
			setStiffness(1f);
		}

		private void OnEnable()
		{
			StopAllCoroutines();
			setStiffness(1f);
		}

		private void setIsInWater(bool isInWater)
		{
			// Stopping first keeps a pending restore from raising grip after the car re-enters
			// water.
			StopAllCoroutines();
			if (isInWater)
			{
				setStiffness(0f);
			}
			else
			{
				StartCoroutine(restoreStiffness());
			}
		}

		private IEnumerator restoreStiffness()
		{
			// Grip returns in tenths every 0.2 seconds: 10% at once, full after 1.8 seconds.
			for (int i = 1; i <= 10; i++)
			{
				setStiffness(i / 10f);
				yield return new WaitForSeconds(0.2f);
			}
		}

		private void setStiffness(float coef)
		{
			WheelFrictionCurve forwardFriction = wcol.forwardFriction;
			WheelFrictionCurve sidewaysFriction = wcol.sidewaysFriction;
			forwardFriction.stiffness = forwardStiffness * coef;
			sidewaysFriction.stiffness = sidewaysStiffness * coef;
			wcol.forwardFriction = forwardFriction;
			wcol.sidewaysFriction = sidewaysFriction;
		}
	}
}
