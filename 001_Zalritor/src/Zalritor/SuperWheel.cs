/*
 * Drives one car wheel's per-physics-step effects from the ground contact its WheelCollider
 * reports. Awake caches the owning mgCar, the collider, its original suspension damper and the
 * visual child. FixedUpdate zeroes the damper while the car is airborne and restores it on
 * landing. It then reads the hit to set the public ground flags and a spring pressure, and from
 * those plays skid sound, pushes partly airborne cars down, applies jet landing damage and spawns
 * dirt debris. Last, it moves and spins the wheel graphic toward the computed contact position.
 */
using UnityEngine;

namespace Zalritor
{
	public class SuperWheel : MonoBehaviour
	{
		private Game g;

		/// <summary>
		/// Damper value captured in Awake; FixedUpdate puts it back on the first grounded step
		/// after a jump.
		/// </summary>
		private float origWheelSusSpingDamper;

		public float downwardVelForce = 3f;

		public float angularDamping = 0.1f;

		public float skidChunkVelMag = 5f;

		public float skidSoundVol = 0.01f;

		public float debriChunkFreq = 1f;

		public float debriChunkSize = 0.5f;

		public float skidChunkMaxSize = 1f;

		public float radius = 0.5f;

		private float curTraction;

		private bool isSteerWheel;

		private mgCar car;

		public WheelCollider wheelCol;

		private Vector3 addForce = Vector3.zero;

		private Vector3 wheelPosGoal = Vector3.zero;

		private int rotDir = 1;

		private Skidmarks skidmarks;

		private Transform wheelGraphic;

		private Transform tf;

		/// <summary>
		/// Deepest the graphic may drop below its rest height, half the radius: radius 0.5 allows
		/// 0.25.
		/// </summary>
		private float maxReach;

		/// <summary>
		/// 1 plus a share of the contact force when grounded, 0 in the air; scales dirt force and
		/// debris lift.
		/// </summary>
		private float springPressure;

		/// <summary>
		/// Sideways slip speed in the wheel's local frame.
		/// </summary>
		private float skidGroundSpeed;

		private Vector3 localVel = Vector3.zero;

		private Vector3 wheelVelo = Vector3.zero;

		public bool skidChunksEnabled = true;

		[HideInInspector]
		public float dirtForce;

		public float skidThresh;

		private bool isTouchingGround;

		[System.NonSerialized]
		public float groundPressure;

		[System.NonSerialized]
		public bool isGrounded;

		[System.NonSerialized]
		public bool onRoadOrGround;

		[System.NonSerialized]
		public bool onRoad;

		[System.NonSerialized]
		public bool onGround;

		private bool isJumping;

		private bool prevFrameWasJumping;

		[System.NonSerialized]
		public bool touchingTerrain;

		public float dirtForceCoef = 1f;

		public float springPressureCoef = 1f;

		public bool controlWheelsEnabled = true;

		private void Awake()
		{
			g = Game.s;
			tf = transform;
			car = tf.root.GetComponent<mgCar>();
			if (!car)
			{
				return;
			}
			if (!car.useRayCol)
			{
				if (wheelCol == null)
				{
					wheelCol = GetComponent<WheelCollider>();
					if (wheelCol == null)
					{
						// Falls back to a collider named "Collider_" plus this object's name under
						// the root.
						wheelCol = tf.root.Find("Collider_" + tf.name).GetComponent<WheelCollider>();
					}
				}
				if (wheelCol != null)
				{
					radius = wheelCol.radius;
					origWheelSusSpingDamper = wheelCol.suspensionSpring.damper;
				}
			}
			maxReach = radius / 2f;
			skidmarks = GetComponent<Skidmarks>();
			if (!g.isPlayLevel)
			{
				skidChunksEnabled = false;
			}
			if (tf.childCount > 0)
			{
				wheelGraphic = transform.GetChild(0);
			}
			else
			{
				wheelGraphic = transform;
			}
			rotDir = 1;
			if (tf.name.EndsWith("FL") || tf.name.EndsWith("FR"))
			{
				isSteerWheel = true;
			}
		}

