/*
 * Runs a drivable vehicle (car, boat, tank or jet) on top of PlayerEntity. Update reads client
 * input, works out turbo for clients, bots and minions and spends or refills the turbo juice
 * budget. FixedUpdate turns the resulting steer, throttle, jump and turbo values into rigidbody
 * forces, water buoyancy, ground sticking, jet aerodynamics and roll stunts. Race progress runs
 * through the trigger callbacks and updatePathPos/getPathNum, which move curPathNum along Paths
 * points and call newLap and finishLine. init must run first because it caches wheels, exploder
 * parts, lights and map coefficients. insertPlayer/ejectPlayer bind and release the driver, and
 * explode/revive handle death and respawn.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Zalritor
{
    public class mgCar : PlayerEntity {


		/// <summary>
		/// Grows by deltaTime each Update while turboActive and drops to 0 otherwise. For jets the
		/// airborne turbo force is scaled by 1 + clamp(time, 0, cap) * benefit, so holding turbo
		/// longer pushes harder up to the cap.
		/// </summary>
		private float turboJuicePressedTime;

        [Header("----------------------------------------")]
        [Header("Car")]
        [Header("----------------------------------------")]

        public Transform bestShotPosTF;

        /// <summary>
        /// When true and at least one wheel is grounded, the end of FixedUpdate damps the local
        /// sideways velocity by an amount that depends on speed.
        /// </summary>
        public bool useSidewaysGrip = false;
        
        /// <summary>
        /// Copied from the current map info in init and multiplied into throttleCoef. It stays 1
        /// when there is no map info.
        /// </summary>
        [NonSerialized]
        public float globalThrottleCoef = 1f;

		/// <summary>
		/// For non-bot drivers each Update burns turboJuice at deltaTime * burnRate * cost *
		/// |throttle|, so plain driving also drains juice. A value of 0 turns this drain off.
		/// </summary>
		public float throttleJuiceCost = 0f; 
		/// <summary>
		/// Bots with this set want turbo every frame and skip the juice thresholds. Turbo still
		/// only switches on once juice is above 20.
		/// </summary>
		public bool botTurboAlwaysOn = false;
        
		/// <summary>
		/// Reads bestShotPosTF, so that transform has to be assigned for the getter to work.
		/// </summary>
		public override Vector3 bestShotPos { get { return bestShotPosTF.position; } }

        GameObject turboFX;

        private float _steer;
        private float _throttle;

        /// <summary>
        /// A minion reads its owner car's steering, so it mirrors the owner. The setter always
        /// writes the local field, so a value written on a minion is not what its getter returns.
        /// </summary>
        public float steer {
			get{ 
                if( isMinion ) {
                    return minion.ownerCar.steer;
                } else {
                    return _steer;
                }
			}
			set{ _steer = value; }
		}
		/// <summary>
		/// Same forwarding as steer: a minion reads its owner's throttle, and writes only reach the
		/// unused local field.
		/// </summary>
		public float throttle {
			get{ 
                if( isMinion ) {
                    return minion.ownerCar.throttle;
                } else {
                    return _throttle;
                }
			}
			set{ _throttle = value; }
		}

        [System.NonSerialized]
		public bool pressingTurbo = false;

        /// <summary>
        /// Set in Update once turbo is desired and juice is above 20. Cleared when turbo is no
        /// longer desired or juice reaches 0. While it is true, FixedUpdate adds turbo throttle and
        /// airborne thrust, and non-jets are held at full throttle.
        /// </summary>
        [System.NonSerialized]
		public bool turboActive = false;

        /// <summary>
        /// While true, turbo stays desired, juice burns at twice the rate and superTurboCoef is
        /// added to engineThrottle. It is cleared once juice drops below 20.
        /// </summary>
        [System.NonSerialized]
		public bool superTurboActive = false;

        /// <summary>
        /// Used as turboDesired for drivers that are neither a minion, the client nor a bot.
        /// </summary>
        [System.NonSerialized]
		public bool muTurboActive = false;

        /// <summary>
        /// Set by checkRollStatus when a roll starts. It is used once by the next updateRollStunt
        /// pass, which applies the launch impulse and clears it.
        /// </summary>
        private bool pressingRoll = false;
        private float timePressedRoll = 0;
        
        /// <summary>
        /// Gates the right-mouse roll/jump. It only turns true once more than 1 s has passed since
        /// the last roll and at least two wheels are grounded.
        /// </summary>
        private bool hasLandedSinceRoll;

        /// <summary>
        /// rollAxis is the local axis the body is turned around. rollDir is the local direction of
        /// the launch impulse.
        /// </summary>
        private Vector3 rollAxis;
        private Vector3 rollDir;

        private float timeSinceRoll;
        /// <summary>
        /// Degrees already turned by hand during a roll. At 330 the roll is handed over to a
        /// physics torque.
        /// </summary>
        private float rolledAngle;
        /// <summary>
        /// Seconds left after the torque hand-off during which the car is eased back toward
        /// rollForwardDir. It is set to 2 and counted down by fixedDeltaTime.
        /// </summary>
        private float cFinishRoll;

        [NonSerialized]
        public CenterOfMass centerOfMass;

        [NonSerialized]
        public JetParams jetParams;

        public bool canSteerInAir;

        [Space(20)]
		public bool isTank = false;
		public Collider netSphereCol;
		public GameObject fx_splash;
		public GameObject fx_spark;
		public GameObject fx_grass;
        public GameObject fx_explode;
        /// <summary>
        /// Spawned on explode unless optimized. An entry tagged BlastTire spawns at the wheel with
        /// the same array index, so those entries need a matching wheel in superWheels.
        /// </summary>
        public GameObject[] blastObjs;
        /// <summary>
        /// Scales two forces on each spawned blast object: one outward from the car and one in a
        /// random direction. A value of 0 skips both forces.
        /// </summary>
        public float blastObjRndForce = 4000f;
		
		/// <summary>
		/// The first child of the "Exploder" transform. On death it is unparented, placed at the
		/// death pose and passed to the exploder.
		/// </summary>
		private GameObject exploderObj;
        /// <summary>
        /// World-space offset from the car origin to the exploder child, captured in init and added
        /// back to deathPos.
        /// </summary>
        private Vector3 exploderObjLocalPos;
        [Space(15)]
        private Vector3 exploderOrigWorldScale = Vector3.one;
		private Exploder.ExploderObject exploder;
		/// <summary>
		/// Local rotation of the exploder mesh, applied on top of the death rotation so the
		/// detached mesh keeps its orientation.
		/// </summary>
		private Quaternion exploderMeshOrientation;
		[NonSerialized]
		public bool isBraking = false;
		[NonSerialized]
		public float prevSteerDir = 0;
		
		[NonSerialized]
		public bool isOnGround = false;
		
		float timeOfLastLanding; // will be used to play sound when landing
		/// <summary>
		/// Starts large and goes up by one each FixedUpdate.
		/// </summary>
		private int cFramesSinceCol = 9999;

		private GameObject antennae;
		
		private GameObject wakeSprayL, wakeSprayR;
		private GameObject wakeSprayLB, wakeSprayRB;
		
		/// <summary>
		/// Found in init under Body/Lights. Update switches their GameObjects on as brake lights.
		/// startFreezeMode turns the Light components on.
		/// </summary>
		Light tailLightL, tailLightR;

		private Vector2 addMouseOffsetPan = Vector2.zero;

        /// <summary>
        /// |local forward speed| / 50. For example, 25 units/s forward or backward gives 0.5.
        /// </summary>
        [NonSerialized]
        public float curSpeedFactor;
		
		/// <summary>
		/// Magnitude of the local velocity, set each FixedUpdate. recordSpeed keeps the highest
		/// value seen and is reset to 0 in init.
		/// </summary>
		[NonSerialized]
		public float curSpeed;
		[NonSerialized]
		public float recordSpeed;

        public int maxPassengers = 1;

		private float[] engineForceValues;
		private float[] gearSpeeds;
		private int currentGear = 0;
		
		/// <summary>
		/// Velocity in the car's own frame (z forward), computed at the start of FixedUpdate.
		/// Update reads the value from the last physics step.
		/// </summary>
		[NonSerialized]
		public Vector3 relativeVelocity;


		[NonSerialized]
		public CarSound carSound;
		
		[NonSerialized]
		public Transform cockpit;
		[NonSerialized]
		public Transform cockpitCamPos;	

		/// <summary>
		/// Jet roll taken from the horizontal mouse offset. It is set only while no wheel is
		/// grounded and is 0 otherwise.
		/// </summary>
		[NonSerialized]
		public float bank = 0f;
		
		/// <summary>
		/// Smoothed engine output. Each FixedUpdate adds throttle * throttleCoef and then
		/// multiplies by 0.97, so a steady input settles where e = 0.97(e + t*c), i.e. about 32.3 *
		/// t * c. For example, full throttle with throttleCoef 1 gives roughly 32.3.
		/// </summary>
		[NonSerialized]
		public float engineThrottle;
		/// <summary>
		/// Per-wheel torque used in Braking: one third of it when coasting, or scaled by brakeInput
		/// when auto-braking.
		/// </summary>
		public float brakeTorque = 5000f;


		/// <summary>
		/// Set in insertPlayer for non-jet bot or client drivers. It turns on airborne
		/// self-righting and the forward stiffness update at the end of FixedUpdate.
		/// </summary>
		private bool pushUprightIfFlipped = false;


		[NonSerialized]
		public bool isUniCar = false;

		[Header("Jump")]
        public GameObject jumpTurboFX;
        bool pressingJump = false;
        [NonSerialized]
		public int cJumpFrames = 0;
        public bool jumpEnabled = true;
        public float jumpForce = 1f;
		public float jumpInitForce = 300f;
		public int maxJumpFrames = 10;
		/// <summary>
		/// Seconds of jump lockout. A ground jump sets it to 1, fresh terrain contact sets it to
		/// 0.1, and FixedUpdate counts it down. A ground jump needs it at exactly 0, and reaching 0
		/// also clears isJumping.
		/// </summary>
		float cJumpLock = 0;
		/// <summary>
		/// Within this many frames of first touching terrain, cJumpLock is held at 0.1, which
		/// delays the next ground jump.
		/// </summary>
		public int minFramesTouchGrndBeforeJump = 5;

		[Space(20)]
        public bool isRaceBot = false;

		[NonSerialized]
		public int rankWon;

        [NonSerialized]
        public double rankWonElapsedTime;

        [NonSerialized]
        public bool dbMode = false;

        [NonSerialized]
		public bool useRayCol = false;

		[NonSerialized]
		public bool insideLoop=false;

		[NonSerialized]
		public NetCar netcar = null;

		[NonSerialized]
		public bool dbCar = false;

        /// <summary>
        /// True between entering and leaving an AllowCutting trigger during a race. While it is
        /// true, getPathNum jumps to the closest of the next 100 path points instead of stepping
        /// one point.
        /// </summary>
        bool insideAllowCutting=false;

        /// <summary>
        /// Cleared when a client car leaves a trigger named GravZone.
        /// </summary>
        [NonSerialized]
        public Transform inGravZone = null;


        [Header("Water")]
        public bool hasFloatTires = true;

        /// <summary>
        /// Added to the water level when computing underwaterDepth, so a positive value makes the
        /// car count as submerged while it sits higher.
        /// </summary>
        [SerializeField]
		private float floatOffsetY = 0f;

		[SerializeField] 
		private GameObject wakeSeg;

		private Vector3 prevWakeSegPos = Vector3.zero;
		
		/// <summary>
		/// Consecutive physics steps with the car below water. A value of 1 marks the first step
		/// in, which is when the splash check runs. It is reset to 0 out of water and also
		/// incremented while isInLake.
		/// </summary>
		[NonSerialized]
		public int cOnWater = 0;
        
        [NonSerialized]
        public bool isInLake = false;

        /// <summary>
        /// Water level plus floatOffsetY minus the car height, or minus distToPlanet on a planet.
        /// Positive means below the surface by that amount.
        /// </summary>
        [NonSerialized]
		public float underwaterDepth=0;

		
		
		private bool _isFloating = false;

		/// <summary>
		/// The setter only acts on a change of value, so deactivateInWater objects are toggled and
		/// the enter/exit events fire once per transition, not every frame.
		/// </summary>
		public bool isFloating {
			get { return _isFloating; }
			set {
				if( _isFloating != value ) {
					_isFloating = value;

					foreach( GameObject c in deactivateInWater ) {
						c.SetActive(!_isFloating);
					}

					if( _isFloating ) {
						OnCarEnteredWater.Invoke();
					} else {
						OnCarExitedWater.Invoke();
					}
				}
			}
		}
		
		[NonSerialized]
		public float airTime = 0f;

		private bool turboDesired;
		/// <summary>
		/// Together with timeOfLastTurboOn, this catches turbo being re-engaged within 0.2 s of
		/// last being desired. That step scales velocity by 0.95.
		/// </summary>
		private bool prevTurboState;
		private float timeOfLastTurboOn;
		/// <summary>
		/// Last time steer or throttle was non-zero. After 0.25 s with no input and speed below
		/// brakeSpeed, Update sets brakeInput to 1.
		/// </summary>
		private float timeOfLastManeuver;

		/// <summary>
		/// Written by Update for non-tank cars as 0 or 1, and read by Braking and the brake lights.
		/// </summary>
		public float brakeInput;


		[SerializeField]
		private float waterUprightSpringCoef = 0.1f;
		[SerializeField]
		private float waterDampY = 0.93f;
		[SerializeField]
		private float waterDepthAngDamp = 0.1f;
		[SerializeField]
		private float waterBankingX = 0.1f;
        [SerializeField]
        private float waterBankingZ = 0.1f;
        [SerializeField]
		private float waterDmg = 30f;

		/// <summary>
		/// Damage from hitting a non-entity is relativeSpeed * coef / (2*wheelsOnGround + 1), cut
		/// to 10% on the Ground layer. For example, 20 units/s with 0.1 and 4 wheels gives 2/9 ≈
		/// 0.22.
		/// </summary>
		public float colliderDamageCoef = 0.1f;


		[Header("Friction")]
        public float groundFrict = 0.97f;
		/// <summary>
		/// Applied to the whole velocity and then again to its y component each submerged step, so
		/// vertical speed is scaled by the square. For example, 0.93 gives about 0.865 vertically.
		/// </summary>
		public float waterFrict = 0.93f;
        /// <summary>
        /// Used by the jet code, which multiplies local x and z velocity by it each step and also
        /// flattens velocity with it on the runway.
        /// </summary>
        public float airFrict = 0.99f;
        /// <summary>
        /// Multiplies upward velocity during airborne turbo. A value of 1 leaves it unchanged.
        /// </summary>
        public float upwardTurboAirFrict = 1.0f;
        public float airAngFrictWhileTurbo = 1f;
		/// <summary>
		/// Numerator of the sideways grip term wheelSlipCoef / speed². A larger value makes
		/// sideways slip vanish up to higher speeds.
		/// </summary>
		public float wheelSlipCoef = 1f;
		public float reverseFrict = 0.99f;
		
		[Header("Jet Friction [DEPRECATED]")]
		public float airFrictPitchUpBias = 0.03f;
		public float airFrictPitchDownBias = 0.01f;

		[Space(20)]
		[Header("Steering")]
		public float steerCoef = 0.1f;
		[SerializeField]
		private float airSteerCoef = 0.4f;
		[SerializeField]
		private ForceMode airSteerForceMode = ForceMode.VelocityChange;
		
		[SerializeField]
		private bool wheelSteeringEnabled = true;
	
		/// <summary>
		/// While steering on the ground, a downward force of mass * |local yaw rate| * this presses
		/// the car down.
		/// </summary>
		[SerializeField]
		private float xtraDownForceOnSteer = 4f;
		/// <summary>
		/// While steering on the ground, a throttle below this magnitude is raised to it with its
		/// sign kept. Mathf.Sign(0) is 1, so zero throttle becomes +minSteerThrottle.
		/// </summary>
		[SerializeField]
		private float minSteerThrottle = 0.1f;

		public float airSteerFrict = 0.9f;

		[NonSerialized]
		public WheelFrictionCurve frictCurve;
		
		/// <summary>
		/// When not steering, the local yaw rate is multiplied by this each step. For example, 0.9
		/// leaves about 35% after 10 steps.
		/// </summary>
		[SerializeField]
		private float steerDampCoef = 0.9f;


		/// <summary>
		/// Many checks in Update and FixedUpdate depend on this. The jet branch of FixedUpdate
		/// recounts it from SuperWheel.isGrounded.
		/// </summary>
		public int wheelsOnGround;

        public int prevWheelsOnGround;
		private float forwardStiffnessVelRatio;
        
		[NonSerialized]
		public float maxForwardStiffness = 0;

		/// <summary>
		/// Counts consecutive FixedUpdates with any wheel on the ground and is reset to 0 when none
		/// is.
		/// </summary>
		private int cFramesTouchingGround;
		private bool touchingTerrain;
		private bool prevIsFloating;

		
		[Space(20)]
		[SerializeField]
		private float brakeSpeed = 10f;
		
		[SerializeField]
        private float maxAngVel = 8f;
		
		[SerializeField]
		private float airUprightSpringCoef = 0.01f;

		/// <summary>
		/// Each added passenger's current entity mass is added to the car's rigidbody mass.
		/// </summary>
		public List<Player> passengers;
		public Transform passengerHoldZone;

        public GameObject pasZoneExplodeOnEntry;

        [NonSerialized]
        public float timeOfLastDmgZoneCollision;

		public float heightFromGround = 3.5f;

		[NonSerialized]
		public bool isJumping = false;
		
		private Quaternion deathRot;

		/// <summary>
		/// Throttle saved by startFreezeMode and restored by stopFreezeMode.
		/// </summary>
		protected float freezeThrottle;
		
		[NonSerialized]
		public float wheelGraphicPosLerpCoef=1f;


        [NonSerialized]
        public bool isEscapeVehicle = false;

        [System.NonSerialized]
        public UnityEvent OnEngineTurnedOff = new UnityEvent();

		[NonSerialized]
		public UnityEvent OnCarEnteredWater = new UnityEvent();
		[NonSerialized]
		public UnityEvent OnCarExitedWater = new UnityEvent();

        [Header("Uses Raycast")]
        public float stickToGroundMag = 0.001f;

        [Space(10)]
        public bool readClientInputs = true;

        [Range(0f, 1f)]
        public float sidewaysGripCoef = 0.25f;

        [Header("Turbo")]
        public Vector3 turboForcePosOffset = Vector3.zero;
        public float airTurboCoef = 1f;
        public bool turboEnabled = true;
        [NonSerialized]
        public float turboJuice = 100f;

        [Header("Roll Stunt")]
        public bool rollStuntEnabled = true;
        public float finishRollForce = 3f;
        public float rollForceMag = 40f;
        /// <summary>
        /// Degrees turned per physics step during the manual roll. It is also the size of the final
        /// torque impulse. For example, 8 reaches 336 after 42 steps, and the torque hand-off
        /// happens on the 43rd.
        /// </summary>
        public float rollTorqueMag = 8f;

        [Space(25)]
        public bool applyForces = true;

        [Header("Wheels")]
        SuperWheel[] superWheels;
        [NonSerialized]
        public int totalWheels;


        /// <summary>
        /// Refuses when the car is full or already carries this passenger. Otherwise it adds the
        /// passenger's current entity mass to the car. removePassenger subtracts the same value, so
        /// that mass must not change between the two calls.
        /// </summary>
        public bool addPassenger( Player passenger ) {
            if ( passengers.Count == maxPassengers || passengers.Contains(passenger) ) {
                return false;
            }

            // An explode-on-entry object within sqrt(200) ≈ 14.1 units of the car is sent an
            // explode message on each boarding.
            if ( pasZoneExplodeOnEntry ) {
                if ( (pasZoneExplodeOnEntry.transform.position - tf.position).sqrMagnitude < 200f ) {
                    pasZoneExplodeOnEntry.SendMessage("explode");
                }
            }

            passengers.Add(passenger);
            rb.mass += passenger.curEntity.rb.mass;
            return true;
        }

        /// <summary>
        /// Refuses when the passenger is not listed. Otherwise it removes them and takes their
        /// entity mass back off the car.
        /// </summary>
        public bool removePassenger( Player passenger ) {
            print("removePassenger:" + passenger.actorID);

            if ( passengers.Count == 0 || !passengers.Contains(passenger) ) {
                print("Cannot find passenger!");
                return false;
            }

            passengers.Remove(passenger);
            rb.mass -= passenger.curEntity.rb.mass;
            print("REMOVED!");
            return true;
        }

        /// <summary>
        /// Caches components and child transforms that the physics callbacks use, and scales tuning
        /// values by the map's global coefficients.
        /// </summary>
        public override void init() {
            base.init();
            // Starts true so steering, ground sticking and self-righting are not blocked as if a
            // roll were in progress.
            reachedRollTorqueGoal = true;
			throttle = 0;
			engineThrottle = 0;
			curSpeed = 0;
			recordSpeed = 0;


			isVehicle = true;

			rb.maxAngularVelocity = maxAngVel;
			
			centerOfMass = GetComponentInChildren<CenterOfMass>();
			totalWheels = GetComponentsInChildren<WheelCollider>().Length;

            if ( pentityType == PentityType.Jet ) {
                jetParams = GetComponent<JetParams>();
            }
			
			
			
			superWheels = gameObject.GetComponentsInChildren<SuperWheel>();
			
			// The exploder child is optional. Without it, explode skips the mesh-shatter step.
			Transform expTF = tf.Find("Exploder");
			if( expTF ) {
				
				exploder = expTF.GetComponent<Exploder.ExploderObject>();
				exploderObj = exploder.transform.GetChild(0).gameObject;
				
				exploderOrigWorldScale = exploderObj.transform.lossyScale;
				
				exploderObj.tag = "Exploder";
				
				exploderMeshOrientation = exploderObj.transform.localRotation;
				
				exploderObjLocalPos = exploderObj.transform.position - tf.position;
				
			}
			
			
			MapInfo curMI = GameData.s.curMapInfo;
			
			// These multiply the serialized values in place, so each extra init call compounds the
			// map scaling again.
			if( curMI ) {
				globalThrottleCoef = curMI.globalThrottleCoef;
				throttleCoef *= globalThrottleCoef;
				
				turboThrottleCoef *= curMI.globalGroundTurboCoef; 
				airTurboCoef *= curMI.globalAirTurboCoef;
				
				jumpForce *= curMI.globalJumpForce;
			}

            netcar = GetComponent<NetCar>();

            if ( tf.Find("Body") ) {
				if ( tf.Find("Body").Find("Lights") && tf.Find("Body").Find("Lights").Find("TailLightL") ) {

					tailLightL = tf.Find("Body").Find("Lights").Find("TailLightL").GetComponent<Light>();
					tailLightR = tf.Find("Body").Find("Lights").Find("TailLightR").GetComponent<Light>();
					
				}
				
				if ( tf.Find("Body").Find("TurboFX") != null ) {
					turboFX = tf.Find("Body").Find("TurboFX").gameObject;
				}
				
			}
			
			if ( tf.Find("Antennae") != null ) {
				antennae = tf.Find("Antennae").gameObject;
			}
			
			
			if( isPickUp ) {
				gameObject.tag = "PickUpCar";
			}

			// Keeps a copy of the first wheel's forward friction curve and its stiffness as the
			// upper limit for the speed-based stiffness at the end of FixedUpdate.
			if( superWheels.Length > 0 ) {
				frictCurve = superWheels[0].wheelCol.forwardFriction;
				maxForwardStiffness = frictCurve.stiffness; 
			}
			
			if( isUniCar ) {
                rb.isKinematic = false;
			}


			carSound = GetComponent<CarSound>();

            if ( tf.Find("Body") ) {
                cockpit = tf.Find("Body").Find("Cockpit");
            }

            if ( cockpit ) {
                cockpitCamPos = cockpit.Find("CockpitCamPos");
            }

            // In a play level a non-pickup jet starts at full throttle. Otherwise its turbo effect
            // is hidden.
            if ( pentityType == PentityType.Jet ) {
                if ( g.isPlayLevel && !isPickUp ) {
                    throttle = 1f;
                    engineThrottle = 1f;
                }
                else {
                    if ( turboFX ) {
                        turboFX.SetActive(false);
                    }
                }
            }
        }
       


		/// <summary>
		/// A ground jump resets the extra-frame counter, locks ground jumps for 1 s, marks the car
		/// as jumping and cuts spin to 10%. Both paths then apply the same velocity push, so every
		/// held-jump frame repeats the full impulse.
		/// </summary>
		private void jump( bool fromGround ) {
            if ( fromGround ) {
				cJumpFrames = 0;
				cJumpLock = 1;

				carSound.jump();

				isJumping = true;
				rb.angularVelocity *= 0.1f;
			}

			doJumpForce();
		}



        /// <summary>
        /// Adds forceDir * jumpForce * 600 to velocity, from 100 * jumpInitForce * 0.02 at the
        /// default 300. Floating cuts this by 30%, for example 600 to 420.
        /// </summary>
        void doJumpForce() {
            float forceVal = 100f * jumpInitForce;
			if( isFloating ) {
				forceVal *= 0.7f;
			}
			
			// Cuts current vertical speed to 75% before the push, so earlier vertical motion only
			// partly carries into the jump.
			rb.linearVelocity = rb.linearVelocity.newY( rb.linearVelocity.y * 0.75f);
			
			// Average of the car's up and world up. An upright car gets world up at length 1. A
			// car on its side gets a 45° tilted vector of length about 0.71.
			Vector3 forceDir = (tf.up+Vector3.up)/2f;
			rb.linearVelocity += forceDir * jumpForce * forceVal * 0.02f;
		}





		/// <summary>
		/// Passes false to the base regardless of the argument, and fires OnPlayerInserted here
		/// only when not overridden.
		/// </summary>
		public override void insertPlayer( Player driverPlayer, bool isOverridden=false ) {
            base.insertPlayer( driverPlayer, false );

            if( driverPlayer.soldier ) {
				driverPlayer.soldier.toggleIsDriving(true,this);
            }

            player.curEntity = this;

            player.drivingCar = this;
			player.isInCar = true;
			
            // Only bot and client drivers of non-jets get self-righting.
            if ( player.isBot || player.isClient ) {
                if ( pentityType != PentityType.Jet ) {
					pushUprightIfFlipped = true;
				}
			}
			
			if( g.hasPlanet ) {
				g.planet.assignPlayerRB(rb);
			}

			if(carSound != null) {
                carSound.enabled = true;
            }
			
			
			assignTeam(driverPlayer.teamName);
			

            if ( g.isPlayLevel && numMinions>0 ) {
                // Invoke with delay 0 spawns the minions on a later frame rather than inside this
                // call.
                Invoke("spawnMinions",0);
            }

            if ( !isOverridden ) {
                OnPlayerInserted.Invoke();
            }
            
        }


        /// <summary>
        /// Each minion is built from the first car prefab and initialised with this car as its
        /// owner, so it reads this car's steer and throttle.
        /// </summary>
        private void spawnMinions() {
            for ( int i=0; i<numMinions; i++ ) {
                Minion minion = Instantiate(GameData.s.settings.carPrefabs[0]).GetComponent<Minion>();
                minion.enabled = true;
                minion.init(this);
            }
        }

			
		/// <summary>
		/// Does nothing when the player may not leave the car. Otherwise the car becomes a pickup,
		/// its gun is disabled and its engine is turned off after the player reference is cleared.
		/// </summary>
		public void ejectPlayer(bool carIsExploding) {
            print("mgCar:  ejectPlayer");
			if( player.canExitCar==false ) {
				print("WARNING: ejectPlayer() called but player.canExitCar==false!  (ABORT)");
				return;
			}
			
			player.soldier.toggleIsDriving(false, this);

			if(carCam != null) carCam.enabled = false;
			
			player = null;
			
			hasPlayer = false;
			
			isPickUp = true;
			
			
			gun.isEnabled = false;
			turnOffEngine();
			
			
			// When the car is exploding, the remaining health is removed in one call so it dies
			// with the CarExplosion cause.
			if( carIsExploding && isAlive ) {
                addHealth(-health, InjuryCause.CarExplosion);				
				return;
			}
			
			
		}


		/// <summary>
		/// Zeroes inputs and turbo flags, fires OnEngineTurnedOff and hides the turbo effect.
		/// </summary>
		public void turnOffEngine() {

			throttle = 0;
			engineThrottle = 0;
			turboActive = false;
			superTurboActive = false;
			steer = 0;

			OnEngineTurnedOff.Invoke();

			if (turboFX) {
				turboFX.SetActive(false);
			}
		}



        /// <summary>
        /// Blast prefab 0 is used for a Blue shooter and prefab 1 for anything else, so index 1
        /// needs at least two entries. The blast is placed 60% of the way from the hit point to the
        /// car center and drifts with the car's velocity.
        /// </summary>
        public override void showDamageBlast(PlayerEntity fromEntity, mgProjectile proj, Vector3 pos) {
            if ( proj.damageBlasts.Length > 0 ) {
                int blastImgID;
                if ( fromEntity.player.teamNameEnum == TeamName.Blue ) {
                    blastImgID = 0;
                }
                else {
                    blastImgID = 1;
                }
                
                GameObject dmgBlast = Instantiate(proj.damageBlasts[blastImgID]);

                dmgBlast.transform.position = Vector3.Lerp(pos, tf.position, 0.6f);
                
                if ( player.isClient ) {
                    dmgBlast.transform.localScale *= GameData.s.settings.clientSelfDmgBlastScale;
                }
                
                dmgBlast.AddComponent<InheritVelocity>().init( rb.linearVelocity, 0.99f );
            }
        }

        /// <summary>
        /// Destroys the passenger objects only when asked, then starts an empty list.
        /// </summary>
        public void allPassengersJumpOut( bool alsoDestroyObj=false ) {
			if(passengers.Count == 0 ) return;

			foreach( Player p in passengers ) {
				if( alsoDestroyObj ) {
					print("Destroying: "+ p.nickname);
					Destroy( p.gameObject );
				}
			}
			
			passengers = new List<Player>();
		}
		
		
		/// <summary>
		/// Stores the death pose before the base explode runs, because the effects below are placed
		/// from deathPos and deathRot.
		/// </summary>
		protected override void explode(InjuryCause deathCause) {

			if( tf == null ) return;
			

			deathPos = tf.position;
            deathRot = tf.rotation;
            
			
            base.explode(deathCause);

            allPassengersJumpOut(alsoDestroyObj: false);

            turnOffEngine();

			if( carSound != null ) {
				carSound.explode();
			}
			
			if( jetParams != null ){
                jetParams.explode();
			}


            // fx explode
            GameObject fx_explodeCloneObj = null;
			if ( fx_explode ) {				
				fx_explodeCloneObj = Instantiate(fx_explode, deathPos, Quaternion.identity);

				// For projectile deaths with a known hit velocity, the explosion gets 40% of the
				// average of hit velocity and death velocity, scaled by the car's x scale.
				if ( deathCause == InjuryCause.Projectile && recentHitInfo != null && recentHitInfo.velocity != Vector3.zero ) {

                    Vector3 fragVel = Vector3.Lerp(recentHitInfo.velocity, rbDeathVel, 0.5f);
                    
					Explosion explosion = fx_explodeCloneObj.GetComponent<Explosion>();

                    float explosionScale = tf.localScale.x;
                    
                    explosion.init(explosion.force,explosion.playerForceCoef, explosion.radius, fragVel * 0.4f, explosionScale );

				}
				
				// Every debris rigidbody in the effect inherits half of the car's death velocity.
				Rigidbody[] childRbArr = fx_explodeCloneObj.transform.GetComponentsInChildren<Rigidbody>();
				foreach( Rigidbody childRb in childRbArr ) {
					childRb.linearVelocity += rbDeathVel * 0.5f;
				}
			}


            // fx explode blast objs
            if ( !optimized ) {
                if ( blastObjs != null && blastObjs.Length > 0 ) {
                    int i = 0;
                    foreach ( GameObject blastObj in blastObjs ) {

                        // The default spawn is a random point on a sphere of radius 2 centred 1
                        // unit above the death position.
                        Vector3 spawnPos = deathPos + new Vector3(0, 1, 0) + UnityEngine.Random.onUnitSphere * 2;

                        if ( blastObj.tag == "BlastTire" ) {
                            spawnPos = superWheels[i].transform.position + new Vector3(0, 1, 0);
                        }

                        GameObject blastInst = Instantiate(blastObj, spawnPos, Quaternion.identity);

                        if ( blastObjRndForce != 0 ) {
                            blastInst.GetComponent<Rigidbody>().AddForce((blastInst.transform.position - transform.position).normalized * blastObjRndForce);
                            blastInst.GetComponent<Rigidbody>().AddForce(UnityEngine.Random.onUnitSphere * blastObjRndForce);
                        }
                        blastInst.GetComponent<Rigidbody>().linearVelocity += rbDeathVel;
                        i++;
                    }
                }
            }

            // A driver still inside loses their soldier's health, and a client driver is forced
            // out of the car.
            if ( hasPlayer ) {
				
				player.cSelfDestroy = 0f;
				
                if( player.soldier ) {
                    if ( player.soldier.health > 0 ) {
                        player.soldier.updateHealth(0f, InjuryCause.CarExplosion);
                    }

                    if( player.canExitCar ) {
                        if( player.isClient ) {
                            player.soldier.driver.clientExitCar(true);
                        }
                    }
					
					
					if( gun!=null ) { // NOTE: Can get removed after soldier body parts explode
						gun.reset();
					}
					
                }
				
            }


            // set up explode object
            if( exploder != null && exploderObj != null ) {
				
				exploderObj.SetActive(true);
				exploderObj.transform.parent = null;

				exploderObj.transform.localScale = exploderOrigWorldScale;
				
				exploderObj.transform.position = deathPos + exploderObjLocalPos;
				
				exploderObj.transform.rotation = deathRot;
				exploderObj.transform.Rotate( exploderMeshOrientation.eulerAngles );
				
				exploderObj.GetComponent<Rigidbody>().linearVelocity = rbDeathVel + Vector3.up*exploder.Force/3;
				
				exploder.ExplodeObject(exploderObj);
			}
			

		}

        /// <summary>
        /// Revives, then spreads teammates 8 units apart along the car's x axis and faces the world
        /// center at the car's own height. For example, with 4 players the indices 0 to 3 shift by
        /// -16, -8, 0 and 8.
        /// </summary>
        public void beginNextSoccarRound() {
            revive();

            int curTeamPosIndex = player.getTeamPositionIndex(out int playersOnTeam);

            float movex = (-playersOnTeam / 2f + curTeamPosIndex) * 8f;
            tf.Translate(movex, 0, 0);
            tf.LookAt(Vector3.zero + Vector3.up * (tf.position.y));
        }

        /// <summary>
        /// Refills turbo juice, zeroes throttle and water state, then respawns at the carrier for
        /// jets that have one, or at the best spawn point near the death position.
        /// </summary>
        protected override void revive() {

            base.revive();

            turboJuice = 100f;
			throttle = 0;
			engineThrottle = 0;
			
			cOnWater = 0;
			isInLake = false;


			if( pentityType == PentityType.Jet && jetParams.aircraftCarrier ) {
                // A client jet lets the carrier place it. Other jets are snapped to the carrier's
                // spawn transform.
                if ( player.isClient ) {
                    jetParams.aircraftCarrier.init(this);
                } else {
                    tf.position = jetParams.aircraftCarrier.spawnPosTF.position;
                    tf.rotation = jetParams.aircraftCarrier.spawnPosTF.rotation;
                }
            } else {
                gotoBestSpawnPoint( deathPos );
            }
			
			
			if(carSound != null) carSound.enabled = true;
		}


		/// <summary>
		/// Stops the car and moves it to a path point one step back, never below index 1.
		/// </summary>
		public void resetToTrack() {
            print("resetToTrack()");
            if ( rb ) {
				rb.linearVelocity = Vector3.zero;
				rb.angularVelocity = Vector3.zero;
			}
			
			if( isRaceBot ) {
				botBrain.cStuckframes=0;
			}
			

			curPathNum-=1;
			if( curPathNum < 1 ) {
				curPathNum = 1;
			}

			// On worlds with water, it keeps stepping back until more than 10 consecutive sampled
			// points hit a road collider above water level + 1. The search also ends at index 1 or
			// after 999 steps. A sample that misses or lands elsewhere resets the run count.
			if( g.resetCarOnRoadOnly && g.worldHasWater ) {

				int cAboveWater = 0;
				for( int j=1; j<1000; j++) {
					
					curPathNum-=1;
					
					if( curPathNum < 1 ) {
						curPathNum = 1;
						break;
					}
					
					RaycastHit hit;
					if ( Physics.Raycast(g.paths.points[ curPathNum ].position + Vector3.up*10, -Vector3.up, out hit, Mathf.Infinity) ) {
						if( (hit.transform.name == "Collider_Road" || hit.transform.name == "road") && hit.point.y > g.waterY + 1 ) {
							cAboveWater++;
							if( cAboveWater > 10 ) { 
								break;
							}
						} else {
							cAboveWater=0;
						}
					}
				}
			}

			// Places the car 2 units above the chosen point, facing along that point's rotation.
			tf.position = g.paths.points[ curPathNum ].position + Vector3.up*2f;
			
			tf.rotation = g.paths.points[ curPathNum ].rotation;
		}
		
		
		/// <summary>
		/// Only the client's own car reacts to collisions.
		/// </summary>
		void OnCollisionEnter( Collision collision ) {
			
			if( hasPlayer == false ) return;

			if( player.isClient == false ) return;
			
			PlayerEntity p = collision.gameObject.GetComponent<PlayerEntity>();
			
			
			if( p ) {
				// When the other object is a player entity, a CarDmgZone on the hit collider, if
				// there is one, is told about the collision.
				collision.collider.gameObject.GetComponent<CarDmgZone>()?.OnCarCollisionEnter(collision, this);
			}
			
			if( pentityType == PentityType.Jet && jetParams.isOnRunway ) return;
			
			if( health <= 0) return;
			
			if( p==null ) {
				
				float col_dmg_coef = colliderDamageCoef;
				
				int cWheels = wheelsOnGround;
				float collisionStrength = collision.relativeVelocity.magnitude;
				// More grounded wheels spread the hit. For example, 0 wheels divide by 1 and 4
				// wheels divide by 9.
				float vel_dmg = - (collisionStrength * col_dmg_coef) / ((cWheels*2)+1);
                
                if ( collision.gameObject.layer == LayerMask.NameToLayer("Ground") ) {
                    // less damage from ground collisions
                    vel_dmg *= 0.1f;
                }
                
				addHealth( vel_dmg, InjuryCause.Suicide );

			}

			
		}
		

        /// <summary>
        /// Clears race cutting and gravity zone state for the client's car when it leaves those
        /// triggers.
        /// </summary>
        void OnTriggerExit( Collider col ) {
            if ( player == null ) {
				return;
			}
			
			
            if ( player.isClient ) {
                if ( Game.playMode == PlayMode.Race ) {
                    if ( col.name == "AllowCutting" ) {
                        insideAllowCutting = false;
                    }
                }

                if ( col.name == "GravZone" ) {
                    inGravZone = null;
                }
            }
        }
        /// <summary>
        /// In races, client and bot cars that touch a ResetCube go through wrongWay, and an
        /// AllowCutting trigger turns on cutting mode.
        /// </summary>
        protected override void OnTriggerEnter( Collider col ) {		
			
            base.OnTriggerEnter(col);
			
			if( player == null ) {
				return;
			}


			if( player.isClient || player.isBot ) {
				
				if( Game.playMode == PlayMode.Race ) {
					if( col.name == "ResetCube" ) {
						wrongWay();
					} else if ( col.name == "AllowCutting" ) {
                        insideAllowCutting = true;
					}
				}
			}
			
			if( g.gameState == GameState.Racing && col.name == "FinishBox" ) {
				// A lap only counts after more than half the path points were passed this lap. For
				// example, 120 points need 61.
				if( cPathsMetCurLap > Paths.s.points.Count / 2) {
					newLap();
                }
            }
        }

        /// <summary>
        /// Resets path progress for the new lap. Going past totalLaps finishes the race. Otherwise
        /// a client in a multi-lap race is shown the lap message.
        /// </summary>
        private void newLap() {
            int maxLaps = GameManagerRace.s.totalLaps;
            curLap ++;

            MonoBehaviour.print(this.gameObject?.ToString() + ": newLap: " + curLap);
            
            cPathsMetCurLap = 0;
            curPathNum = 0;
			
			if( curLap > maxLaps ) {
                finishLine();
			} else {

				if( player.isClient && maxLaps>1 ) {
                    if ( curLap == maxLaps ) {
						g.inform ("Final Lap!");
					} else {
						g.inform("Lap " + curLap+" of "+maxLaps);
					}
				}

            }
        }
		
		/// <summary>
		/// Stops the engine. The client switches the game to FinishRace. A race bot reports its
		/// finish through netcar once, guarded by botIsFinished.
		/// </summary>
		public void finishLine() {
            print("finishLine()");

			turnOffEngine();

            if ( player.isClient ) {

                StartCoroutine(g.setGameState(GameState.FinishRace));

                if ( Game.isSinglePlayer ) {
					// only save client xp now for single player, otherwise
					// wait until host decides overall race rankings
					g.saveClientXP();
				}
                else {
					MonoBehaviour.print("IGNORING saveClientXP() .. is this really what we want to do here??");
				}
			}
			else if( isRaceBot && player.botIsFinished==false ) {
				netcar.rankWonBot(player.photonID);
				player.botIsFinished = true;
			}
		}
		
		
		
		
		
		
		/// <summary>
		/// Moves curPathNum to the point chosen by getPathNum, updates the bot goal point and
		/// counts forward progress toward the half-lap rule.
		/// </summary>
		public void updatePathPos() {

			if(Game.s.paths==null) return;
			
			int maxPathPoints = Paths.s.points.Count;

            int newPathNum = getPathNum();

            if ( newPathNum != curPathNum ) {

				// The goal is the current point plus the bot look-ahead. For example, 100 points,
				// current 95 and look-ahead 10 give 105, which wraps to 5 in multi-lap races or
				// clamps to 99 otherwise.
				goalPathNum = curPathNum + GameManagerRace.s.numBotLookAheadPathPoints;
				if (goalPathNum >= maxPathPoints) {
                    if ( GameManagerRace.s.totalLaps > 1) {
                        goalPathNum -= maxPathPoints;
                    } else {
                        goalPathNum = maxPathPoints-1;
                    }
				}
				
				// Only forward moves add to the lap count, so moving back and forth between points
				// does not count twice.
				if (newPathNum > curPathNum) {
					cPathsMetCurLap += newPathNum - curPathNum;
				}

			}

			curPathNum = newPathNum;
		}
		
		/// <summary>
		/// Picks the path point the car is nearest in sequence. It normally moves at most one point
		/// per call, forward when the next point is closer and back when the previous point is
		/// closer.
		/// </summary>
		private int getPathNum(){

            if ( dbMode ) {
                return 0;
            }


            int newPathPoint = curPathNum;
			
			// Use checkPoint only if next checkPoint left > current checkPoint left
			if( newPathPoint + 1 < Paths.s.points.Count ) {
                if ( insideAllowCutting ) {
                    return getClosestNextPointNum(100);
                }
				
				float distToCurPoint = Vector3.Distance(tf.position, Paths.s.points[newPathPoint].position);
				float distToNextPoint = Vector3.Distance(tf.position, Paths.s.points[newPathPoint+1].position);
				
				// A client outside free roam that is farther than Game.maxDistToTrack from its
				// current point goes through wrongWay.
				if( player.isClient && Game.chosenPhase != Game.kPhaseFreeRoam && (distToCurPoint > Game.maxDistToTrack || distToCurPoint > Game.maxDistToTrack ) ) {
					print ("Too Far From Track!  Wrong Way!   distToCurPoint:"+distToCurPoint+"    isPlayer="+player.isClient);
					wrongWay();
				}
				
				float distToPastPoint;
				if( newPathPoint >= 1 ) {
					distToPastPoint = Vector3.Distance(tf.position, Paths.s.points[newPathPoint-1].position);
				} else {
					// A very large distance so that index 0 never steps back.
					distToPastPoint = 999999;
				}
				
				// Move to checkPoint when dist to current point < dist to next point
				if( distToCurPoint > distToNextPoint ) {
					newPathPoint++; // ... so move to NEXT checkpoint now
				} else if (distToCurPoint > distToPastPoint) {
                    newPathPoint--;
                    if ( newPathPoint < 0 ) {
						newPathPoint=0;
                    }
                }
				
			}
			else { // last (newPathPoint vs total)
				// At the last point, multi-lap races wrap to 0. Single-lap races stay at the last
				// point.
				if( GameManagerRace.s.totalLaps>1 ) {
					print("NEW LAP!");
					newPathPoint=0;
				}
			}
			
			return newPathPoint;


		}


        /// <summary>
        /// Scans from curPathNum over up to numAhead points and returns the nearest one. It returns
        /// 0 when the scan range is empty.
        /// </summary>
        int getClosestNextPointNum( int numAhead) {


            float closestDist = 999999f;
			int closestPathNum = 0;


            for (int i=curPathNum; i<Paths.s.points.Count; i++ ) {
				
				float distToPoint = Vector3.Distance(tf.position, Paths.s.points[ i ].position);
				
				if( distToPoint < closestDist ) {
					closestPathNum = i;
					closestDist = distToPoint;
				}
				
				if(--numAhead <= 0) {
					break;
				}
			}

            return closestPathNum;
		}
		
		/// <summary>
		/// Shows the wrong-way message only if it is not already the last message, then applies 100
		/// damage.
		/// </summary>
		void wrongWay() {

			if( player.isClient ) {
				
				string wrongWayMsg = "WRONG WAY!";
				if( g.lastInformMsg != wrongWayMsg ) {
					g.StartCoroutine( g.inform( wrongWayMsg, 0.5f, Color.red, false ) );
				}
			}
			
			addHealth( -100f , InjuryCause.Suicide );

		}
		
		/// <summary>
		/// Remembers throttle for stopFreezeMode, lights the tail lights, stops any turbo with its
		/// sound and effect, and zeroes inputs.
		/// </summary>
		public override void startFreezeMode() {
			base.startFreezeMode();
			
			freezeThrottle = throttle;
			
			if( tailLightL != null ) {
				tailLightL.enabled = true;
				tailLightR.enabled = true;
			}
			
			if( turboActive )
			{
				carSound.stopTurbo();
					
				if( turboFX ) { 
					turboFX.SetActive(false); 
				}

				turboActive = false;
				superTurboActive = false;
			}
			pressingTurbo = false;
			
			
			throttle = 0f;
			steer = 0;


		}
		
		public override void stopFreezeMode() {
			base.stopFreezeMode();

            throttle = freezeThrottle;
        }


        public bool isStuntRolling { get; private set; }

        /// <summary>
        /// False while a roll is being driven by hand. Steering, ground sticking and self-righting
        /// in FixedUpdate wait for it.
        /// </summary>
        public bool reachedRollTorqueGoal { get; private set; }

        /// <summary>
        /// The car's forward direction when the roll began. The finishing phase turns the car back
        /// toward it.
        /// </summary>
        public Vector3 rollForwardDir { get; private set; }


        /// <summary>
        /// Runs each LateUpdate. Once landed since the last roll, a client right-click jumps when
        /// there is no steer or throttle input, or starts a roll stunt when there is.
        /// </summary>
        private void checkRollStatus() {

            timeSinceRoll = Time.time - timePressedRoll;

            if ( hasLandedSinceRoll==false ) {
				hasLandedSinceRoll = ( timeSinceRoll > 1f && wheelsOnGround > 1);
			}

			if( hasLandedSinceRoll == false ) {
				return;
			}
			
			if( hasPlayer && player.isClient && Input.GetMouseButtonDown(1) && player.cFreezeMode==0 ) { 

                if ( steer == 0 && throttle == 0 ) {
                    
                    if( jumpEnabled && player.cFreezeMode==0 && cJumpLock == 0 ) { 
						if( wheelsOnGround > 0 || isFloating ) {
							jump(true);
						}
					}
					
					// ... bored, so don't roll	
				} else {

                    isStuntRolling = true;
                    rollForwardDir = tf.forward;

                    pressingRoll = true;
					hasLandedSinceRoll = false;

                    reachedRollTorqueGoal = false;

                    rolledAngle = 0;

                    timePressedRoll = Time.time;
					
					rollAxis = Vector3.zero;
					rollDir = Vector3.zero;
					rb.angularVelocity = Vector3.zero;

					carSound.jump();
					
					// Steering picks a sideways roll around the forward axis. Throttle then adds a
					// forward or backward part to the impulse, or makes a pure flip when there is
					// no steer.
					if( steer < 0 ) {
						rollAxis = Vector3.forward;
						rollDir = -Vector3.right;
					} else if( steer > 0 ) {
						rollAxis = -Vector3.forward;
						rollDir = Vector3.right;
					}
					
					
					if (throttle < 0) { // === side front flip
						
						if( steer == 0 ) {
							rollAxis = -Vector3.right;
							rollDir = -Vector3.forward;
						} else {
							rollDir += -Vector3.forward;
							rollDir = rollDir.normalized;
						}
						
					} else if (throttle > 0) { // === side back flip
						
						if( steer == 0 ) {
							rollAxis = Vector3.right;
							rollDir = Vector3.forward;
						} else {
							rollDir += Vector3.forward;
							rollDir = rollDir.normalized;
						}
					}

                    // Diagonal rolls get a 15% stronger launch. For example, steer > 0 with
                    // throttle > 0 gives about (0.81, 0, 0.81).
                    if ( steer != 0 ) {
                        rollDir *= 1.15f;
                    }
				}
			}
        }


        void LateUpdate() {
            if ( rollStuntEnabled ) {
                checkRollStatus();
            }
        }


        /// <summary>
        /// The first physics step after a roll starts applies the launch. Later steps turn the body
        /// by hand until 330°, hand over to a torque and then ease the nose back to rollForwardDir.
        /// </summary>
        private void updateRollStunt() {
            if ( player.cFreezeMode == 0 && pressingRoll ) {

                // Local velocity parts whose sign differs from the roll direction are zeroed, so
                // the launch does not fight existing motion. Mathf.Sign treats 0 as positive.
                if ( rollDir.z != 0 ) {
                    Vector3 localVel = tf.InverseTransformDirection(rb.linearVelocity);

                    if ( Mathf.Sign(localVel.z) != Mathf.Sign(rollDir.z) ) {
                        localVel.z = 0;
                    }
                    if ( Mathf.Sign(localVel.x) != Mathf.Sign(rollDir.x) ) {
                        localVel.x = 0;
                    }

                    rb.linearVelocity = tf.TransformDirection(localVel);
                }

                rb.AddRelativeForce(rollDir * rollForceMag, ForceMode.VelocityChange);
                pressingRoll = false;

            } else if ( Time.time > 1f ) {

                if ( reachedRollTorqueGoal == false ) {
                    if ( rolledAngle < 330f ) {
                        rolledAngle += rollTorqueMag;
                        tf.Rotate(rollAxis * rollTorqueMag, Space.Self);
                    } else {
                        rb.AddRelativeTorque(rollAxis * rollTorqueMag, ForceMode.VelocityChange);
                        reachedRollTorqueGoal = true;
                        cFinishRoll = 2f;
                    }
                } else if ( isStuntRolling ) {
                    cFinishRoll -= Time.fixedDeltaTime;

                    // The finishing phase ends after 2 s or once two wheels touch. Until then,
                    // with no steer, each step turns the body part of the way toward the stored
                    // forward direction.
                    if ( cFinishRoll <= 0 || wheelsOnGround >= 2 ) {
                        isStuntRolling = false;
                    } else if ( steer == 0 ) {
                        Quaternion preRot = tf.rotation;
                        tf.LookAt(tf.position + rollForwardDir);
                        Quaternion targetRot = tf.rotation;
                        tf.rotation = Quaternion.Lerp(preRot, targetRot, Time.fixedDeltaTime * finishRollForce);
                    }
                }
            }
        }

		/// <summary>
		/// Tracks air time, then for client drivers reads input and sets brakeInput. It then
		/// decides whether turbo is wanted and spends or refills turbo juice.
		/// </summary>
		protected override void Update() {
			base.Update();
			

            if ( wheelsOnGround == 0 ) {
				airTime += Time.deltaTime;
			} else {
				airTime = 0f;
			}

			
			if( player == null ) return;

			if( readClientInputs == false ) { return; }
			
			// Freeze mode zeroes driving input for every driver type.
			if( player.cFreezeMode > 0 ) {
				steer = 0;
				throttle = 0;
				engineThrottle = 0;
			} else if( player.isClient ) {
                turboDesired = false;

                if ( Input.anyKey ) {
                    player.timeOfLastActivity = Time.time;
                }



                if ( Game.s.isChatFocused ) {
					steer = 0;
					// While chat has focus, jets keep their throttle and other vehicles lose it.
					if(pentityType!=PentityType.Jet) throttle = 0;
					if( pressingJump ) { pressingJump = false; carSound.stopJump(); };
				}

				else {


                    if ( steer != 0 || throttle != 0 ) {
                        timeOfLastManeuver = Time.time;
                    }


                    if ( !isTank ) {
                        brakeInput = 0;
                        
                        // Brakes after 0.25 s of no input below brakeSpeed, or when throttle
                        // points against the current forward or backward motion of more than 1
                        // unit/s.
                        if ( ( Time.time - timeOfLastManeuver ) > 0.25f && (curSpeed < brakeSpeed) ) {
                            brakeInput = 1;
                        }
                        else if ( relativeVelocity.z < -1 && throttle > 0 ) {
                            brakeInput = 1;
                        }
                        else if ( relativeVelocity.z > 1 && throttle < 0 ) {
                            brakeInput = 1;
                        }
                    }


					steer = InputManager.s.GetSteer();
					float targetThrottle = InputManager.s.GetThrottle();
					
					if( pentityType == PentityType.Jet ) {
                        // Jet throttle is a lever. Input changes it by jetThrottleRate per second
                        // within 0..1. For example, rate 0.5 with full input reaches full throttle
                        // from 0 in 2 s.
                        throttle += targetThrottle * jetParams.jetThrottleRate * Time.deltaTime;

                        throttle = Mathf.Clamp01(throttle);
                    } else {
						throttle = targetThrottle;
					}

                    if ( pentityType == PentityType.Car || pentityType == PentityType.Boat ) {
                        if ( InputManager.s.GetJump() && jumpEnabled && player.cFreezeMode == 0 ) {
                            pressingJump = true;
                        }
                        else if ( pressingJump ) {
                            pressingJump = false;
                            carSound.stopJump();
                        }
                    }



                    bool usingTurboJump = false;
                    if ( jumpEnabled && player.cFreezeMode == 0 ) {
                        if( pressingJump && ( pentityType == PentityType.Car || pentityType == PentityType.Boat) ) {
                            
                            // A grounded or floating car with no jump lock jumps if it has juice.
                            // In the air, held jump adds up to maxJumpFrames more pushes, each
                            // costing 2 * burnRate * fixedDeltaTime juice.
                            if ( cJumpLock == 0 && (wheelsOnGround > 0 || isFloating) ) {
                                if ( turboJuice <= 0 ) {
                                    carSound.stopTurbo();
                                    pressingJump = false;
                                }
                                else {
                                    jump(true);
                                    usingTurboJump = true;
                                }
                            } else if ( turboJuice > 0) {
								if( cJumpFrames++ < maxJumpFrames ) {
									// allow multiple jump frames while holding
									jump(false);
									turboJuice -= Time.fixedDeltaTime * turboJuiceBurnRate * 2f;
									if( turboJuice <= 0 ) { carSound.stopTurbo(); }
									usingTurboJump = true;
								}
							}
						}
                    }

                    // The jump effect is only switched when its state differs from whether a turbo
                    // jump happened this frame.
                    if ( jumpTurboFX && mgExtensions.GetActive(jumpTurboFX) != usingTurboJump ) {
                        jumpTurboFX.SetActive(usingTurboJump);
                    }
				}
			}
			
			if(tailLightL != null) {
				// Brake lights show on reverse throttle, on active braking or on auto-brake.
				bool brakeLightsOn = (throttle < 0 || isBraking || brakeInput > 0);
				tailLightL.gameObject.SetActive(brakeLightsOn);
				tailLightR.gameObject.SetActive(brakeLightsOn);
			}

			if( player.isBot == false && turboJuice > 0 && throttleJuiceCost > 0 ) {
				turboJuice -= Time.deltaTime * turboJuiceBurnRate * throttleJuiceCost * Mathf.Abs(throttle);
			}


			if( isAlive && turboEnabled ) {

				// Minions copy their own turbo wish. Client jets want turbo on an auto-turbo
				// runway or with any forward throttle. Other clients use the turbo key.
				if( isMinion ) {
					turboDesired = minion.turboDesired;
				} else if( player.isClient ) {
					
					if( turboEnabled && Game.s.isChatFocused==false ) {
					
						if( pentityType == PentityType.Jet ) {
							if( jetParams.autoTurboOnRunway && jetParams.isOnRunway ) {
								turboDesired = true;
							}
							else if( throttle > 0 ) {
								turboDesired = true;
							}
                        } else if ( InputManager.s.GetTurbo() ) {
                            turboDesired = true;
                        }
					}
					
				} else if( player.isBot ) {

					if( botTurboAlwaysOn ) {
						turboDesired = true;
					} else if( pentityType == PentityType.Jet || wheelsOnGround >= 2 ) {

						// Bots use hysteresis: turbo starts only above 90 juice and then stays on
						// while juice is above 10 and steering is under 0.05. For example, a bot
						// at 50 juice that is not already turbo-ing waits.
						if( turboJuice > 90 || turboDesired ) {
							if( turboJuice > 10 && Mathf.Abs(steer) < 0.05f ) {
								turboDesired = true;
							} else {
								turboDesired = false;
							}
						} else {
							turboDesired = false;
						}
					}
					
				} else { // minion
					turboDesired = muTurboActive;
				}
				
				// Super turbo keeps turbo wanted whatever the driver chose.
				if( superTurboActive ) {
					turboDesired = true;
				}
				
                // START AND STOP TURBO SOUND

                if ( turboDesired && turboDesired != prevTurboState && Time.time - timeOfLastTurboOn < 0.2f ) {
					// reduce forward velocity while just turning on
					rb.linearVelocity *= 0.95f;
				}

				if( turboDesired ) {
					timeOfLastTurboOn = Time.time;
				}

				prevTurboState = turboDesired;

                // While turbo runs, juice drains at burnRate per second, doubled for super turbo,
                // and is clamped at 0. Starting turbo needs more than 20 juice and costs burnRate
                // * startTurboCost at once.
                if ( turboDesired ) {

					// SOUND TURBO ON
					if( turboJuice > 0 ) {
						if( turboActive ) {
							turboJuice -= Time.deltaTime * turboJuiceBurnRate;
							
							if(superTurboActive) {
								turboJuice -= Time.deltaTime * turboJuiceBurnRate;
							}
						}
						
						if( superTurboActive && turboJuice<20) {
							superTurboActive = false;
						}
						
						if( turboJuice < 0 ) {
							turboJuice = 0;
							if(turboActive) carSound.stopTurbo();
						}
					}
					
					// click on trigger and start turbo
					if( turboActive==false && turboJuice>20 ) {
						
						carSound.startTurbo();
						pressingTurbo = true;
						turboActive = true;
						
						turboJuice -= turboJuiceBurnRate * startTurboCost;
						if(turboJuice < 0 ) { turboJuice = 0; }
						
					}
					
					pressingTurbo = true;
				} else {
					if( pressingTurbo && turboActive ) {
						carSound.stopTurbo();
					}
					
					turboActive = false;
					superTurboActive = false;
				}
				
				
				// Juice only refills while turbo is off, at the bot or player rate, capped at 100.
				if( turboActive==false ) {
					if( turboJuice < 100f ) { 
				        if( player.isBot ) {
                            turboJuice += Time.deltaTime * turboJuiceRechargeRateBot;
				        } else {
                            turboJuice += Time.deltaTime * turboJuiceRechargeRate;
				        }
				        if( turboJuice > 100f ) { turboJuice = 100f; }
					}
				}
				
				
				if( turboJuice <= 0) {
					turboActive = false;
					superTurboActive = false;
				}
				
				
				// Non-jets run turbo at full throttle whatever the input.
				if( pentityType!=PentityType.Jet && turboActive ) { throttle = 1f; }
				

				
                if ( turboFX ) {
                    turboFX.SetActive(turboActive);
                }

            }

			if( turboActive ) {
				turboJuicePressedTime += Time.deltaTime;
			} else {
				turboJuicePressedTime = 0f;
			}
		}

		
		/// <summary>
		/// Sets each wheel's brake torque from input. Coasting above 1 unit/s gets a third of
		/// brakeTorque first. Then reversing from rest or steering releases the brakes, auto-brake
		/// applies brakeTorque * brakeInput, and light idle input gets a small holding torque of
		/// 10.
		/// </summary>
		private void Braking() {
            
			
			isBraking = false;
			if( throttle < 0 && relativeVelocity.z >= 0 ) {
				isBraking = true;
			}
			
			float velZ = relativeVelocity.z;
			// True when reverse throttle is held while barely moving or already reversing, so
			// wheels are free to back up.
			bool notMoving = (throttle < 0 && velZ < 0.1f);
            bool gasPedal = (throttle < 0);
			
			for (int i = 0; i < superWheels.Length; i++) {
                WheelCollider w = superWheels[i].wheelCol;
				
				if( Mathf.Abs(velZ) > 1f && throttle == 0 && brakeInput == 0 ) {
					w.brakeTorque = brakeTorque /3; // auto-brake soft stop
					continue;
				}
				if( notMoving  || steer != 0 ) {
					w.brakeTorque = 0f;
				} else if ( brakeInput > 0.1f && !gasPedal ) {
					// let go of arrow and it brakes
					w.brakeTorque = brakeTorque *brakeInput;
				} else if( brakeInput > 0.1f && gasPedal ) {
					w.brakeTorque = 0;
				} else if( throttle < 0.1 && Mathf.Abs(steer) < 0.1f ) {
					w.brakeTorque = 10;
				} else {
					w.brakeTorque = 0f;
				}
				
				
			}
		}
		
		
		
		/// <summary>
		/// Jets also pass the team to their jet parameters, only for "blue" and "red".
		/// </summary>
		public override void assignTeam( string newTeamName ) {
			base.assignTeam(newTeamName);

            if ( pentityType == PentityType.Jet ) {
				if( newTeamName == "blue" ) {
					jetParams.assignTeam(TeamName.Blue);
				} else if ( newTeamName == "red") {
					jetParams.assignTeam(TeamName.Red);
				}
            }				
        }
		
		
		
		/// <summary>
		/// Per physics step: update speed and race progress, brake, snap up if below ground, roll,
		/// stick to ground, then water, jet steering, terrain contact, jump lock, steering, thrust,
		/// turbo, self-righting, sideways grip and landing time, in that order.
		/// </summary>
		void FixedUpdate() { // client needs to use fixed too to set bot target!
			
            base.FixedUpdate();
			
			if( !hasPlayer ) return;
			
			if( player.cFreezeMode > 0 || isAlive == false ) return;
			
			
			
			
			cFramesSinceCol++;
			
			relativeVelocity = tf.InverseTransformDirection(rb.linearVelocity);
			
			curVelMag = relativeVelocity.magnitude;
			curSpeed = curVelMag;
			
			if( curSpeed > recordSpeed ) {
				recordSpeed = curSpeed;
			}
			
            curSpeedFactor = Mathf.Abs( relativeVelocity.z / 50f );
			
			if( !isVehicle ) {
				
				return;
			}


            // Falling faster than 20 or moving faster than 80 while airborne switches to
            // continuous collision detection.
            if ( (rb.linearVelocity.y < -20f || curVelMag > 80f) && wheelsOnGround == 0) {
                rb.collisionDetectionMode = UnityEngine.CollisionDetectionMode.Continuous;
            }
            else {
                rb.collisionDetectionMode = UnityEngine.CollisionDetectionMode.Discrete;
            }

            if ( g.gameState == GameState.Racing ) {
				updatePathPos();
			}

            if (!isTank) {
                Braking();
            }
			
			
			
			bool isJet = ( pentityType == PentityType.Jet );
			
			
			//------------------ ground snap
			// we need to scan ground below other players too 
			
			if( isJet == false ) {
				
				// An airborne non-jet with no ground below a point 2 units above it casts down
				// from 450 units up. If it finds ground more than 2 units above the car, it lifts
				// the car to 2 units above that ground, which recovers cars that fell through the
				// terrain.
				if( wheelsOnGround == 0 ) {
					
					int layerMaskGround = 1 << LayerMask.NameToLayer("Ground");
					
					float groundCheckMaxDist = 500f;

                    if ( Physics.Raycast(new Ray(tf.position + Vector3.up * 2f, Vector3.down ), 10000, layerMaskGround) == false ) {

						if ( Physics.Raycast(new Ray(tf.position + Vector3.up * (groundCheckMaxDist * 0.9f), Vector3.down ), out RaycastHit hit, groundCheckMaxDist, layerMaskGround) ){
                            if ( hit.point.y > tf.position.y + 2 ) {
                                tf.position = tf.position.newY(hit.point.y + 2);
                            }
                        }
                    }
				}
			}
			
			
			if( rollStuntEnabled ) {
				updateRollStunt();
			}

			
			// Client cars not jumping or rolling are pushed down by stickToGroundMag * speed *
			// 0.01 per step when within 3 units of ground and rising. For example, 0.001 at 50
			// units/s adds 0.0005 per step. Jets cast straight down for altitude.
			if( isJumping==false && (stickToGroundMag > 0 || isJet) && player.isClient && reachedRollTorqueGoal ) {

                int layerMaskGround = 1 << LayerMask.NameToLayer("Ground");
                RaycastHit hit;

                float rayDist = 10;
                Vector3 hitRayDir = -tf.up;
				if( isJet ) {
					rayDist = 10000;
					hitRayDir = Vector3.down;
				}
				
                if ( Physics.Raycast(new Ray(tf.position, hitRayDir), out hit, rayDist, layerMaskGround )) {

                    if ( stickToGroundMag > 0 ) {

						if( !isJet || hit.distance <= 10 ) {
							Vector3 fromGround = tf.position - hit.point;
							if( fromGround.sqrMagnitude < (3*3) && relativeVelocity.y > 0  ) {
								rb.AddRelativeForce( ((Vector3.down) * stickToGroundMag) * curVelMag * 0.01f , ForceMode.VelocityChange );
							}
						}
                    }

                    altitude = (tf.position.y - hit.point.y);
                    
                }
				else {
                    // A jet with no ground anywhere below it is taken to be under the terrain and
                    // is destroyed.
                    if ( isJet ) {
                        addHealth(-100f, InjuryCause.Suicide);
                        print("Exploded Underground!");
                    }
                }
			}
			
			
			
			if( player.isClient ) {
				CanvasGame.s.UpdateAltitude(tf.position.y);
			}
			
			
			
			
			if( g.hasPlanet ) {
				underwaterDepth = Game.s.waterY + floatOffsetY - distToPlanet;
			} else {
				underwaterDepth = Game.s.waterY + floatOffsetY - tf.position.y;
			}
			
			
			// Underwater tunnels count as dry, so the car neither floats nor takes water damage
			// there.
			if(insideUnderwaterTunnel || underwaterDepth<=0 ) {
				cOnWater = 0;
				isFloating = false;
			} else {
				cOnWater++;
				
				isFloating = hasFloatTires;
				
				if(cOnWater == 1) {
					// Only the first submerged step checks for a splash, and only when falling
					// faster than 5 in world or planet-local up.
					if( g.hasPlanet == false && rb.linearVelocity.y < -5 || g.hasPlanet && g.planet.tf.InverseTransformVector(rb.linearVelocity).y < -5) {
						carSound.splash();
						if(fx_splash != null) {
                            Instantiate(fx_splash, tf.position, Quaternion.identity);
						}	
					}
				}
				
				
				Vector3 waterVel = rb.linearVelocity;
				waterVel *= waterFrict;
				waterVel.y *= waterFrict;
                try {
                    rb.linearVelocity = waterVel;
                }
                catch {
                    print("OOPS! Physics went bonkers!  Reseting!");
                    rb.linearVelocity = Vector3.zero;
                }
                
                rb.angularVelocity *= waterFrict;


                if ( isAlive && waterDmg > 0 ) {
					
					if( player.isClient || player.isBot ) {

						// Only the client's own car and bots take drowning damage here, and
						// reaching 0 health self-destructs with "Drowned!".
						addHealth( -waterDmg * (curVelMag+2) * Time.fixedDeltaTime, InjuryCause.Suicide );
						
						if( health <= 0 ) {
							player.selfDestruct("Drowned!");
						}

                    }
				}
				
			}
			
			if( isFloating && cOnWater>0 ) {
				
				// Boat thrust uses the forward direction with y cleared, times throttle *
				// throttleCoef * mass * 30, so pitching does not lift or sink the boat.
				rb.AddForce( (tf.forward.ClampY0()) * throttle * throttleCoef * rb.mass * 30 );
				
				if ( underwaterDepth > 0 ) {
					rb.linearVelocity = rb.linearVelocity.newY(rb.linearVelocity.y * waterDampY);

					tf.Rotate( -Vector3.right * relativeVelocity.magnitude * waterBankingX );
                    tf.Rotate(-Vector3.forward * relativeVelocity.ClampY0().magnitude * rb.angularVelocity.y * waterBankingZ );

					// underwater spring
					rb.AddForce( localPlanetUp * underwaterDepth * rb.mass * 40f );
					
					
					Quaternion curRot =tf.rotation;
					Vector3 lookAtPos = tf.position + tf.forward;
					lookAtPos.y = tf.position.y;

					tf.LookAt( lookAtPos, localPlanetUp);

					tf.rotation = Quaternion.Slerp(curRot, tf.rotation, waterUprightSpringCoef);

					
					// depth angular damp
					float preYspeed = rb.angularVelocity.y;
					// Damps pitch and roll by depth while keeping yaw, so boats still turn under
					// water.
					rb.angularVelocity *= (1f - Mathf.Clamp01(underwaterDepth * waterDepthAngDamp) );
					rb.angularVelocity = rb.angularVelocity.newY(preYspeed);
				}
			}


            if ( isInLake ) {
                cOnWater++;
            }


            if ( scaleWithDist && player.isClient == false ) {
                float newScale = GameData.s.settings.getWarpedScale(distToCam, overrideScaleWithDistCoef, overrideScaleWithDistMaxCoef );

                tf.localScale = new Vector3(newScale, newScale, newScale);
            }


            // Jets compute lift and drag, then handle runway state and steer the nose toward the
            // mouse point or the bot target.
            if ( isJet && isAlive ) {
				
				calculateJetForces();
				
				
				if( player.isClient ) {

                    if ( jetParams.isOnRunway ) {
                        throttle = 1;
                        jetParams.timeSinceRunway = 0;
                        jetParams.exitRunwayRot = tf.localRotation;

                        // MUST CHECK HERE! STILL IN FREEZE MODE!
                        if ( Vector3.Distance(tf.position, jetParams.aircraftCarrier.transform.position) > 1300 ) {
							jetParams.isOnRunway = false;
							print("WARNING: Player is faraway from its runway, yet still thinks we are on runway! (FIXING)");
						}
						
                    } else {
                        jetParams.timeSinceRunway += Time.fixedDeltaTime;

                        float timeToLerpUpEngine = 1.2f;
                        if ( jetParams.timeSinceRunway < timeToLerpUpEngine ) {
                            // For 1.2 s after leaving the runway, rotation and vertical speed are
                            // blended in from the runway pose. For example, at 0.6 s vertical
                            // speed is half its value.
                            tf.localRotation = Quaternion.Lerp(jetParams.exitRunwayRot, tf.localRotation, jetParams.timeSinceRunway / timeToLerpUpEngine);

                            rb.linearVelocity = new Vector3(rb.linearVelocity.x, Mathf.Lerp(0, rb.linearVelocity.y, jetParams.timeSinceRunway / timeToLerpUpEngine), rb.linearVelocity.z);
                        }
                    }
				}
					
				if( player.isClient || player.isBot ) {
					
					Vector3 targetPoint;
					
					Ray ray = new Ray(tf.position, tf.forward);
					Vector2 mMousePos = Input.mousePosition;
					Vector2 mousePosOffset = Vector2.zero;

					float mousePosXcoef=0f;
					float mousePosYcoef=0f;
					
					if( player.isClient ) {
						
						if( jetParams.isOnRunway ) {
							mMousePos = new Vector2(Screen.width/2f, (Screen.height*0.6f) );
						} else if( PauseMenuPanel.s.isVisible ) {
							mMousePos = new Vector2(Screen.width/2f, Screen.height/2f);
						}
						
						// Mouse position is mapped to -0.5..0.5 of the screen and scaled to a 960
						// by 540 offset. For example, a mouse at 75% width gives 240.
						mousePosXcoef = (Mathf.Clamp(mMousePos.x, 0f, Screen.width) / Screen.width) - 0.5f;
						mousePosYcoef = (Mathf.Clamp(mMousePos.y, 0f, Screen.height) / Screen.height) - 0.5f;
						
						if( PauseMenuPanel.s.isVisible ) {
							if( CarCam.s.viewModeCockpit == false ) {
								mousePosYcoef = 0.020f;
							}
						}

                        mousePosOffset.x = 960 * mousePosXcoef;
                        mousePosOffset.y = 540 * mousePosYcoef;
						
						ray = g.cam.ScreenPointToRay(g.screenCenter + mousePosOffset);
						
						targetPoint = ray.GetPoint(1000);

                        
					} else { // is cpu controlled bot on a server
						mousePosOffset = botBrain.getSteerVector();
						// Bots aim at a blend from 100 units ahead toward their target, moved by
						// lerpToBotTargetRate per second.
						targetPoint = Vector3.Lerp(tf.position + tf.forward*100, botBrain.botTargetPos, Time.fixedDeltaTime * botBrain.lerpToBotTargetRate);
					}
					

					Quaternion rotTowardsPoint = Quaternion.LookRotation( targetPoint - tf.position, localPlanetUp );
					
					bank = 0;
					if( wheelsOnGround == 0 ) {
						bank = -mousePosOffset.x * jetParams.mouseSensitivity.x ;
						bank = Mathf.Clamp ( bank, -jetParams.bankingClamp.x, jetParams.bankingClamp.x );
					}
					
					float pitch = Mathf.Clamp ( -mousePosOffset.y * jetParams.mouseSensitivity.y, -jetParams.bankingClamp.y, jetParams.bankingClamp.y );

					rotTowardsPoint.eulerAngles = new Vector3(pitch, rotTowardsPoint.eulerAngles.y, rotTowardsPoint.eulerAngles.z);
					
					float rotSpeed = jetParams.jetRotSpeed;
                    
					if( cOnWater > 0 ) {
                        rotSpeed *= jetParams.underwaterSteerFrict;
                        bank *= jetParams.underwaterSteerFrict;
						rb.linearVelocity *= jetParams.underwaterFrict;
					}
					
					Vector3 flatVelocity = rb.linearVelocity.ClampY0();
					
					float velocityMag = flatVelocity.magnitude;
					if( velocityMag > 0 ) {
						// Higher flat speed slows turning by 0.0001 * rotSpeedToVelCoef per unit,
						// never below 0.2.
						rotSpeed -= velocityMag * (0.0001f * jetParams.rotSpeedToVelCoef);
					}
					
					if( rotSpeed < 0.2f ) { rotSpeed = 0.2f; }
					
                    if ( gun && gun.isPanning ) {
                        if ( CarCam.s.viewModeCockpit ) {
                            tf.Rotate(-mousePosOffset.y * rotSpeed * 0.18f * Time.fixedDeltaTime, 0, 0);
                            tf.Rotate(0, 0, -mousePosOffset.x * rotSpeed * 0.12f * Time.fixedDeltaTime);
                        }
                        else {
                            rotTowardsPoint = new Quaternion(Mathf.Clamp(rotTowardsPoint.x, -0.3f, 0.2f), rotTowardsPoint.y, rotTowardsPoint.z, rotTowardsPoint.w);
                            tf.localRotation = Quaternion.Lerp(tf.rotation, rotTowardsPoint, jetParams.jetRotSpeed * Time.fixedDeltaTime);
                        }
                    } else {
                        tf.localRotation = Quaternion.Lerp(tf.rotation, rotTowardsPoint, rotSpeed * Time.fixedDeltaTime);
                        
                        if ( bank != 0 ) {
                            tf.RotateAround(tf.position, tf.forward, bank * jetParams.jetBankZCoef * rotSpeed);
                            tf.RotateAround(tf.position, tf.right, -Mathf.Abs(bank * jetParams.jetBankXCoef * rotSpeed));
                        }
                    }
                }

				
				
				// The jet branch recounts grounded wheels itself.
				wheelsOnGround = 0;
				foreach( SuperWheel w in superWheels ) {
					if(w.isGrounded) {
						wheelsOnGround++;
					}
				}
			}


            // check surrounding to determine terrain collision
            isOnGround = false;
            touchingTerrain = false;
            int numWheelsGrounded = 0;
			if( superWheels!=null ) {
				foreach( SuperWheel w in superWheels ) {
					if( w.onGround ) {
						isOnGround = true;
                        numWheelsGrounded++;
                    }
					if( w.touchingTerrain ) {
						touchingTerrain = true;
					}
				}
			}


            // The offroad factor is applied once per grounded wheel. For example, 4 wheels with
            // 0.99 scale horizontal speed by 0.99^4 ≈ 0.961 per step.
            if ( isOnGround && g.isSlowerOffroad ) {
                for ( int i = 1; i <= numWheelsGrounded; i++ ) {
                    rb.linearVelocity = new Vector3(rb.linearVelocity.x * g.slowerOffroadCoef, rb.linearVelocity.y, rb.linearVelocity.z * g.slowerOffroadCoef);
				}
			}

            if ( isOnGround ) {
                cFramesTouchingGround++;
            } else {
                cFramesTouchingGround = 0;
            }

			// Fresh terrain contact keeps ground jumps locked for a short while after landing.
			if( touchingTerrain==true && cFramesTouchingGround < minFramesTouchGrndBeforeJump ) {
				// enough time has passed for jump signal to reach server
				cJumpLock = 0.1f;
			}

            if ( cJumpLock > 0 ) {			
				cJumpLock -= Time.fixedDeltaTime;
			}

            if ( cJumpLock <= 0 ) {
				cJumpLock = 0;
				isJumping = false;
			}

			
			
			// MOVE & STEER CAR
			
            if ( reachedRollTorqueGoal ) {
				if( steer != 0 ) {
                    if ( wheelsOnGround > 0 ) {
                        if ( wheelSteeringEnabled ) {

							// Steering on the ground needs some throttle, so input below the
							// minimum is raised to it.
							if( Mathf.Abs(throttle) < minSteerThrottle ) {
								throttle = Mathf.Sign(throttle) * minSteerThrottle;
							}
							
							
							float steerForceVal = steer * rb.mass * steerCoef;
							
							float steerReduc = 1f;
							
							
							if( cOnWater > 0 ) {
								steerReduc *= waterFrict;
							}

							// Faster forward speed weakens steering torque down to 10%. For
							// example, speed 50 with rotSpeedToVelCoef 10 gives 0.95.
							steerReduc -= Mathf.Abs(relativeVelocity.z) * 0.0001f * rotSpeedToVelCoef;
							if ( steerReduc<0.1f ) {
								steerReduc = 0.1f;
							}
							
							rb.AddRelativeTorque(0, steerForceVal * steerReduc ,0 );
						}

                        rb.AddForce(-tf.up * rb.mass * Mathf.Abs(tf.InverseTransformDirection(rb.angularVelocity).y) * xtraDownForceOnSteer);
                    } else {
                        rb.AddRelativeTorque(0,steer * airSteerCoef ,0 , airSteerForceMode );
                    }
                } else {
                    Vector3 localAngularVel = tf.InverseTransformDirection(rb.angularVelocity);
                    localAngularVel.y *= steerDampCoef;
                    rb.angularVelocity = transform.TransformDirection(localAngularVel);
                }
			}

            if ( isJet && applyForces ) {
					
					if( throttle != 0 ) {
						Vector3 jetForceVector = tf.forward * rb.mass * throttle * throttleCoef;
						rb.AddForce( jetForceVector );
					}
				} else {
					// NOT JET

					if( wheelsOnGround > 0 ) {
                        // Throttle against the current direction of travel shrinks engineThrottle
                        // and velocity each step, which acts as a braking turn-around.
                        if ( relativeVelocity.z > 0 && engineThrottle < 0 ) {
                            
                            engineThrottle *= 0.9f;
                            
                            if(applyForces) {
                                rb.linearVelocity *= 0.95f;
                            }
						} else if ( relativeVelocity.z < 0 && engineThrottle > 0 ) {
                            
                            engineThrottle *= 0.9f;
                            
                            if(applyForces) {
                                rb.linearVelocity *= 0.95f;
                            }
						}
					}
					
					engineThrottle += throttle * throttleCoef;
					engineThrottle *= 0.97f;
					
				}

			
			

			
			
			if( turboActive ) {
				
				if( pentityType != PentityType.Jet ) 
				{ 
					engineThrottle += throttle * turboThrottleCoef; 
					
					if(superTurboActive) {
						engineThrottle += throttle * g.superTurboCoef;
					}
				}
				
                if ( isTank || applyForces ) {
					if( wheelsOnGround == 0 ) {
						Vector3 turboForceDir = tf.forward * rb.mass * turboThrottleCoef * airTurboCoef;
                        if( pentityType != PentityType.Jet ) {
                            // Non-jet air turbo scales with remaining juice/50. For example, 100
                            // juice doubles the force and 25 halves it.
                            turboForceDir *= turboJuice / 50f;
						} else {
							turboForceDir *= 1+(Mathf.Clamp(turboJuicePressedTime, 0f, turboJuicePressedTimeCap) * turboJuicePressedBenefit);
						}

                        if ( turboForcePosOffset == Vector3.zero ) {
                            rb.AddForce(turboForceDir);
                        } else {
                            rb.AddForceAtPosition(turboForceDir, centerOfMass.tf.position + turboForcePosOffset);
                        }

                        rb.angularVelocity *= airAngFrictWhileTurbo;

                        if( rb.linearVelocity.y > 0 ) {
                            rb.linearVelocity = rb.linearVelocity.newY(rb.linearVelocity.y * upwardTurboAirFrict);
                        }
					}
				}
			}
			// END CAR INPUT
			

			
			if( pushUprightIfFlipped && reachedRollTorqueGoal ) {
				// On flat worlds, self-righting levels an airborne car by airUprightSpringCoef per
				// step toward its heading, and forward stiffness is set from forward speed clamped
				// to 0..1.
				Quaternion preRot = tf.rotation;


                if ( g.hasPlanet == false ) {
                    if ( wheelsOnGround < 4 ) {
                        if ( wheelsOnGround == 0 ) {

                            Vector3 lookAtPos = tf.position + tf.forward;
                            lookAtPos.y = tf.position.y;

                            tf.LookAt(lookAtPos, localPlanetUp);

                            tf.rotation = Quaternion.Slerp(preRot, tf.rotation, airUprightSpringCoef);
						}
					}
					
					if( maxForwardStiffness > 0 ) {
						float newForwardStiffness = Mathf.Clamp01(maxForwardStiffness - (relativeVelocity.z * forwardStiffnessVelRatio));
						frictCurve.stiffness = newForwardStiffness;
					}
				}
			}
			
			
			
			if( wheelsOnGround > 0 && useSidewaysGrip ) {
				
				Vector3 localVel = tf.InverseTransformVector(rb.linearVelocity);
				float speedSqr = localVel.sqrMagnitude;
				// Grip falls off with speed squared. For example, wheelSlipCoef 1 at speed 2 gives
				// 0.25, so sideways speed keeps 1 - 0.25 * sidewaysGripCoef. At speed 1 or less,
				// or at 0 where the division gives infinity, sideways speed is removed completely.
				float variableGrip = wheelSlipCoef / speedSqr;

				if( variableGrip > 1 ) {
					variableGrip = 1; 
					localVel.x = 0;
				} else {
					localVel.x *= (1f-(variableGrip*sidewaysGripCoef));
				}
				
				rb.linearVelocity = tf.TransformVector(localVel);
			}
			
			// Records landing time when floating begins or when wheels first touch after being
			// airborne.
			if( (isFloating && prevIsFloating==false) || (wheelsOnGround > 0 && prevWheelsOnGround == 0) ) {
				timeOfLastLanding = Time.time;
			}

            prevIsFloating = isFloating;
			prevWheelsOnGround = wheelsOnGround;
		}


        /// <summary>
        /// Jet aerodynamics: velocity is pulled toward the nose, forward speed gives lift, local
        /// drag is applied and a soft height ceiling is enforced. A planet with zero player
        /// friction turns all of it off.
        /// </summary>
        void calculateJetForces() {
            if ( g.hasPlanet && g.planet.playerFrict == 0 ) {
                return;
            }

            if ( player.isClient == false ) {

                if ( jetParams.isOnRunway ) {
                    print(netID + " isOnRunway!");
                }
            }

            if ( jetParams.isOnRunway ) {

                // remove air friction
                rb.linearVelocity = new Vector3(rb.linearVelocity.x, 0, rb.linearVelocity.z) * airFrict;


                return;
            }
            
            
			float angleOfAttack;
			float v;
			Vector3 localVel;
			
			localVel = tf.InverseTransformDirection(rb.linearVelocity);
			
			v = Mathf.Max(0.0f, localVel.z);
			
			if( v > 0 ) {
				
				// The squared dot of nose and velocity direction is the cosine squared, so aligned
				// flight redirects fully and side-slip redirects little. For example, 30° off
				// gives 0.75.
				angleOfAttack = Vector3.Dot(this.transform.forward, rb.linearVelocity.normalized);
				
				angleOfAttack *= angleOfAttack;

                float aeCoef = jetParams.aerodynamicEffect;
                if ( g.hasPlanet ) {
                    aeCoef *= g.planet.playerFrict;
                }
				
				Vector3 newVel = Vector3.Lerp(rb.linearVelocity, this.transform.forward * v, angleOfAttack * v * aeCoef * Time.fixedDeltaTime);
				
				
				rb.linearVelocity = newVel;
			}
			
			
			Vector3 forwardWhenFlat = localVel.z * tf.forward;
			
			// On the ground or in water, forward speed also adds upward lift scaled by
			// groundedLiftCoef, which helps takeoff.
			if( wheelsOnGround > 0 || cOnWater > 0 ) {
				forwardWhenFlat.y += localVel.z * jetParams.groundedLiftCoef;
			}

            if(g.planet != null ) {
                forwardWhenFlat *= g.planet.playerFrict;
            }
            
			rb.AddForce( forwardWhenFlat * jetParams.jetLiftCoef );
			
			
			// air friction >> gradual drag out of nose dives etc.
			Vector3 localVel2 = tf.InverseTransformVector(rb.linearVelocity);
			localVel2.x *= airFrict;
			localVel2.z *= airFrict;
			
			rb.linearVelocity = tf.TransformVector(localVel2);

            if ( GameData.s.settings.jetHeightLimit > 0 && rb.position.y > GameData.s.settings.jetHeightLimit ) {
                // Above the height limit, a downward force of overshoot * mass pulls the jet back.
                // For example, 10 units over pushes with 10 * mass.
                rb.AddForce(-Vector3.up * (rb.position.y - GameData.s.settings.jetHeightLimit) * rb.mass);
			}
		}
	}
}
