/*
 * Drives a player vehicle in two passes. Update turns local keyboard input, or bot and networked
 * turbo flags, into steer, throttle, jump and turbo state, and it spends or recharges turboJuice.
 * FixedUpdate then consumes that state to apply jump impulses, water buoyancy and drowning damage,
 * ground counting, offroad slowing, steering torque, the engine throttle accumulator, upright
 * correction and sideways grip to the Rigidbody. FixedUpdate can overwrite throttle, and for
 * non-client players, whom Update never reassigns, that value carries forward. Awake needs a
 * PlayerEntity on the same object, because the transform and Rigidbody come from it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Exploder;
using Ceto;

namespace Zalritor
{
    public class mgTank : MonoBehaviour
    {
        public bool isController = true;
        public PentityType carType = PentityType.Car;
        // Configuration
        [SerializeField] MeshRenderer[] colorRenderers = null;    // Array of mesh renderers
        [SerializeField] Material blueMat = null;
        [SerializeField] Material redMat = null;
        public Transform debugDummy;
        [SerializeField] float steerCoef = 90f;
        [SerializeField] float xtraDownForceOnSteer = 4;
        [SerializeField] float minSteerThrottle = 0.1f;
        [SerializeField] float steerDampCoef = 0.9f;
        [SerializeField] float maxAngVel = 8f;
        public float airSteerSpeed = 0.1f;
        public bool canGrabFlag = true;
        public bool canSteerInAir = false;
        public bool hasFloatTires = true;
        public bool isTank = false;
        public bool scaleWithDist = false;
        public float scaleWithDistCoef = 4f;
        public float scaleWithDistMax = 2f;
        [HideInInspector] public float wheelGraphicPosLerpCoef = 1;
        public float wheelSlipCoef = 100f;
        /// <summary>
        /// Counts physics steps. Starting at 9999 keeps the flip-recovery branch, which needs fewer
        /// than 10, inactive until this is lowered.
        /// </summary>
        int cFramesSinceCol = 9999;
        public float floatOffsetY = 0;
        public float blastObjRndForce = 10f;
        public Collider netSphereCol;
        Vector3 prevWakeSegPos = Vector3.zero;
        public bool turboEnabled = true;
        public float airborneThrottleCoef = 40f;
        /// <summary>
        /// Fuel shared by turbo and the airborne jump boost. Turbo only starts above 20, burns
        /// juice until it reaches 0, and the juice recharges while turbo is off.
        /// </summary>
        [HideInInspector] public float turboJuice = 100f;
        public float groundFrict = 0.97f;
        public float waterFrict = 0.93f;
        public float airFrict = 0.99f;
        public float uprightSpringCoef = 30f;
        public bool jumpEnabled = true;
        public float jumpForce = 1;
        public int maxJumpFrames = 10;
        public float waterDmg = 30;
        public float colliderDamageCoef = 0.01f;
        GameObject exploderObj = null;
        Vector3 exploderObjLocalPos;
        ExploderObject exploder;
        Quaternion exploderMeshOrientation;
        Vector3 exploderOrigWorldScale = Vector3.one;
        [HideInInspector] public float bank;
        [HideInInspector] public BuoyantStructure buoyStruct;
        public AnimationCurve wheelSlipCurve;
        Vector2 addMouseOffsetPan = Vector2.zero;
        [HideInInspector] public bool isUniCar = false;
        // External state
        [HideInInspector] public bool dbMode = false;
        [HideInInspector] public bool insideLoop = false;
        Transform prevRespawnTF;
        bool pFinished;
        [HideInInspector] public bool dbCar = false;
        [HideInInspector] public float steer = 0f; // Wheel steering (unsmoothed).
        float prevSteerDir; // "reverse" during throttle means you follow where you just steered, not the direction you're trying to steer
        [HideInInspector] public float throttle = 0f; // Main throttle value (-1..1)
        [HideInInspector] public bool isBraking = false;
        [HideInInspector] public bool isOffroad = false;
        SkinnedMeshRenderer colorSkinnedRenderer = null;
        public GameObject fx_splash;          // hitting the water
        public GameObject fx_spark;           // hitting something
        public GameObject fx_grass;           // driving on grass
        public GameObject fx_explode;         // explosion effect
        public int maxPassengers = 1;
        public GameObject[] blastObjs;
        GameObject antennae;
        GameObject wakeSprayL;
        GameObject wakeSprayR;
        GameObject wakeSprayLB;
        GameObject wakeSprayRB;
        Light tailLightL;
        Light tailLightR;
        public bool botTurboAlwaysOn;
        GameObject turboFX;
        public GameObject jumpTurboFX;
        [HideInInspector] public bool pressingTurbo;
        [HideInInspector] public bool turboActive;
        [HideInInspector] public bool superTurboActive;
        [HideInInspector] public bool muTurboActive;
        [HideInInspector] public float curSpeedFactor;
        [HideInInspector] public float curSpeed;
        [HideInInspector] public float recordSpeed;
        float[] engineForceValues;
        float[] gearSpeeds;
        int currentGear;
        [HideInInspector] public Vector3 relativeVelocity;
        [HideInInspector] public CarSound carSound;
        GameObject[] wheels;
        WheelCollider[] wheelCols;
        SuperWheel[] superWheels;
        [HideInInspector] public int wheelsOnGround;
        [HideInInspector] public int cOnWater = 0;
        [HideInInspector] public bool isFloating = false;
        [HideInInspector] public bool isInLake = false;
        [HideInInspector] public float underwaterDepth = 0;
        /// <summary>
        /// Set to 10 by a ground jump and counted down once per physics step; no jump of either
        /// kind happens until it is 0.
        /// </summary>
        int cJumpLock;
        /// <summary>
        /// Leaky accumulator of throttle. Its magnitude decides whether the grounded car brakes to
        /// a stop.
        /// </summary>
        [HideInInspector] public float engineThrottle;
        /// <summary>
        /// Set whenever a player is inserted: true only for the local client or a bot, so upright
        /// correction runs only for those vehicles.
        /// </summary>
        bool pushUprightIfFlipped;
        bool pressingJump;
        /// <summary>
        /// Airborne boost steps since the last ground jump, compared with maxJumpFrames.
        /// </summary>
        [HideInInspector] public int cJumpFrames;
        // Local members
        AudioSource snd;
        AudioSource sndBoost;
        Game g;
        public bool isRaceBot;
        [HideInInspector] public int rankWon;
        [HideInInspector] public double rankWonElapsedTime;
        [HideInInspector] public bool useRayCol;
        [HideInInspector] public NetCar netcar;
        bool insideAllowCutting;
        [HideInInspector] public Transform inGravZone;
        public GameObject wakeSeg;
        bool hasWakeSpray;
        int shiftFPS;
        bool turboDesired;
        Transform tf;
        Rigidbody rb;
        PlayerEntity pentity;
        protected float freezeThrottle;
        [HideInInspector] public bool isEscapeVehicle;
        public List<Player> passengers;
        public Transform passengerHoldZone;
        public GameObject pasZoneExplodeOnEntry;

        float emptyMass;

        void Awake()
        {
            g = Game.s;
            pentity = GetComponent<PlayerEntity>();
            tf = pentity.tf;
            rb = pentity.rb;
            carSound = GetComponent<CarSound>();
            wheelCols = GetComponentsInChildren<WheelCollider>();
            superWheels = GetComponentsInChildren<SuperWheel>();
            buoyStruct = GetComponentInChildren<BuoyantStructure>();
            pentity.OnPlayerInserted.AddListener(() => pushUprightIfFlipped = pentity.player.isClient || pentity.player.isBot);
        }

        /// <summary>
        /// Pushes along the vehicle's up axis with jumpForce * mass * 100, or 30 times that from
        /// the ground. Example: jumpForce 1 and mass 1000 give 3,000,000 from the ground and
        /// 100,000 for each airborne boost step. A ground jump also clears angular velocity, so the
        /// car leaves without spinning, and it restarts the boost counter and locks jumping for 10
        /// steps.
        /// </summary>
        void jump(bool fromGround)
        {
            var force = 100;
            if (fromGround)
            {
                force *= 30;
                cJumpFrames = 0;
                carSound?.jump();
                rb.angularVelocity = new Vector3(0, 0, 0);
                cJumpLock = 10;
            }
            rb.AddForce(tf.up * jumpForce * rb.mass * force);
        }

        protected void Update()
        {
            var player = pentity.player;
            
            if (player == null) return;
            // Frozen players get zeroed inputs here, and FixedUpdate returns early while they are
            // frozen.
            if (player.cFreezeMode > 0)
            {
                steer = 0f;
                throttle = 0f;
                engineThrottle = 0f;
            }
            else
            {
                if (player.isClient)
                {
                    // Only the local client clears the turbo request each frame; shift may set it
                    // again further down.
                    turboDesired = false;
                    
                    if (Input.anyKey)
                    {
                        player.timeOfLastActivity = Time.time;
                    }
                    
                    if (Game.s.isChatFocused)
                    {
                        steer = 0;
                        throttle = 0;
                        if (pressingJump)
                        {
                            pressingJump = false;
                            carSound?.stopJump();
                        }
                    }
                    else
                    {
                        // Q overrides the horizontal axis with full left steer.
                        if (Input.GetKey(KeyCode.Q))
                        {
                            steer = -1f;
                        }
                        else
                        {
                            steer = Input.GetAxisRaw("Horizontal");
                        }

                        var t = Input.GetAxisRaw("Vertical");

                        // Z gives full forward throttle only while the vertical axis reads 0, so a
                        // held reverse key wins.
                        if (t == 0 && Input.GetKey(KeyCode.Z))
                        {
                            t = 1;
                        }
                        
                        throttle = t;
                        
                        // Jump input is read only for cars. Releasing space also stops the jump
                        // sound.
                        if (carType == PentityType.Car)
                        {
                            if (Input.GetKey(KeyCode.Space) && jumpEnabled && player.cFreezeMode == 0)
                            {
                                pressingJump = true;
                            }
                            else
                            {
                                pressingJump = false;
                                carSound?.stopJump();
                            }
                        }
                    }
                }
            }

            if (tailLightL != null)
            {
                // Tail lights show on reverse input or while braking; isBraking is set by
                // FixedUpdate. The right light copies the left light's state.
                tailLightL.gameObject.SetActive((throttle < 0 || isBraking));
                tailLightR.gameObject.SetActive(tailLightL.gameObject.GetActive());
            }

            if (pentity.isAlive)
            {
                if (turboEnabled)
                {
                    if (player.isClient)
                    {
                        if (turboEnabled && !Game.s.isChatFocused)
                        {
                            if (Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift))
                            {
                                turboDesired = true;
                            }
                        }
                    }
                    else if (Game.isSinglePlayer)
                    {
                        // In single player, non-client players use turbo only if they are bots
                        // with botTurboAlwaysOn. In multiplayer the networked muTurboActive flag
                        // decides.
                        turboDesired = player.isBot && botTurboAlwaysOn;
                    }
                    else
                    {
                        turboDesired = muTurboActive;
                    }

                    if (superTurboActive)
                    {
                        turboDesired = true;
                    }
                    
                    if (turboDesired)
                    {
                        if (turboJuice > 0)
                        {
                            if (turboActive)
                            {
                                // Juice burns only while turbo is already active, and super turbo
                                // burns it twice as fast. Example: a burn rate of 10 over one
                                // second takes 10 juice, or 20 under super turbo.
                                turboJuice -= Time.deltaTime * pentity.turboJuiceBurnRate;
                                if (superTurboActive)
                                {
                                    turboJuice -= Time.deltaTime * pentity.turboJuiceBurnRate;
                                }
                            }

                            // Super turbo ends once juice falls below 20, but ordinary turbo keeps
                            // running.
                            if (superTurboActive && turboJuice < 20)
                            {
                                superTurboActive = false;
                            }

                            if (turboJuice < 0)
                            {
                                turboJuice = 0;
                                if (turboActive)
                                {
                                    carSound?.stopTurbo();
                                }
                            }
                        }

                        // Starting needs more than 20 juice, while stopping happens at 0 or on
                        // release. After stopping, turbo cannot restart until juice refills past
                        // 20.
                        if (!turboActive && turboJuice > 20)
                        {
                            carSound?.startTurbo();
                            pressingTurbo = true;
                            turboActive = true;
                        }

                        pressingTurbo = true;
                    }
                    else
                    {
                        if (pressingTurbo && turboActive)
                        {
                            carSound?.stopTurbo();
                        }
                        turboActive = false;
                        superTurboActive = false;
                    }

                    // Recharges only while turbo is off. The check runs before the addition, so
                    // juice can end slightly above 100.
                    if (!turboActive && turboJuice < 100)
                    {
                        turboJuice += Time.deltaTime * pentity.turboJuiceRechargeRate;
                    }

                    if (turboJuice <= 0) 
                    {
                        turboActive = false;
                        superTurboActive = false;
                    }

                    if (turboActive)
                    {
                        // Active turbo forces full forward throttle, overriding reverse or brake
                        // input for this frame.
                        throttle = 1;
                    }
                    if (turboFX) 
                    {
                        turboFX.SetActive(turboActive); 
                    }
                }
            }
        }

        /// <summary>
        /// Runs only for a living, unfrozen vehicle that has a player. Each block below writes to
        /// the Rigidbody in turn, so later blocks see velocities that earlier blocks have already
        /// changed.
        /// </summary>
        void FixedUpdate()
        {
            var player = pentity.player;
            if (player == null) return;
            if (player.cFreezeMode > 0) return;
            if (!pentity.isAlive) return;

            cFramesSinceCol += 1;
            // Velocity in the vehicle's own axes: z is forward, x is sideways and y is up.
            relativeVelocity = tf.InverseTransformDirection(rb.linearVelocity);
            curSpeed = new Vector3(relativeVelocity.x, 0f, relativeVelocity.z).magnitude;
            if (curSpeed > recordSpeed)
            {
                recordSpeed = curSpeed;
            }
            // Example: 25 units per second forward or backward gives a factor of 0.5.
            curSpeedFactor = Mathf.Abs(relativeVelocity.z / 50f);

            isBraking = false;
            
            // Reverse input while moving forward or at rest counts as braking. Reverse input while
            // already rolling backwards counts as driving.
            if ((throttle < 0) && (relativeVelocity.z >= 0))
            {
                isBraking = true;
            }

            bool jumping = false;
            if (jumpEnabled && player.cFreezeMode == 0 && pressingJump && carType == PentityType.Car) 
            {
                if (cJumpLock == 0)
                {
                    // Floating counts as ground, so a floating car can jump off the water.
                    if ((wheelsOnGround > 0) || (isFloating))
                    {
                        jump(true);
                        jumping = true;
                    }
                    else 
                    {
                        // use your juice to stay jumping a bit
                        if (turboJuice > 0)
                        {
                            // Boosting runs for steps 0 through maxJumpFrames, which is
                            // maxJumpFrames + 1 steps per airborne stretch, and burns juice at
                            // twice the turbo rate. Example: a ground jump sets cJumpLock to 10;
                            // the decrement below brings it to 0 ten steps later, and boosting
                            // begins then if jump is still held in the air.
                            if (cJumpFrames <= maxJumpFrames)
                            {
                                jump(false);
                                turboJuice -= Time.deltaTime * pentity.turboJuiceBurnRate * 2;
                                jumping = true;
                            }
                            cJumpFrames += 1;
                        }
                    }
                }
            }

            if (jumpTurboFX && jumpTurboFX.GetActive() != jumping)
            {
                jumpTurboFX.SetActive(jumping);
            }

            // Holding the right mouse button while airborne turns the vehicle toward a point 1000
            // units along the camera ray, moving airSteerSpeed of the way on each step.
            if (player.isClient && canSteerInAir && (wheelsOnGround == 0) && Input.GetMouseButton(1))
            {
                var oldRot = tf.localRotation;
                var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
                Vector3 point = ray.GetPoint(1000);
                tf.LookAt(point); // Rotate to face the point
                tf.localRotation = Quaternion.Lerp(oldRot, tf.localRotation, airSteerSpeed);
            }

            if (g.hasPlanet)
            {
                // Positive depth means below the water level raised by floatOffsetY. On a planet,
                // waterY is compared with the distance from the planet instead of the height.
                underwaterDepth = (Game.s.waterY + floatOffsetY) - pentity.distToPlanet;
            }
            else
            {
                underwaterDepth = (Game.s.waterY + floatOffsetY) - tf.position.y;
            }
            
            if (buoyStruct != null)
            {
                // A buoyant structure replaces the height test: in water it forces depth to 1,
                // otherwise the water counter restarts.
                if (buoyStruct.isInWater)
                {
                    underwaterDepth = 1f;
                }
                else
                {
                    cOnWater = 0;
                }
            }

            if (underwaterDepth > 0)
            {
                cOnWater += 1;
                isFloating = (hasFloatTires);
                // Splashes only on the first step in water, and only when falling faster than 10
                // units per second, measured in the planet's frame on planets.
                if (cOnWater == 1)
                {
                    if ((!g.hasPlanet && rb.linearVelocity.y < -10) || (g.hasPlanet && g.planet.tf.InverseTransformVector(rb.linearVelocity).y < -10))
                    {
                        carSound?.splash();
                        if (fx_splash) Instantiate(fx_splash, tf.position, Quaternion.identity);
                    }
                }
                // Without a buoyant structure, water drag is applied here.
                if (buoyStruct == null)
                {
                    rb.linearVelocity *= waterFrict;
                    rb.angularVelocity *= waterFrict;
                }
                // Drowning damage is applied only for the local client or a bot. Example: waterDmg
                // 30 at speed 0 removes 60 health per second, and faster movement drains more.
                if ((pentity.isAlive) && (waterDmg > 0) && (player.isClient || player.isBot))
                {
                    pentity.addHealth(-waterDmg * (pentity.curVelMag + 2) * Time.deltaTime, PlayerEntity.InjuryCause.Suicide);
                    if (pentity.health <= 0) player.selfDestruct("Drowned!");
                }
            }
            else
            {
                cOnWater = 0;
                isFloating = false;
            }

            // Floating vehicles get throttle thrust plus a lift along the local planet up that
            // grows with depth, with extra damping so they surface slowly.
            if (isFloating && (cOnWater > 0))
            {
                rb.AddForce(tf.forward * throttle * pentity.throttleCoef * rb.mass * 30);
                rb.linearVelocity *= 0.98f; // air fric
                if (underwaterDepth > 0)
                {
                    rb.AddForce(pentity.localPlanetUp * (underwaterDepth * rb.mass * 40));
                    rb.linearVelocity *= 0.97f; // take longer to surface
                    rb.angularVelocity *= 0.98f; // water fric
                }
            }

            // Being in a lake raises the water counter after the water test, so the steering
            // slowdown and the wake segments treat the lake as water.
            if (isInLake) cOnWater += 1;

            if (!pentity.optimized && wakeSeg != null)
            {
                updateBoatGraphics(relativeVelocity);
            }

            // Non-client vehicles grow with camera distance. Example: distance 5000 with coef 4
            // gives 1 + 2 = 3, which is clamped to a scaleWithDistMax of 2.
            if (scaleWithDist && !player.isClient)
            {
                var dist = pentity.distToCam * 0.0001f * scaleWithDistCoef;
                var size = Mathf.Clamp(1 + dist, 1f, scaleWithDistMax);
                tf.localScale = new Vector3(size, size, size);
            }

            wheelsOnGround = 0;

            isOffroad = false;
            // The grounded count comes from SuperWheel ray contact when useRayCol is set, and from
            // the WheelColliders otherwise.
            if (useRayCol)
            {
                foreach (var w in superWheels)
                {
                    if (w.isGrounded)
                    {
                        wheelsOnGround += 1;
                    }
                }
            }
            else if (wheelCols != null)
            {
                foreach (var w in wheelCols)
                {
                    if (w.isGrounded)
                    {
                        wheelsOnGround += 1;
                    }
                }
            }
            var numOffroad = 0;
            if (superWheels != null)
            {
                foreach (var w in superWheels)
                {
                    if (w.onGround)
                    {
                        isOffroad = true;
                        ++numOffroad;
                    }
                }
            }
            if (isOffroad && g.isSlowerOffroad)
            {
                // Horizontal world velocity is scaled once per offroad wheel, so the slowdown
                // compounds: a coef of 0.99 with four wheels gives about 0.961 per step. Vertical
                // velocity is left alone.
                for (int i = 1; i <= numOffroad; ++i)
                {
                    rb.linearVelocity = new Vector3(rb.linearVelocity.x * g.slowerOffroadCoef, rb.linearVelocity.y, rb.linearVelocity.z *  g.slowerOffroadCoef);
                }
            }
            if (cJumpLock > 0) cJumpLock -= 1;

            if (steer != 0)
            {
                float reverse = 1f; // Wheels steer the opposite(?) way depending on throttle
                // reverse ends at -1 only when throttle is negative, which mirrors the torque
                // while backing up. prevSteerDir keeps the last nonzero steer.
                if (throttle == 0 && Mathf.Sign(prevSteerDir) == Mathf.Sign(steer)) 
                {
                    // reverse stays 1
                }
                else if (throttle >= 0) 
                {
                    reverse = 1f;
                }
                else if (throttle < 0) 
                {
                    reverse = -1f;
                }
                prevSteerDir = steer;

                if (wheelsOnGround > 0)
                {
                    // Grounded steering keeps throttle at least minSteerThrottle in size.
                    // Mathf.Sign(0) is 1, so steering from rest with no throttle makes throttle
                    // 0.1 forward, which also feeds engineThrottle below.
                    if (Mathf.Abs(throttle) < minSteerThrottle)
                    {
                        throttle = Mathf.Sign(throttle) * minSteerThrottle;
                    }
                    var tq = steer * reverse * rb.mass * steerCoef;
                    var slow = 1f;
                    if (cOnWater > 0) slow *= waterFrict;
                    // Torque shrinks with forward speed and on water, with a floor of 0.1.
                    // Example: speed 50 and rotSpeedToVelCoef 1 give 1 - 0.005 = 0.995.
                    slow -= Mathf.Abs(relativeVelocity.z) * 0.0001f * pentity.rotSpeedToVelCoef;
                    if (slow < 0.1f) slow = 0.1f;
                    rb.AddRelativeTorque(0, tq * slow, 0);
                }
                else 
                {
                    // Airborne steering uses 40% of the ground torque, without the speed scaling.
                    rb.AddRelativeTorque(0, steer * reverse * rb.mass * steerCoef * 0.4f, 0);
                }
                // Extra downforce grows with the yaw rate while turning.
                rb.AddForce(-tf.up * rb.mass * Mathf.Abs(tf.InverseTransformVector(rb.angularVelocity).y) * xtraDownForceOnSteer);
            }
            else
            {
                // Without steer input, the world-space yaw rate is damped by steerDampCoef on each
                // step.
                var angVel = rb.angularVelocity;
                angVel.y *= steerDampCoef;
                rb.angularVelocity = angVel;
            }

            engineThrottle += throttle * pentity.throttleCoef;
            // Decays 3% per step, so constant input a settles where e = (e + a) * 0.97, which
            // gives e = 0.97a / 0.03, about 32a. Turbo terms are added after the decay.
            engineThrottle *= 0.97f;
            if (turboActive)
            {
                engineThrottle += throttle * pentity.turboThrottleCoef;
                if (superTurboActive)
                {
                    engineThrottle += throttle * g.superTurboCoef;
                }
                if (wheelsOnGround == 0)
                {
                    // Airborne turbo adds a direct forward push scaled by airborneThrottleCoef.
                    var boostPush = tf.forward * rb.mass * pentity.turboThrottleCoef * airborneThrottleCoef;
                    rb.AddForce(boostPush); // Air is thinner, must give more steroids
                }
            }

            if (pushUprightIfFlipped)
            {
                // Airborne: the vehicle turns to face a point one unit ahead at its current height
                // (on a planet, at its current distance from it), using the planet up. It then
                // keeps only uprightSpringCoef * 0.002 of that turn, which is 0.06 per step with
                // the default 30.
                if (wheelsOnGround == 0)
                {
                    var prevTfRot = tf.rotation;
                    Vector3 wPointToLookAt;
                    
                    if (g.hasPlanet)
                    {
                        wPointToLookAt = g.planet.tf.InverseTransformPoint(tf.position + tf.forward);
                        wPointToLookAt = wPointToLookAt.normalized * pentity.distToPlanet;
                    }
                    else
                    {
                        wPointToLookAt = tf.position + tf.forward;
                        wPointToLookAt.y = tf.position.y;
                    }
                    
                    tf.LookAt(wPointToLookAt, pentity.localPlanetUp);

                    tf.rotation = Quaternion.Slerp(prevTfRot, tf.rotation, uprightSpringCoef * 0.002f);
                }
                else 
                {
                    if (!g.hasPlanet)
                    {
                        // Both are about 0 when level: x grows with nose pitch and z with side
                        // roll.
                        float x = tf.forward.y; // elevation
                        float z = -tf.right.y; // turning tilt
                        var angles = tf.localEulerAngles;

                        // Shortly after a collision, with roll between 80 and 280 degrees, the car
                        // gets spin whose sign depends on whether roll is past 180. At least 10 *
                        // 4 = 40 is added, scaled by the roll, plus an upward push.
                        if ((cFramesSinceCol < 10) && (angles.z > 80) && (angles.z < 280))
                        {
                            float angularVel = rb.angularVelocity.magnitude;
                            if (angularVel < 4) angularVel = 4;
                            float addSpin = tf.InverseTransformVector(rb.angularVelocity).z;
                            if (angles.z >= 180)
                            {
                                addSpin += 10 * angularVel;
                            }
                            else
                            {
                                addSpin -= 10 * angularVel;
                            }
                            rb.AddRelativeTorque(new Vector3(0f, 0f, (addSpin * Mathf.Abs(z) * rb.mass * 1700)));
                            rb.AddForce((tf.up * rb.mass * 100));
                        }
                        else
                        {
                            var upCoef = 1.2f;
                            // Otherwise a spring torque levels pitch and roll. With four or more
                            // grounded wheels the spring drops from 1.2 to 0.24 of
                            // uprightSpringCoef.
                            if (wheelsOnGround <= 0 || wheelsOnGround >= 4)
                            {
                                upCoef *= 0.2f;
                            }
                            
                            {
                                rb.AddRelativeTorque(new Vector3(x * rb.mass * uprightSpringCoef * upCoef, 0f, z * rb.mass * uprightSpringCoef * upCoef));
                            }
                        }
                    }
                }
            }

            if (isController)
            {
                if (wheelsOnGround > 0)
                {
                    Vector3 localVelocity = tf.InverseTransformVector(rb.linearVelocity);
                    // Little engine input and no steer count as braking. Below 2 forward speed and
                    // 3 overall speed, all but vertical local motion is removed; otherwise
                    // velocity drops 15% per step.
                    if (isController && (Mathf.Abs(engineThrottle) < 4) && (steer == 0))
                    {
                        if (Mathf.Abs(localVelocity.z) < 2 && (pentity.curVelMag < 3))
                        {
                            rb.linearVelocity = tf.TransformDirection(new Vector3(0f, localVelocity.y, 0f));
                        }
                        else { rb.linearVelocity *= 0.85f; }
                        isBraking = true;
                    }
                    else
                    {
                        // Sideways grip comes from wheelSlipCoef divided by squared speed.
                        // Example: a coef of 100 removes all sideways motion below speed 10, and
                        // also at speed 0, where the division gives infinity. At speed 20, lat is
                        // 0.25, and sideways speed keeps 1 - wheelSlipCurve(0.25) of itself.
                        var lat = wheelSlipCoef / localVelocity.sqrMagnitude;
                        if (lat > 1)
                        {
                            lat = 1;
                            localVelocity.x = 0;
                        }
                        else
                        {
                            lat = wheelSlipCurve.Evaluate(lat);
                            localVelocity.x *= (1f - lat);
                        }
                        localVelocity.z *= groundFrict;
                        rb.linearVelocity = tf.TransformVector(localVelocity);
                    }
                }
                else if (!g.hasPlanet)
                {
                    // Airborne on a flat world, horizontal local motion is scaled by airFrict;
                    // vertical motion is untouched.
                    Vector3 localVelocity = tf.InverseTransformVector(rb.linearVelocity);
                    localVelocity.x *= airFrict;
                    localVelocity.z *= airFrict;
                    rb.linearVelocity = tf.TransformVector(localVelocity);
                }
            }
        }

        /// <summary>
        /// Drops a wake segment on the water, 0.2 above waterY and with only the vehicle's yaw,
        /// each time the vehicle has moved 4 to 6 units on water since the last segment.
        /// </summary>
        void updateBoatGraphics(Vector3 relativeVelocity)
        {
            if (!g.worldHasWater) return;
            // Split wake segs visuals 
            if ((cOnWater > 0) && (Vector3.Distance(prevWakeSegPos, tf.position) > 3 + UnityEngine.Random.Range(1f, 3f)))
            {
                var obj = Instantiate(wakeSeg, tf.position, tf.rotation);
                obj.GetComponent<WakeSeg>().setParent(pentity);
                obj.transform.position = new Vector3(tf.position.x, g.waterY + 0.2f, tf.position.z);
                obj.transform.localEulerAngles = new Vector3(0, tf.localEulerAngles.y, 0f);
                prevWakeSegPos = tf.position;
            }
        }
    }
}