		private void FixedUpdate()
		{
			if (g.isInGarage)
			{
				return;
			}
			// The flag is set on every airborne step but cleared only once, so the damper is
			// restored exactly on landing rather than rewritten each grounded step.
			isJumping = car.wheelsOnGround == 0 || car.isJumping;
			if (isJumping)
			{
				prevFrameWasJumping = true;
				wheelCol.suspensionSpring = mgExtensions.newDamper(wheelCol.suspensionSpring, 0f);
			}
			else if (prevFrameWasJumping)
			{
				prevFrameWasJumping = false;
				wheelCol.suspensionSpring = mgExtensions.newDamper(wheelCol.suspensionSpring, origWheelSusSpingDamper);
			}
			if (!car.isTank && car.maxForwardStiffness > 0f)
			{
				wheelCol.forwardFriction = car.frictCurve;
			}
			// Optimized cars not owned by this client skip all contact work but still report zero
			// dirt force.
			if (car.player && !car.player.isClient && car.optimized)
			{
				dirtForce = 0f;
				return;
			}
			wheelPosGoal = Vector3.zero;
			isGrounded = false;
			curTraction = 0f;
			springPressure = 0f;
			dirtForce = 0f;
			wheelVelo = car.rb.GetPointVelocity(wheelGraphic.transform.position);
			localVel = tf.InverseTransformDirection(wheelVelo);
			skidGroundSpeed = Mathf.Abs(localVel.x);
			Vector3 contactPoint = Vector3.zero;
			float contactForce = 0f;
			onRoadOrGround = false;
			onGround = false;
			onRoad = false;
			touchingTerrain = false;
			if (!car.useRayCol)
			{
				WheelHit hit;
				if (wheelCol.GetGroundHit(out hit))
				{
					isGrounded = true;
					if (hit.collider != null)
					{
						int layer = hit.collider.gameObject.layer;
						onGround = layer == LayerMask.NameToLayer("Ground");
						onRoad = false;
						touchingTerrain = onGround;
						if (Optimizer.s?.t)
						{
							// When an Optimizer terrain exists, terrain contact means hitting that
							// object instead of the Ground layer.
							touchingTerrain = hit.collider.gameObject == Optimizer.s.t.gameObject;
						}
						if (onGround || onRoad)
						{
							onRoadOrGround = true;
						}
						contactPoint = hit.point;
						contactForce = hit.force;
						if (car.pentityType == PentityType.Jet && !car.jetParams.isOnRunway && !car.player.isBot)
						{
							// Contact force scaled by the ratio of vertical to horizontal relative
							// speed; damage is applied only on the client when it passes the
							// threshold.
							float landingDmg = -(contactForce * car.colliderDamageCoef * car.relativeVelocity.y / car.relativeVelocity.newY(0f).magnitude) * 1E-07f;
							if (landingDmg < -car.jetParams.wheelDmgThresh && car.player.isClient)
							{
								car.addHealth(landingDmg * car.jetParams.wheelDmgCoef, PlayerEntity.InjuryCause.Suicide);
							}
						}
						if (controlWheelsEnabled)
						{
							wheelPosGoal = tf.InverseTransformPoint(contactPoint + tf.up * wheelCol.radius);
							// Keeps the graphic between its rest height and maxReach below it.
							wheelPosGoal.y = Mathf.Clamp(wheelPosGoal.y, -maxReach, 0f);
							if (car.isUniCar)
							{
								wheelPosGoal.y += wheelCol.radius * 0.4f;
							}
						}
						if (hit.force > 0f)
						{
							// Example: force 2000 with coefficient 1 gives 1 + 2 = 3.
							springPressure = 1f + hit.force * 0.001f * springPressureCoef;
						}
						else
						{
							springPressure = 1f;
						}
					}
				}
			}
			if (isGrounded && car.curVelMag > 0f && (skidGroundSpeed >= skidThresh || (car.isBraking && Mathf.Abs(car.relativeVelocity.z) > 1f)) && car.hasPlayer && car.player.isClient)
			{
				// Example: 50 m/s slip times 0.01 gives half volume.
				float s = skidGroundSpeed * skidSoundVol;
				car.carSound.Skid(Mathf.Clamp01(s));
			}
			if (car.pentityType != PentityType.Boat && !car.isJumping && !isGrounded && car.wheelsOnGround > 0 && car.wheelsOnGround < 4)
			{
				// Pull scales with the wheel's height above the centre of mass and with speed,
				// only while one to three wheels touch and this one does not.
				float downPull = (tf.position.y - car.centerOfMass.tf.position.y) * downwardVelForce * car.curVelMag * 0.01f;
				car.rb.AddForceAtPosition(-tf.up * downPull, tf.position, ForceMode.Acceleration);
				float angDamp = Mathf.Abs(tf.position.y - car.centerOfMass.tf.position.y) * angularDamping;
				// Capping at 1 keeps the multiplier between 0 and 1 so spin is damped, never
				// reversed; height 2 with damping 0.1 keeps 80% of the angular velocity.
				if (angDamp > 1f)
				{
					angDamp = 1f;
				}
				car.rb.angularVelocity *= 1f - angDamp;
			}
			// Example: slip 4, speed 20, pressure 3 gives 27; forward speed 20 removes 0.4 and the
			// constant 7 more, leaving 19.6.
			dirtForce += (skidGroundSpeed + car.curVelMag / 4f) * dirtForceCoef * springPressure;
			dirtForce -= Mathf.Abs(localVel.z) * 0.02f;
			dirtForce -= 7f;
			// With debriChunkFreq 1 the roll is 1 to 1000, so dirtForce 19.6 spawns a chunk on
			// roughly 2% of steps.
			if (onGround && skidChunksEnabled && localVel.magnitude > 3f && dirtForce > 10f && Random.Range(1f, 1000f / debriChunkFreq) < dirtForce)
			{
				Vector3 position = Game.getRndVector(radius * 0.4f) + wheelGraphic.transform.position - car.tf.forward * radius;
				float chunkSize = Random.Range(0.025f, 0.1f);
				chunkSize += dirtForce * car.rb.mass * 1E-06f * debriChunkSize;
				if (chunkSize > skidChunkMaxSize)
				{
					chunkSize = skidChunkMaxSize;
				}
				Vector3 chunkVel = wheelVelo * 0.9f + wheelVelo * skidGroundSpeed * 0.0025f + car.tf.up * springPressure * 0.05f;
				chunkVel += car.rb.linearVelocity;
				DebriManager.s.spawnDebri(position, chunkSize, chunkVel * skidChunkVelMag);
			}
			if (controlWheelsEnabled && wheelGraphic.gameObject.activeInHierarchy)
			{
				updateWheelGraphic();
			}
		}

		private void updateWheelGraphic()
		{
			if (!car.isBraking || isSteerWheel)
			{
				// Forward speed over radius is radians per second; Rad2Deg converts them to degrees
				// for this frame's turn. Braked non-steering wheels stop spinning.
				wheelGraphic.Rotate(rotDir * Vector3.right * (localVel.z / radius) * Time.deltaTime * Mathf.Rad2Deg);
			}
			if (isSteerWheel)
			{
				Vector3 localEulerAngles = wheelGraphic.parent.localEulerAngles;
				localEulerAngles.y = car.steer * 40f;
				// Eases toward 40 degrees per unit of steer instead of snapping.
				wheelGraphic.parent.localRotation = Quaternion.Slerp(Quaternion.Euler(wheelGraphic.parent.localEulerAngles), Quaternion.Euler(localEulerAngles), Time.deltaTime * 5f);
			}
			// Only the height comes from the contact; x and z keep the graphic's current offsets.
			wheelPosGoal.x = wheelGraphic.localPosition.x;
			wheelPosGoal.z = wheelGraphic.localPosition.z;
			wheelGraphic.localPosition = wheelPosGoal;
		}
	}
}
