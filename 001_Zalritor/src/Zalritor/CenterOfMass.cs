/*
 * Each physics step, damps the car's spin and lowers its centre of mass in proportion to its tilt,
 * twice as strongly when no wheel touches the ground.
 */
using System;
using UnityEngine;

namespace Zalritor
{
	public class CenterOfMass : MonoBehaviour
	{
		[Range(0, 1)]
		public float angDamp = 0.1f;
		public float angleMoveYCoef = -1.0f;
		[NonSerialized]
		public Transform tf;
		mgCar car;
		Rigidbody rb;
		Vector3 origPos;
		float origY;
		float tilt;
		bool doFixedUpdate;

		void Start()
		{
			car = GetComponentInParent<mgCar>();
			rb = car.rb;
			tf = transform;
			origPos = tf.localPosition;
			origY = tf.localPosition.y;
			rb.centerOfMass = tf.localPosition;
			doFixedUpdate = angleMoveYCoef != 0 || angDamp != 0;
		}
		
		void UpdateCenterOfMass()
		{
			// Tilt measure is 0 when level and at most about 1.41; with angDamp 0.1 and tilt 1,
			// spin keeps 98%, 95% and 90% on local x, y and z.
			tilt = Mathf.Abs(tf.forward.y) + Mathf.Abs(tf.right.y); 
			
			if (car.wheelsOnGround == 0)
				tilt *= 2;
			
			Vector3 av = tf.InverseTransformDirection(rb.angularVelocity);
			av.x *= Mathf.Clamp01(1 - angDamp * tilt * 0.2f);
			av.y *= Mathf.Clamp01(1 - angDamp * tilt * 0.5f);
			av.z *= Mathf.Clamp01(1 - angDamp * tilt);
			rb.angularVelocity = tf.TransformDirection(av);
			tf.localPosition = tf.localPosition.newY(origY + tilt * angleMoveYCoef);
			rb.centerOfMass = tf.localPosition;
        }

        void FixedUpdate()
        {
			if (doFixedUpdate)
			{
				UpdateCenterOfMass();
			}
        }
    }
}
