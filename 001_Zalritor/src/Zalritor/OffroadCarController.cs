/*
 * Drives an off-road car's Rigidbody and WheelColliders each physics step, reading inputs and
 * tuning values from the mgCar on the same object. FixedUpdate first counts grounded wheels and
 * sets motor torque and steering on each wheel. That count then decides which path the step takes:
 * drive force or air gravity, steering friction, and drag in local or world axes. Start caches the
 * components and may move the Rigidbody's centre of mass to a marker transform.
 */
using Zalritor;
using System;
using UnityEngine;

namespace Zalritor
{
    /// <summary>
    /// Per-wheel settings shown in the Inspector. Only colliders flagged Steering receive a steer
    /// angle.
    /// </summary>
    [Serializable]
    public class Offroad_Wheel
    {
        public WheelCollider wheelCollider;
        public Boolean Steering;
        public float brakeTorq;
    }


    public class OffroadCarController : ExposableMonobehaviour {


    	[Range(0f,1f)]
    	public float dampAngVelOnWheelsOff;
    	public float extraAirGrav;

		public float airTurboFrict=0.998f;
		public float upwardGripBias=1.8f;

		[Space(10)]
		public float tireAngle = 40;
		public float maxSteerVel=10f;
		public float yRotDampCoef=0.8f;


		public Offroad_Wheel[] Wheels;
		mgCar car;

		public float MotorPower;
		public Transform CenterOfMass;
        Rigidbody rb;

    	SuspensionOffroadCar suspension;

        void Start(){
            car = GetComponent<mgCar>();
            rb = GetComponent<Rigidbody>();
            suspension = GetComponent<SuspensionOffroadCar>();
            SetCenterOfMass();
        }

        float steerAngle;

