/*
 * On-foot soldier entity, covering local player camera, vehicle transitions, death and respawn.
 * insertPlayer must run first: it fetches the controller, attaches the camera for the local
 * client, and chooses the client or network gunventory. Update and LateUpdate move the camera
 * holder, resize the body collider and handle aiming and zoom. They share prevCamPos,
 * camInterpolatePos and the first-person flag with setFirstPersonMode and doMouseScroll. explode
 * spawns a ragdoll whose root joint drives the death camera in FixedUpdate, and beginNextRound and
 * revive put the soldier back through one of the spawn methods.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace Zalritor
{
    public class mgSoldier : PlayerEntity
    {
        [Space(10)]
        [Header("Soldier ------------------------------------------")]

        [Header("Gun")]
        public GunventoryContainer gunContainer;
        public weaponselector realWeaponSelector;
        [SerializeField]
        private Gunventory gunventoryClient, gunventoryNet;
        [NonSerialized]
        public GrenadeThrower grenadeThrower;

        [Header("Animation")]
        public Animator animHands;
        public string animReload_Name = "Reload_b";
        public string animSelectWeapon_Name = "WeaponType_int";

        [Header("Cam")]
        public Transform camHolderTF;
        /// <summary>
        /// Standing local position of the camera holder, cached in Awake and used as the default
        /// target in Update.
        /// </summary>
        Vector3 camHolderPos;
        public UnityEvent OnEnterFirstPerson;
        public UnityEvent OnEnterThirdPerson;
        public GameObject bodyMesh;

        [Space(10)]
        public Transform camAimPosTF;
        bool hasCamAimPos;
        public Transform camJumpPosTF;
        public Transform camCrouchPosTF;
        public Transform camPosNearTF;
        public Transform camPosFarTF;

        [Space(10)]
        public GameObject hideHeadObj;

        [Header("While Driving")]
        public UnityEvent OnEnterCar;
        public MonoBehaviour[] offWhileDrivingComps;
        public GameObject[] offWhileDrivingObjs;
        public GameObject[] offWhileCraftingObjs;
        public Collider[] offWhileDrivingCols;

        [Space(15)]
        public GameObject animDeathBodyObj;
        public GameObject ragdollPrefab;
        public float deathCamSpeed = 1.5f;

        [NonSerialized]
        public mgPlayer3rdPersonMouseLook mouseLook;
        public bool allowThirdPersonMode = true;
        public float smoothVerticalCam = 0.25f;
        public bool startCamInFirstPerson = true;
        public float camPosScrollSensitivity = 1f;
        /// <summary>
        /// Zoom fraction at which the camera counts as far enough out for third person;
        /// doMouseScroll never leaves camInterpolatePos strictly between 0 and this value.
        /// </summary>
        public float hideHeadPerc = 0.7f;
        [NonSerialized]
        public bool isOnWater;
        [NonSerialized]
        public bool isClimbing;
        public bool onLadder { get; set; }
        public float onLadderHeight { get; set; }
        public Gunventory gunventory { get; private set; }
        public override Vector3 bestShotPos
        {
            get
            {
                // Aim point sits at 80% of the current body collider height, which Update shrinks
                // while crouching or jumping.
                return tf.position + Vector3.up * (controller.bodyCol.height*0.8f);
            }
        }
        [NonSerialized]
        public SoldierController controller;

        [NonSerialized]
        public Driver driver;

        Transform camTF;

        // private
        bool isDriving;
        bool isAiming;
        /// <summary>
        /// Zoom position between camPosNearTF (0) and camPosFarTF (1).
        /// </summary>
        float camInterpolatePos;
        public Camera weaponCam;
        /// <summary>
        /// Camera world position from the previous frame; Update uses it to measure how far the
        /// camera moved vertically.
        /// </summary>
        Vector3 prevCamPos;

        void Awake()
        {
            base.Awake();


            // Clears the quaternion's x and z components so that only rotation about the vertical
            // axis remains.
            Quaternion rot = transform.rotation;
            rot.x = rot.z = 0;
            transform.rotation = rot;

            hasCamAimPos = (camAimPosTF != null);

            camHolderPos = camHolderTF.localPosition;
            mouseLook = GetComponent<mgPlayer3rdPersonMouseLook>();
        }
        void OnDestroy()
        {
            OnEnterFirstPerson.RemoveAllListeners();
            OnEnterThirdPerson.RemoveAllListeners();
            OnEnterCar.RemoveAllListeners();
        }

        public override void insertPlayer(Player _player, bool isOverridden = false)
        {
            // Passes true so the base method does not fire the inserted event; this method fires
            // it itself once setup is complete, unless its own caller overrode it.
            base.insertPlayer(_player, true);

            _player.soldier = this;
            _player.canExitCar = true;

            // Only the local client gets a Driver component; remote and bot soldiers are moved to
            // the "Player" layer instead.
            if (_player.isClient)
            {
                driver = gameObject.AddComponent<Driver>();
            }
            else
            {
                gameObject.layer = LayerMask.NameToLayer("Player");
            }

            controller = GetComponent<SoldierController>();

            // Cam
            if (_player.isClient)
            {
                resetClientCam();
            }

            resetAnim();

            // Setup the gunventory
            if (_player.isClient)
            {
                gunventory = gunventoryClient;
                gunventoryNet.gameObject.SetActive(false);
            }
            else
            {
                gunventory = gunventoryNet;
                gunventoryClient.gameObject.SetActive(false);
            }
            gunventory.init(this, gunContainer);

            // Navigation components run only for bots, so player-controlled soldiers are never
            // steered by the nav mesh.
            GetComponent<NavMeshController>().enabled = _player.isBot;
            GetComponent<UnityEngine.AI.NavMeshAgent>().enabled = _player.isBot;

            if (!isOverridden)
                OnPlayerInserted.Invoke();
        }

        private void resetAnim()
        {
            if (animHands)
            {
                animHands.SetInteger(animSelectWeapon_Name, 1);
            }
        }

        public void toggleIsDriving(bool b, mgCar car)
        {
            print("soldier toggleIsDriving: " + b.ToString());
            isDriving = b;
            player.isInCar = isDriving;

            // Entering a car only fires the event; exiting restores cursor lock, camera and
            // animation, and places the soldier beside the car.
            if (isDriving)
            {
                OnEnterCar.Invoke();
            }
            else
            {
                setLockCursor(true);

                player.curEntity = this;
                player.drivingCar = null;


                if (player.isClient)
                {
                    resetClientCam();
                }

                resetAnim();

                // Drops the soldier 4 units to the car's left and 2 units up, keeping only yaw so
                // it lands upright.
                tf.position = car.tf.position - car.tf.right * 4 + Vector3.up * 2f;
                tf.localEulerAngles = new Vector3(0, tf.localEulerAngles.y, 0);
            }

            // Every listed component, object and collider is off while driving and on otherwise;
            // null entries are skipped.
            foreach (MonoBehaviour t in offWhileDrivingComps)
            {
                if (t)
                {
                    t.enabled = !isDriving;
                }
            }
            foreach (GameObject o in offWhileDrivingObjs)
            {
                if (o)
                {
                    o.SetActive(!isDriving);
                }
            }
            foreach (Collider c in offWhileDrivingCols)
            {
                if (c)
                    c.enabled = !isDriving;
            }

            // A kinematic body lets the soldier ride with the car without physics pushing it.
            GetComponent<Rigidbody>().isKinematic = isDriving;
        }
        private void stopCraftingHandler()
        {
            foreach (GameObject o in offWhileCraftingObjs)
            {
                if (o)
               {
                    o.SetActive(true);
                }

            }
        }
        private void startCraftingHandler()
        {
            foreach (GameObject o in offWhileCraftingObjs)
            {
                if (o)
                {
                    o.SetActive(false);
                }
            }
        }

        void resetClientCam()
        {
            if (!camTF) { camTF = g.cam.transform; }

            // Resets prevCamPos so Update does not read the camera's re-parenting as a vertical
            // jump.
            prevCamPos = camTF.position;

            if (!carCam)
            {
                carCam = tf.GetComponent<CarCam>();
            }
            carCam.enabled = true;

            carCam.init();
            carCam.startCam();



            // When not starting in first person, a scroll of -1 switches to third person and
            // pushes zoom outward.
            if (startCamInFirstPerson)
            {
                setFirstPersonMode(true);
            }
            else
            {
                doMouseScroll(-1);
            }

            // The camera is parented to the holder and zeroed after the mode is chosen, so it
            // follows the holder that Update moves.
            camTF.parent = camHolderTF;
            camTF.localPosition = Vector3.zero;
            camTF.localRotation = Quaternion.identity;
            if (weaponCam)
            {
                weaponCam.gameObject.SetActive(true);
                weaponCam.transform.parent = camTF;
                weaponCam.transform.localPosition = Vector3.zero;
                weaponCam.transform.localRotation = Quaternion.identity;

            }
        }

        public override void startFreezeMode()
        {
            base.startFreezeMode();

            // Detaching the camera keeps it from following the soldier while frozen;
            // stopFreezeMode re-attaches it through resetClientCam.
            camTF.parent = null;

            if (weaponCam)
            {
                weaponCam.gameObject.SetActive(false);
            }

        }
        public override void stopFreezeMode()
        {
            base.stopFreezeMode();
            resetClientCam();
            Game.s.setCursor(false);

        }


        public void reloadGunAnim()
        {
            if (animHands)
            {
                animHands.SetBool(animReload_Name, true);
                // Calls by string name after 1 second of scaled time, so renaming stopReloadAnim
                // silently stops the reset.
                Invoke("stopReloadAnim", 1);
            }
        }
        void stopReloadAnim()
        {
            if (animHands)
            {
                animHands.SetBool(animReload_Name, false);
            }
        }


        protected override void Update()
        {
            if (!isAlive) return;
            if (player == null) return;
            base.Update();

            // Everything below touches the shared camera, so only the local client runs it, and
            // never while in a car.
            if (!player.isClient) return;

            if (player.isInCar)
            {
                return;
            }

            Vector3 finalCamHolderPos = camHolderPos;

            // Being airborne takes priority over crouching when choosing the holder target.
            if (!controller.isGrounded)
            {
                finalCamHolderPos = camJumpPosTF.localPosition;
            }
            else if (controller.inputIsCrouching)
            {
                finalCamHolderPos = camCrouchPosTF.localPosition;
            }


            float camDeltaPos = camTF.position.y - prevCamPos.y;

            // A move of more than 1 unit in one frame, such as a spawn, snaps the holder straight
            // to its target instead of smoothing.
            if (Mathf.Abs(camDeltaPos) > 1)
            {
                camTF.parent.localPosition = finalCamHolderPos;

            }
            else if (controller.onStairCol)
            {
                // Stairs use a faster lerp rate (8 against 3) so the view keeps up with repeated
                // steps.
                camTF.parent.localPosition = Vector3.Lerp(camTF.parent.localPosition, finalCamHolderPos, Time.deltaTime * 8);

            }
            else
            {
                Vector3 smoothPos = Vector3.Lerp(camTF.parent.localPosition, finalCamHolderPos, Time.deltaTime * 3);

                if (!controller.curJumping)
                {
                    if (controller.isGrounded)
                    {
                        // Counteracts most of the frame's vertical camera move so small bumps are
                        // absorbed; at dt 0.016 and smoothVerticalCam 0.25 the factor is 1 -
                        // 0.004, so a 0.3 rise lowers the holder by about 0.299, and the lerp
                        // recovers it over later frames.
                        smoothPos.y -= camDeltaPos * (1 - Mathf.Clamp01(Time.deltaTime * smoothVerticalCam));
                    }
                }
                camTF.parent.localPosition = smoothPos;
            }



            // Collider height follows the camera's height above the feet, clamped between 1% and
            // 100% of the start height; with start height 2 and the camera 1.2 up, height is 1.2
            // and the center 0.6, keeping the bottom at the feet.
            float bodyColHeight = Mathf.Clamp(camTF.position.y - tf.position.y, controller.capsuleColStartHeight * 0.01f, controller.capsuleColStartHeight);

            controller.bodyCol.height = bodyColHeight;
            controller.bodyCol.center = Vector3.up * controller.bodyCol.height / 2;


            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                // Clicking relocks the cursor only when the pause menu is hidden.
                if (!Game.s.pauseMenuVisible && Cursor.lockState != CursorLockMode.Locked)
                {
                    setLockCursor(true);

                }
            }



            float mouseScroll = Input.GetAxis("Mouse ScrollWheel");
            if (mouseScroll != 0)
            {
                doMouseScroll(mouseScroll);
            }


            if (Input.GetMouseButton(1))
            {
                // Aiming forces first person and the aim camera position; the FOV changes only
                // when the gun controller is exactly ArmControllerScript, not a subclass.
                if (!isAiming)
                {
                    isAiming = true;
                    setFirstPersonMode(true);
                    if (hasCamAimPos)
                    {
                        camTF.position = camAimPosTF.position;
                    }

                    if (gun && gun.curGunController.GetType() == typeof(ArmControllerScript))
                    {
                        g.cam.fieldOfView = ((ArmControllerScript)gun.curGunController).ShootSettings.aimedFOV;
                    }

                }
            }
            else
            {
                if (isAiming)
                {
                    isAiming = false;
                    g.carCam.restoreFOV();
                    setFirstPersonMode(true);
                    // A scroll of 1 pulls zoom inward, so releasing aim leaves the camera at the
                    // near position.
                    doMouseScroll(1);
                }
            }



            prevCamPos = camTF.position;
        }

        /// <summary>
        /// Reapplies the aim position after this frame's other updates have run, keeping the camera
        /// pinned while the right button is held.
        /// </summary>
        void LateUpdate()
        {
            if (player == null) return;
            if (!player.isClient) return;

            if (!hasCamAimPos) return;
            if (Input.GetMouseButton(1))
            {
                camTF.position = camAimPosTF.position;
            }

        }
        void setLockCursor(bool toLocked)
        {
            Cursor.visible = !toLocked;
            Cursor.lockState = toLocked ? CursorLockMode.Locked : CursorLockMode.None;
        }

        public bool inFirstPersonMode { get; private set; }
        void setFirstPersonMode(bool b)
        {
            if (!allowThirdPersonMode && !b)
            {
                print("Oops!  Trying to set ThirdPerson Mode but allowThirdPersonMode==" + allowThirdPersonMode.ToString());
                return;
            }

            // Returns when nothing changes, so the enter events fire only on real transitions.
            if (inFirstPersonMode == b)
                return;

            inFirstPersonMode = b;

            if (inFirstPersonMode)
            {
                // Scrolling by 1 pulls zoom below hideHeadPerc, snapping it to 0; the nested
                // setFirstPersonMode(true) call returns at once because the flag is already set.
                doMouseScroll(1f);
                if (hideHeadObj)
                    hideHeadObj.SetActive(false);
                OnEnterFirstPerson.Invoke();
            }
            else
            {
                if (hideHeadObj)
                    hideHeadObj.SetActive(true);
                OnEnterThirdPerson.Invoke();
            }

        }
        void doMouseScroll(float mouseScroll)
        {
            if (!allowThirdPersonMode)
                return;

            // Scrolling back (negative) always switches to third person before zoom is applied.
            if(mouseScroll < 0)
            {
                setFirstPersonMode(false);
            }

            // Increment is the negated scroll, so scrolling forward lowers camInterpolatePos
            // toward the near point.
            float increment = -mouseScroll * camPosScrollSensitivity;
            camInterpolatePos += increment;
            camInterpolatePos = Mathf.Clamp01(camInterpolatePos);

            // The dead zone below hideHeadPerc snaps to an end: with sensitivity 1 and
            // hideHeadPerc 0.7, a -0.1 scroll from 0 lands at 0.7, and a 0.1 scroll from 0.75
            // reaches 0.65 and snaps to 0 in first person.
            if (increment < 0 && camInterpolatePos < hideHeadPerc)
            {
                camInterpolatePos = 0;
                setFirstPersonMode(true);
            }
            else if (increment > 0 && camInterpolatePos < hideHeadPerc)
            {
                camInterpolatePos = hideHeadPerc;

            }
            camTF.position = Vector3.Lerp(camPosNearTF.position, camPosFarTF.position, camInterpolatePos);
        }



        protected override void explode(InjuryCause deathCause)
        {
            base.explode(deathCause);

            if (tf == null) return;

            // No ragdoll is instantiated while the game manager is shutting down.
            if (!GameManager.s.isShuttingDown) { 
				GameObject ragdollObj = Instantiate(ragdollPrefab, tf.position, tf.localRotation);
				if (deathCause == InjuryCause.CarExplosion)
				{
					ragdollObj.transform.Translate(0, 2, 0, Space.World);
				}

				ragdollObj.GetComponentInChildren<SkinnedColor>().setNameColor(player.teamName);
				RigAssembly rigAssembly = ragdollObj.GetComponent<RigAssembly>();



				// The ragdoll's first joint becomes deadBodyTF, which the death camera in
				// FixedUpdate looks at.
				deadBodyTF = rigAssembly.joints[0];

				rigAssembly.joints[0].GetComponent<Rigidbody>().linearVelocity = rbDeathVel * 4;

				// A negative joint index means the last impact hit no specific joint, so only the
				// root velocity is applied.
				if (lastImpact.rigAssemblyIndex >=0)
				{
					Rigidbody hitJointRB = rigAssembly.joints[lastImpact.rigAssemblyIndex].GetComponent<Rigidbody>();
					Vector3 forceVec = lastImpact.impactDir * lastImpact.impactMag;
					// hitPoint is added to the joint's position, so it is treated as an offset
					// from that joint.
					hitJointRB.AddForceAtPosition(forceVec, hitJointRB.position + lastImpact.hitPoint, ForceMode.Impulse);

				}
			}

            gunventory.currentGun.gameObject.SetActive(false);

            if (player.isClient)
            {
                CanvasGame.s.centeredReticle.SetActive(false);
            }
        }

        Transform deadBodyTF;

        protected override void FixedUpdate()
        {
            if (!isAlive)
            {
                // While dead during Battle or FlagCaptured, the soldier is held still, the client
                // runs the death camera, and base.FixedUpdate is skipped.
                if (Game.s.gameState == GameState.Battle || Game.s.gameState == GameState.FlagCaptured)
                {
                    rb.linearVelocity = Vector3.zero;

                    if(player.isClient && player.tf != null)
                    {
                        // A still-parented camera marks the first dead step: it moves 3 units
                        // forward and detaches once.
                        if (camTF.parent != null)
                        {
                            camTF.Translate(0, 0, 3f);
                            camTF.parent = null;
                        }
                        float camFinalY = player.tf.position.y + 1;

                        if (deadBodyTF)
                        {
                            camTF.LookAt(deadBodyTF.position + Vector3.up);
                            // Each step the camera looks at a point 1 unit above the body and
                            // backs away at deathCamSpeed, while its height is held near the
                            // player's height plus 1.
                            camTF.Translate(0, 0, -deathCamSpeed * Time.fixedDeltaTime);
                        }

                        camTF.position = camTF.position.newY(camFinalY + Time.fixedDeltaTime * deathCamSpeed / 2);

                    }


                    return;
                }
            }
            base.FixedUpdate();


            if (tf.position.y <= Game.s.waterY)
            {
                isOnWater = true;
            }
            else
            {
                isOnWater = false;
            }
            if (player != null && player.isBot)
            {
                FixedUpdateBot();
            }

        }
        void FixedUpdateBot()
        {
            // Bots steer only relative to a local client; without one this does nothing.
            if (!g.hasClient) return;


            float sqrDist = Vector3.SqrMagnitude(tf.position - g.client.tf.position);
            // With no gun this is 0, so the bot acts as if it had just fired.
            float timeSinceShoot = gun != null ? Time.time - gun.timeOfLastShot : 0;

            Quaternion startQuat;

            float rotateSpeed = 3;

            // 225 is 15 squared, so the bot turns toward the client when within 15 units or after
            // firing in the last 3 s, and only if their heights differ by less than 2.
            if (sqrDist < 225 || timeSinceShoot < 3)
            {
                if (Mathf.Abs((tf.position.y - g.client.tf.position.y))<2)
                {

                    if (timeSinceShoot < 2)
                    {
                        rotateSpeed *= 3;
                    }

                    startQuat = tf.localRotation;
                    tf.LookAt(new Vector3(g.client.tf.position.x, tf.position.y, g.client.tf.position.z));
                    // LookAt sets the full target rotation, then Slerp from the saved rotation
                    // keeps a fraction of it: rate 3 at a 0.02 s step turns 6% of the way per
                    // step, 18% right after firing.
                    tf.localRotation = Quaternion.Slerp(startQuat, tf.localRotation, rotateSpeed * Time.deltaTime);


                    return;
                }
            }
            startQuat = tf.localRotation;
            // Otherwise the bot faces along its own horizontal apparent velocity.
            tf.LookAt((tf.position + apparentVel).newY(tf.position.y));
            tf.localRotation = Quaternion.Slerp(startQuat, tf.localRotation, rotateSpeed * Time.deltaTime);

        }

        public override void beginNextRound()
        {
            base.beginNextRound();

            if (player.isInCar)
            {
                // A soldier still in a car is taken out before revive, so the spawn code starts
                // from the on-foot state.
                driver.clientExitCar(false);
            }


            revive();

        }

        protected override void revive()
        {
            base.revive();
            // Only the local client and bots are positioned here, by parachute drop or ground
            // spawn point.
            if (player.isClient || player.isBot)
            {
                if (useParachuteSpawn)
                {

                    parachuteSpawn();
                }
                else
                {
                    groundSpawn(spawnTF.position);
                }
            }
            if (player.isClient)
            {
                resetClientCam();
            }
            resetAnim();
            // Undoes what explode hid: the current gun and the centered reticle.
            gunventory.currentGun.gameObject.SetActive(true);
            CanvasGame.s.centeredReticle.SetActive(true);

        }

        public void groundSpawn(Vector3 spawnNear)
        {
            teleport(gotoBestSpawnPoint(spawnNear).pos);

            if (player.isClient)
            {
                mouseLook.reset();
            }
        }
        public void parachuteSpawn()
        {
            Vector3 parachSpawn = Vector3.zero;
            if (spawnTF)
            {
                parachSpawn = spawnTF.position.ClampY0();
            }
            // Bots with a local client drop around the client's position instead of their own
            // spawn point.
            if (g.hasClient && player.isBot)
            {
                parachSpawn = g.client.tf.position;
            }
            // Adds a random offset within the configured respawn area and starts the drop 50 units
            // up.
            Vector3 finalSpawn = parachSpawn + Vector3.one.rnd(GameData.s.settings.soldierRespawnArea, true) + Vector3.up * 50;
            teleport(finalSpawn);

        }

        private void teleport(Vector3 newPos)
        {
            tf.position = newPos;
            if (player.isBot)
            {
                NavMeshController navMeshBot = GetComponent<NavMeshController>();
                // Bots are snapped onto the nearest nav mesh point so their agent can keep moving
                // after the jump.
                if (navMeshBot)
                    navMeshBot.placeOnNearestNavMeshPoint();
            }
            if (player.isClient)
            {
                // The camera moved with the soldier, so resetting prevCamPos keeps the next Update
                // from reading the teleport as a large vertical move.
                prevCamPos = camTF.position;
            }

        }

    }
}