        void FixedUpdate()
        {
        	// The count is rebuilt from zero every step, and every ground/air branch below depends
        	// on it.
        	car.wheelsOnGround=0;
        	foreach (Offroad_Wheel wheel in Wheels){

                if (wheel.wheelCollider.isGrounded){
        			car.wheelsOnGround++;
				}

            	// Every wheel gets the same torque, whether it is grounded or not.
            	wheel.wheelCollider.motorTorque = car.engineThrottle * MotorPower;

                // Keeps the last steer input in a field that is also used for yaw below. If Wheels
                // is empty, the value from the previous step is kept.
                steerAngle = car.steer;

            	if(wheel.Steering){
                	wheel.wheelCollider.steerAngle = steerAngle * tireAngle;
				}
        	}


        	if(dampAngVelOnWheelsOff>0 && car.wheelsOnGround < car.prevWheelsOnGround){
				int prevWheelsOnGroundDiff = car.prevWheelsOnGround - car.wheelsOnGround;
		    	// Each wheel lost takes a quarter of dampAngVelOnWheelsOff from the spin. With 0.4
		    	// and 2 wheels lost, angular velocity is multiplied by 1 - 0.1*2 = 0.8.
		    	float angularVelocityCoef = (1-(dampAngVelOnWheelsOff/4 * prevWheelsOnGroundDiff));
        		car.rb.angularVelocity *= angularVelocityCoef;
			}


	        if(car.wheelsOnGround>0){
		        Vector3 appliedForce = car.tf.forward * car.engineThrottle * rb.mass * car.throttleCoef;
				if(car.tf.forward.y>0){
					// Softens the upward part of the force when the nose points up. With forward.y
					// 0.5 and bias 1.8, the vertical force is divided by 1.9.
					appliedForce.y /= (1+(car.tf.forward.y*upwardGripBias));
				}
		        rb.AddForce(appliedForce);
			}

			if(car.turboActive){
		        float relativeVelocityZ = Mathf.Abs(car.relativeVelocity.z);
		        // In the air, turbo force falls off with forward speed. With airTurboCoef 0.1 and
		        // speed 10, the multiplier is 10/20 = 0.5; at speed 0 it is 1.
		        float dragReducer = (car.airTurboCoef*100)/(relativeVelocityZ+10);
		        float forceMult = car.wheelsOnGround>0 ? 1 : dragReducer;

				Vector3 appliedForce = car.tf.forward * rb.mass * forceMult * car.turboThrottleCoef;
				if(car.wheelsOnGround>0 && car.tf.forward.y>0){
					appliedForce.y /= (1+(car.tf.forward.y*upwardGripBias));
				}
		        car.rb.AddForce(appliedForce, ForceMode.Force);
			}

			Vector3 newAngularVelocity = transform.InverseTransformDirection(rb.angularVelocity);

			float effNotTouchingGroundSteerFricition = 1f;
			float steerCorrectionCoef = 1f;
			float steerDir = car.steer;

			if(car.wheelsOnGround==0)
			{
				// An airSteerFrict of 0 removes all yaw while the car is airborne.
				effNotTouchingGroundSteerFricition = car.canSteerInAir ? car.airSteerFrict : 0;

				if(extraAirGrav!=0)
					rb.AddForce(Vector3.down * extraAirGrav, ForceMode.Acceleration );
			}
			else
			{
				if(car.throttle==0 && Mathf.Sign(car.prevSteerDir)==Mathf.Sign(car.steer))
				{
				}
				else if(car.throttle>=0 && car.relativeVelocity.z>0)
				{
					steerCorrectionCoef = 1;
				}
				else{
					// Reversing flips the yaw direction, so steering feels like backing up.
					if(car.throttle < 0){
		                steerCorrectionCoef = -1;
					}
			    }
				car.prevSteerDir = car.steer;
			}

			car.prevSteerDir = car.steer;

		    // Steering weakens as speed rises. With speed 20 and rotSpeedToVelCoef 0.02, the
		    // coefficient is 0.6. The floor of 0.001 keeps it from reaching zero or going
		    // negative.
		    float effSteerCoef = 1 - (Mathf.Abs(car.relativeVelocity.z)*car.rotSpeedToVelCoef);
		    if (effSteerCoef < 0.001f){
		        effSteerCoef = 0.001f;
			}


	        // Steering input adds yaw only below maxSteerVel; damping still applies at any speed.
	        if( Mathf.Abs(newAngularVelocity.y) < maxSteerVel){
            	newAngularVelocity.y += steerAngle*steerCorrectionCoef*car.steerCoef;
	        }

	        newAngularVelocity.y *= yRotDampCoef;

        	newAngularVelocity.y *= effSteerCoef * effNotTouchingGroundSteerFricition;

	        rb.angularVelocity = transform.TransformDirection(newAngularVelocity);

	        //Side axis drag
	        if(car.wheelsOnGround>0)
	        {
    		    // On the ground, drag works in the car's own axes, so local vertical velocity is
    		    // left alone.
    		    Vector3 newVelocity = transform.InverseTransformVector(rb.linearVelocity);
		        newVelocity.x*=car.groundFrict;
		        newVelocity.z*=car.groundFrict;
		        rb.linearVelocity = transform.TransformVector(newVelocity);
			}
			else{

    		    // In the air, drag works in world x and z, leaving gravity's vertical speed alone.
    		    // Turbo adds a further airTurboFrict factor.
    		    Vector3 newVelocity = rb.linearVelocity;
		        newVelocity.x*=car.airFrict;
		        newVelocity.z*=car.airFrict;
		        if(car.turboActive)
		        {
			        newVelocity.x*=airTurboFrict;
			        newVelocity.z*=airTurboFrict;
				}

		        rb.linearVelocity = newVelocity;
			}
        }

		/// <summary>
		/// Does nothing without a marker or when the centre of mass already matches it; otherwise
		/// the marker's position, in local space, becomes the centre of mass.
		/// </summary>
		private void SetCenterOfMass(){
			if(CenterOfMass == null){
				return;
			} 
			else if(transform.InverseTransformPoint(CenterOfMass.position) == rb.centerOfMass) {
				return;
			}

			rb.centerOfMass = transform.InverseTransformPoint(CenterOfMass.transform.position);
		}
    }
}
