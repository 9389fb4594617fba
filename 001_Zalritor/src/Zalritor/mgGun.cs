/*
 * Runs a player's gun every frame: it decides whether the local client or a bot fires, works out
 * an aim point, turns the gun toward it, and fires. init must run first. It picks the transform to
 * rotate (the turret's aim dummy, rotateObj, or this object), finds the owning entity and player,
 * and enables the gun unless the entity is a pickup. Update computes shootDelay and starts or
 * stops the shootRepeating coroutine from the client's input. It calls botAttemptShoot for bots,
 * then doLateUpdate, which runs updateAim and slerps toward the aim. Shoot records the time,
 * broadcasts aim in multiplayer and hands off to a RealGunController or the WeaponLauncher;
 * showFire replays a networked shot.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using Photon;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Linq;

namespace Zalritor
{

    public class mgGun : PhotonMonoBehaviour {
        
        /// <summary>
        /// Recomputed each Update from the type of curGunController, so its starting value is
        /// replaced on the first enabled frame.
        /// </summary>
        private bool useRealGuns = true;
        internal Game g;   //to speed up reference instead of calling Game.s
        
        private GameObject clientGunsParent;

        [Space(10)]
        public bool isShootController = true;
        //Settings
        [System.NonSerialized]
        public bool isAimController = true;

        public float tankAimForwardDist = 100f;
        //if isTank, then use aimPosForwardDist to determine ~fireAt position when mouse pointer not pointing at anything

        [Tooltip ("How far back to pull the ray origin from the firePoint")]
        public float firePointRetract = 1f;
        /// <summary>
        /// Example: turboJuice 60 and coefficient 0.01 add (100-60)*0.01 = 0.4 s to shootDelay.
        /// </summary>
        public float shootDelayTurboJuiceCoef; //shootDelay += (100-turboJuice) * shootDelayTurboJuiceCoef;

        internal bool mouseAimEnabled = true;
        /// <summary>
        /// Used as a Slerp factor multiplied by Time.deltaTime, so higher values turn the gun
        /// faster toward its target.
        /// </summary>
        public float speedRotClient = 45; //when local client (client means local player)
        public float speedRotOther = 2; //if a bot or otherSoldier

        public GameObject rotateObj;
        public Axis rotateObjAxis;
        /// <summary>
        /// True only when there is no GunTurret and rotateObj is assigned; doLateUpdate then uses
        /// the rotateObjAxis path.
        /// </summary>
        private bool useRotateObj;
        public Transform firePoint;
        public float panSensitivity = 3f;
        [SerializeField]
        private float turretPanXSens = 2f;
        [SerializeField]
        private float turretMaxXrot = 1.5f;
        protected float aimPosLimitDownY = -10f;

        //private variables
       
        private float shootDelay;

        [System.NonSerialized]
        public Player player;    //the associated player
        [System.NonSerialized]
        public Rigidbody rb; //set to the rigidbody of either the vehicle or soldier, depending what this gun is attached to
        [System.NonSerialized]
        public float timeOfLastShowFire;

        public float enemyFireAheadCoef = 1;
        public WeaponLauncher weaponLauncher;
        [System.NonSerialized]
        private int curWeaponNum = 0;
        
        //mouse panning
        public bool isPanningEnabled = true;
        [System.NonSerialized]
        public Vector2 mousePos = new Vector2(0,0);
        private float turretAddXrot = 0f;

        //for Bots
        [System.NonSerialized]
        public PlayerEntity pentity;
        /// <summary>
        /// Created in Awake and moved by the aimPos setter, so aimPos must not be set before Awake
        /// has run.
        /// </summary>
        public Transform aimPosTF;

        private Vector3 _aimPos = Vector3.zero;

        //for all entities
        [System.NonSerialized]
        internal Transform tf;  //either turret or gun

        //for CarEntity.moveToward calc
        internal float xmove = 0f;
        internal float ymove = 0f;

        [System.NonSerialized]
        public bool isPanning = false;  //panning while not in first person

        private bool _isFiring = false;
        /// <summary>
        /// A minion reports its owner car's gun state. The setter writes only this gun's own field,
        /// so setting it on a minion does not change what it reads back.
        /// </summary>
        public bool isFiring {
            get {
                if (pentity.isMinion) {
                    return pentity.minion.ownerCar.gun.isFiring;
                }
                return _isFiring;
            }
            set {
                _isFiring = value;
            }
        }
        private Vector3 rotateTowardPos;
        [System.NonSerialized]
        protected Ray ray;

        [System.NonSerialized]
        protected float damageUpgrade;
        protected int layerMask;

        /// <summary>
        /// Same minion rule as isFiring: minions read the owner car's aim, while the setter updates
        /// this gun's own value and aimPosTF.
        /// </summary>
        public Vector3 aimPos {
            get {
                if (pentity.isMinion) { 
                    return pentity.minion.ownerCar.gun.aimPos; 
                }
                return _aimPos;
            }
            set {
                _aimPos = value;
                aimPosTF.position = _aimPos;
            }
        }

        public GunTurret turret;

        private bool _isEnabled = false;
        public bool isEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
            }
        }

        private Quaternion targetRotation;

        private void Awake()
        {
            // A new root object that follows aimPos; it is not parented to the gun.
            aimPosTF = (new GameObject(name + " aimPosTF")).transform;
        }

        public void init ()
        {
            // Outside a play level the component destroys itself after choosing tf, so pentity and
            // player stay unset.
            g = Game.s;
            turret = GetComponent<GunTurret>();
            if (turret) {
                tf = turret.aimDummyTF;
            } else if (rotateObj != null) { 
                tf = rotateObj.transform;
                useRotateObj = true;
            } else {
                tf = transform;
            }

            if (!g.isPlayLevel) { Destroy(this); return; }
          
            // Searched from tf, the transform being rotated, rather than from this component's own
            // object.
            pentity = tf.GetComponentInParent<PlayerEntity>();

            if (pentity != null) {
                player = pentity.player;
                rb = pentity.rb;
            } else {
                // Fallback when no PlayerEntity is found; it takes the player and rigidbody from
                // an mgSoldier parent.
                pentity = GetComponentInParent<mgSoldier>();
                player = pentity.GetComponent<mgSoldier>().player;
                rb = pentity.GetComponent<Rigidbody>();
            }

            reset();
            setType(0);

            // Pickups start disabled, so Update and doLateUpdate do nothing until isEnabled is
            // set.
            if (pentity.isPickUp) { isEnabled = false; } else { isEnabled = true; }
        }

        private void setType(int newTypeNum)
        {
            curWeaponNum = newTypeNum;
        }

        public void reset()
        {
            // Panning, with its reticle and cursor changes, is reset only for the local client's
            // gun.
            isFiring = false;
            if (pentity != null && player != null && player.isClient) {
                //setting reticle active false
                setPanning(false);
            }
        }

        private void Update()
        {
            // Only the local client (when not paused or frozen) and bots continue; other networked
            // players' guns are driven through showFire.
            if (isEnabled == false) { return; }
            if (player.isClient) {
                //not if paused
                if (Game.s.pauseMenuVisible) { return; }
                if (g.client.cFreezeMode > 0) { return; }
            } else {
                if (!player.isBot) { return; }
            }

            //check if gun is real gun now
            useRealGuns = (curGunController != null && curGunController.GetType() == typeof(RealGunController));

            // A RealGunController supplies its own delay; otherwise the entity's base delay is
            // shortened by its recharge upgrade.
            if (useRealGuns) {
                var controller = curGunController as RealGunController;
                shootDelay = controller.shootDelay;
            } else {
                // Example: baseShootDelay 0.5, upgrade 10 and influence 2 give 0.5 - 10*2*0.01 =
                // 0.3 s; the clamp keeps it at 0.1 s or more.
                float decreaseShootDelaySecs = (pentity.gunRechargeUpgrade * GameData.s.settings.rechargeGunUpgradeInfluence * 0.01f);
                float adjustedShootDelay = pentity.baseShootDelay - decreaseShootDelaySecs;

                shootDelay = Mathf.Clamp(adjustedShootDelay, 0.1f, float.PositiveInfinity);
            }

            //kick in shootDelay turbojuice if player is not a bot and in a car
            if (!player.isBot && player.isInCar) {
                // Applies to non-bot drivers, so draining turbo juice slows their fire rate.
                shootDelay += (100 - player.drivingCar.turboJuice) * shootDelayTurboJuiceCoef;
            }

            if (player.isAlive) {
                // botAttemptShoot runs before doLateUpdate calls updateAim, so a bot acts on the
                // isFiring decision made in the previous frame.
                if (player.isBot == true && isFiring == true && isShootController) {
                    botAttemptShoot();
                }
            }

            //mouse panning
            if (player.isClient && mouseAimEnabled == true) {
                // The coroutine starts once when firing begins and stops when the button is
                // released or canShoot becomes false. It is started by name so that StopCoroutine
                // by the same name can end it.
                if (InputManager.s.GetShooting() && canShoot()) {
                    if (!isFiring) {
                        isFiring = true;
                        if (isShootController == true) {
                            StartCoroutine("shootRepeating");
                        }
                    }
                } else {
                    if (isFiring) {
                        isFiring = false;
                        if (isShootController == true) {
                            StopCoroutine("shootRepeating");
                        }
                    }
                }

                if (isPanningEnabled) {
                    // In a jet with a cockpit, C toggles panning; otherwise panning lasts as long
                    // as the right mouse button is held.
                    if (!Game.s.isChatFocused && g.client.drivingCar.pentityType == PentityType.Jet && g.client.drivingCar.jetParams.cockpitEnabled && Input.GetKeyDown(KeyCode.C)) {
                        setPanning(!isPanning);
                    } else {
                        if (Input.GetMouseButtonDown(1)) {
                            setPanning(true);
                        } else if (Input.GetMouseButtonUp(1)) {
                            setPanning(false);
                        }
                    }
                }
            }

            doLateUpdate();
        }

        /// <summary>
        /// No controller means the WeaponLauncher path, which has no shoot gate here.
        /// </summary>
        private bool canShoot() {
            if (curGunController == null) return true;
            return curGunController.CanShoot();
        }

        /// <summary>
        /// Always consults the local client's vehicle. A jet with a cockpit switches cockpit view
        /// and the near clip plane; other cars lock the cursor while panning and clear mousePos.
        /// </summary>
        public void setPanning(bool isPanning)
        {
            this.isPanning = isPanning;

            if (g.client.isInCar) {
                if (g.client.drivingCar.pentityType == PentityType.Jet) {
                    if (g.client.drivingCar.jetParams.cockpitEnabled) {
                        CarCam.s.viewModeCockpit = isPanning;
                        if (isPanning) {
                            g.cam.nearClipPlane = g.client.drivingCar.carCam.panningNearClip;
                        } else {
                            g.cam.nearClipPlane = g.carCam.nearClip;
                        }
                        g.client.drivingCar.cockpit.gameObject.SetActive(isPanning);
                    }
                } else {
                    Cursor.lockState = (isPanning ? CursorLockMode.Locked : CursorLockMode.None);
                    mousePos = Vector3.zero;
                }
            }
            // The aimed view is used only when cockpit view is off, so cockpit and aimed modes are
            // never both switched on here.
            if (CarCam.s && !CarCam.s.viewModeCockpit) { CarCam.s.viewModeAimed = isPanning; }
            CanvasGame.s.centeredReticle.SetActive(isPanning);
        }

        /// <summary>
        /// Sets aimPos, and rotateTowardPos for the client. A bot tracking the player aims at the
        /// client and decides isFiring; otherwise a ray comes from mouse panning or the camera and
        /// is cast into the world.
        /// </summary>
        private void updateAim ()
        {
            if (player.isClient) {
                if (Game.s.pauseMenuVisible) { return; }
                if (g.client.cFreezeMode > 0) { return; } //don't move aim at all when freezemode is active
            }
            // Bot minions keep their aim, which the aimPos getter takes from the owner car.
            if (player.isBot && player.curEntity.isMinion) { return; }   //no minions id

            // Reset each call; the panning branch below sets it and applies it directly.
            targetRotation = Quaternion.identity;

            //get position based on bot AI
            if (g.hasClient && player.isBot && pentity.isTrackingPlayer) {
                // Cleared each frame and set back to true only by the rules below, so a bot stops
                // firing as soon as none of them pass.
                isFiring = false;
                if (player.botIsFinished) { return; }

                //new spawn protecion
                if (g.client.curEntity.isSpawnProtectable && g.client.secsSinceKilled < GameData.s.settings.spawnProtectionSecs) { return; }  //phantom is immune to abuse when recently spawned

                var distToClient = Vector3.Distance(tf.position, g.client.tf.position);

                if (g.client.curEntity.isAlive) {
                    //fire more often at vehicle if too far behind path node
                    if (pentity != null && pentity.isVehicle && pentity.player.drivingCar.isRaceBot) {
                        // Positive when the client is ahead on the race path; negative when this
                        // bot is ahead.
                        int pathDist = g.client.drivingCar.curPathNum - pentity.curPathNum;
                        var absPathDist = Mathf.Abs(pathDist);
                        var maxPathDist = 10f;
                        var minPathDist = 0.5f;

                        if (pathDist < 0) {
                            // A bot that is ahead is slowed each frame: pathDist -100 gives 0.97,
                            // and -200 gives 0.94, which is raised to the 0.95 floor.
                            float slowVelDrop = 1f + (pathDist * 0.0003f);
                            if (slowVelDrop < 0.95f) { slowVelDrop = 0.95f; }
                            pentity.rb.linearVelocity *= slowVelDrop;
                        }

                        // pathDist is an integer, so this accepts gaps of 1 to 9 path nodes.
                        if (absPathDist < 10 && absPathDist > minPathDist && absPathDist < maxPathDist) {
                            // Closer and weaker bots fire more often. Example: distance 30 and
                            // health 10 draw from 0..300, so there is a 30% chance per frame.
                            if (Random.Range(0, distToClient * pentity.health) < 90) {
                                isFiring = true;
                            }
                        }
                    } else {
                        //for some "finite" brains, attempt to hit player (if shootDist)
                        if (Game.s.cFrameFixed % pentity.botBrain.shootPlayerFreq == 0) {
                            // Checked every shootPlayerFreq fixed frames. Example: fireDist 50 and
                            // anger 2 give a range of 50*(1+0.4) = 70.
                            float adjustedShootDist = pentity.botBrain.fireDist * (1 + (pentity.botBrain.anger * 0.2f));
                            // The chance per check is (anger+minAnger)*0.1; for example, 2+1 gives
                            // 30%.
                            if (distToClient <= adjustedShootDist && pentity.isTrackingPlayer && Random.value < (pentity.botBrain.anger + pentity.botBrain.minAnger) * 0.1f) {
                                var clientPos = g.client.tf.position;
                                var myForwardDir = pentity.tf.forward;
                                var lookAtClientDir = (clientPos - tf.position);

                                // The bot fires only when the client lies within
                                // shootingRangeAngle of the bot entity's forward direction.
                                var anglePlayerAndDir = Mathf.Abs(Vector3.Angle(myForwardDir, lookAtClientDir.normalized));

                                if ((anglePlayerAndDir) < pentity.shootingRangeAngle) {
                                    // With onlyShootInViewOfClient set, the bot must be in front
                                    // of the client, with a positive z in the client's local
                                    // space.
                                    if (pentity.botBrain.onlyShootInViewOfClient == false || g.client.tf.InverseTransformPoint(pentity.tf.position).z > 0) {

                                        // The line-of-sight ray starts 0.8 units behind the fire
                                        // point and aims 1 unit above the client's position.
                                        var checkVisSrcPos = firePoint.position - tf.forward * 0.8f;
                                        lookAtClientDir = (g.client.tf.position + Vector3.up) - firePoint.position;
                                        var visRay = new Ray(checkVisSrcPos, lookAtClientDir.normalized);

                                        bool isBlocked = false;
                                        // The length is the distance measured from tf, and any hit
                                        // on the line-of-sight mask counts as blocked.
                                        var hits = Physics.RaycastAll(visRay, distToClient, GameData.s.settings.lineOfSightMask, QueryTriggerInteraction.Ignore);
                                        foreach (var hit in hits) {
                                            if (hit.collider) {
                                                isBlocked = true;
                                                break;
                                            }
                                        }

                                        if (!isBlocked) {
                                            isFiring = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //default towards player position, if this failed above to shoot nearer then default bot AI behavior is to fire anyways (at their will)
                var client = g.client;
                // Leads the target by its velocity and facing, both scaled by distance.
                var vel = client.curEntity.rb.linearVelocity;
                var fireAheadCoef = enemyFireAheadCoef;
                // Example: coef 1 at distance 20 adds vel*20 + forward*20; below speed 2 there is
                // no lead.
                if (client.curEntity.curVelMag < 2) { fireAheadCoef = 0; }
                
                var clientShotPos = client.curEntity.bestShotPos;
                aimPos = clientShotPos + ((vel * distToClient * fireAheadCoef) + (client.tf.forward * distToClient* fireAheadCoef));
                

                // The height is then replaced: the target's shot height plus a fixed offset and a
                // term that grows with distance. A random spread of badAim*distance*0.001 is added
                // next.
                aimPos = aimPos.newY(clientShotPos.y + pentity.botBrain.aimOffsetY + (pentity.botBrain.offsetYDistCoef * distToClient));

                //apply badness of our aim
                aimPos += Game.getRndVector(pentity.botBrain.badAim * distToClient * 0.001f);
            } else {
                //check to kick back into mouse control if applicable
                ray = new Ray(tf.position, tf.forward);

                // Without mouse aim, the default ray straight out of tf is kept.
                if (mouseAimEnabled == true) {
                    // For non-jet vehicles, panning turns the gun directly from mouse movement,
                    // with both axes inverted.
                    if (isPanning && pentity.isVehicle && ((mgCar)pentity).pentityType != PentityType.Jet) {
                        if (isFiring) { CanvasGame.s.centeredReticle.SetActive(true); }
                        
                        //Mouse panning
                        mousePos = new Vector2(-Input.GetAxis("Mouse X"), -Input.GetAxis("Mouse Y"));
                        if (turret) {
                            var tEulerAngles = turret.shaftObj.transform.localRotation.eulerAngles;
                            var newXrot = tEulerAngles.x + (mousePos.y * panSensitivity);
                            targetRotation = Quaternion.Euler(newXrot, -mousePos.x * panSensitivity, 0);
                        } else {
                            targetRotation = Quaternion.Euler(tf.localRotation.eulerAngles.x + mousePos.y * panSensitivity,
                                                     tf.localRotation.eulerAngles.y - mousePos.x * panSensitivity, 0);
                        }
                        tf.localRotation = targetRotation;
                        ray = new Ray(tf.position, tf.forward);
                    } else {
                        // Otherwise the ray comes from the camera: through the cursor aim position
                        // when in a car, or straight along the camera's view on foot.
                        turretAddXrot = 0;
                        if (player.isInCar) {
                            ray = g.cam.ScreenPointToRay(InputManager.s.GetAimPos());
                        } else {
                            ray.origin = g.cam.transform.position;
                            ray.direction = g.cam.transform.forward;
                        }
                    }
                }
            }

            if (player.isClient) {
                //check for tank types
                if (player.isInCar && player.drivingCar.isTank) {
                    // Tanks take a fixed point along the ray (10000 while panning,
                    // tankAimForwardDist otherwise) and return before rotateTowardPos is updated.
                    if (isPanning) {
                        aimPos = ray.GetPoint(10000);
                        return;
                    } else {
                        aimPos = ray.GetPoint(tankAimForwardDist);
                        return;
                    }
                }

                // The default target is 1000 units along the ray, used when nothing is hit.
                rotateTowardPos = ray.GetPoint(1000);
                aimPos = rotateTowardPos;

                // Hits are sorted nearest first. Hits on the client's own entity root or on this
                // pentity's transform are skipped. The loop stops at the first valid hit in front
                // of pentity; if every valid hit is behind, aimPos ends at the farthest of them.
                var hits = Physics.RaycastAll(ray, float.PositiveInfinity, GameData.s.settings.bulletLayerMask, QueryTriggerInteraction.Ignore).OrderBy(h => h.distance).ToArray();
                if (hits.Length > 0) {
                    foreach (var hit in hits) {
                        if (hit.collider) {
                            if (hit.collider.transform.root != g.client.curEntity.tf) {
                                if (hit.collider.transform != pentity.tf) {
                                    aimPos = hit.point;
                                    if (pentity.tf.InverseTransformPoint(aimPos).z >= 0) {
                                        break; //make sure aimPos in correct forward front direction
                                    }
                                }
                            }
                        }
                    }
                } else if (player.isInCar && player.drivingCar.isTank) {
                    if (isPanning) {
                        aimPos = ray.GetPoint(10000);
                        return;
                    } else {
                        aimPos = ray.GetPoint(tankAimForwardDist);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// When null, the gun fires through weaponLauncher and canShoot returns true.
        /// </summary>
        public GunController curGunController { get; set; }

        /// <summary>
        /// Converts an Axis value to that world direction of localTF; any other value gives
        /// Vector3.up.
        /// </summary>
        Vector3 getLocalRotAxis(Transform localTF, Axis axis)
        {
            Vector3 worldRotAxis = Vector3.up; // default fallback
            switch (axis) {
                case Axis.Forward:
                    worldRotAxis = localTF.forward;
                    break;
                case Axis.Right:
                    worldRotAxis = localTF.right;
                    break;
                case Axis.Up:
                    worldRotAxis = localTF.up;
                    break;
            }

            return worldRotAxis;
        }

        /// <summary>
        /// The client turns toward rotateTowardPos at speedRotClient; all others turn toward aimPos
        /// at speedRotOther.
        /// </summary>
        void doLateUpdate()
        {
            if (isEnabled == false) { return; }
            if (player.isAlive) {
                if (player.isBot || player.isClient) {
                    if (isAimController) {
                        //aim towards rotateTowardPos (requires mouse aim calculations above)
                        updateAim();
                    }
                }
            }

            var aimPos = this.aimPos;
            var speedRot = speedRotOther;
            if (player.isClient) { 
                aimPos = rotateTowardPos;
                speedRot = speedRotClient;
            }

            // Skipped while panning, because panning sets tf's rotation directly from the mouse.
            if (!isPanning) {
                // In the rotateObj branch, pentity is turned for a moment to face the aim on yaw
                // only, so tf's axis reflects that heading. Its rotation is then restored so the
                // body keeps its own facing.
                var oldPentityTFRot = pentity.tf.rotation; //move pentity.tf around
                if (useRotateObj) { //rotateObj
                    pentity.tf.LookAt(aimPos);
                    pentity.tf.localEulerAngles = new Vector3(0, pentity.tf.localEulerAngles.y, 0);
                    targetRotation = Quaternion.LookRotation((aimPos - tf.position), getLocalRotAxis(tf, rotateObjAxis));
                } else {
                    targetRotation = Quaternion.LookRotation((aimPos - tf.position), pentity.tf.up);
                    // The roll is copied from the entity, then the local roll is zeroed after the
                    // Slerp.
                    targetRotation.eulerAngles = new Vector3(targetRotation.eulerAngles.x, targetRotation.eulerAngles.y, pentity.tf.rotation.eulerAngles.z);
                }
                // Example: at 60 fps, speed 45 gives t = 0.75, close to a snap, while speed 2
                // gives 0.033, a slow turn.
                tf.rotation = Quaternion.Slerp(tf.rotation, targetRotation, speedRot * Time.deltaTime);
                    tf.localEulerAngles = new Vector3(tf.localEulerAngles.x, tf.localEulerAngles.y, 0);
                pentity.tf.rotation = oldPentityTFRot; //reset pentity.tf back to its original rotation
            }
        }

        /// <summary>
        /// If its time to fire, it will fire
        /// </summary>
        public void botAttemptShoot()
        {
            // Fires only when at least shootDelay seconds have passed since timeOfLastShot.
            var timeElapsedSinceShooting = Time.time - timeOfLastShot;
            if (isShootController && timeElapsedSinceShooting >= shootDelay) {
                Shoot();
            }
        }
        /// <summary>
        /// Written by Shoot and read by both bot and client firing to space shots apart.
        /// </summary>
        [System.NonSerialized]
        public float timeOfLastShot;

        /// <summary>
        /// Client auto-fire: each loop waits until the current shootDelay has passed since the last
        /// shot, fires, then sleeps for the delay captured when the coroutine started.
        /// </summary>
        IEnumerator shootRepeating()
        {
            //delay between shots
            int numShots = 0;
            // Captured once, so changes to shootDelay while the trigger is held affect only the
            // wait-since-last-shot check.
            var adjustedShootDelay = shootDelay;

            // Only logs; the loop below does not run for a dead player.
            if (!player.isAlive) { print("player is DEAD so cannot shoot!"); }
            while (player.isAlive && isFiring) {
                //shoot repeatingly
                var firePos = firePoint.position;
                // Without a turret, the point is pulled back firePointRetract units along
                // tf.forward.
                if (!turret) { //gun will recoil if not turret
                    firePos += (firePoint.position - (tf.forward * firePointRetract)) - firePoint.position;
                }
                shootDir = (aimPos - firePos).normalized;

                while (Time.time-timeOfLastShot < shootDelay) {
                    yield return null;
                }

                Shoot();
                numShots++;

                yield return new WaitForSeconds(adjustedShootDelay);
            }
        }

        [System.NonSerialized]
        public Vector3 shootDir;
        /// <summary>
        /// only call this if time to fire
        /// </summary>
        public void Shoot()
        {
            // Shoot recomputes shootDir from the fire point, replacing any value set by the
            // caller.
            timeOfLastShot = Time.time;
            shootDir = (aimPos - firePoint.position).normalized;

            // In multiplayer, the local client sends its aim and direction so other machines can
            // replay the shot through showFire.
            if (Game.isMultiplayer && player.isClient) { 
                g.client.netPlayer.showFireAim(aimPos, shootDir);
            };
            player.timeOfLastActivity = Time.time;

            //fire single shot
            if (curGunController != null && curGunController.GetType() == typeof(RealGunController)) {
                // Only an exact RealGunController takes over; otherwise the WeaponLauncher fires
                // the shot.
                var controller = curGunController as RealGunController;
                controller.Shoot(this, shootDir);
            } else {
                weaponLauncher.Shoot(this, shootDir);
            }

            if (turret) { turret.recoilTurret(); } //recoil the turret
        }

        /// <summary>
        /// Used to give the renderer a copy of the locked on aim position and set the rotation to match
        /// </summary>
        /// <param name="_aimPos"></param>
        public void showFire(Vector3 _aimPos, Vector3? dir)
        {
            // Runs on another machine's copy of a gun; setting aimPos first lets the launcher
            // place the muzzle flash and spawn point from it.
            aimPos = _aimPos;
            // A null dir falls back to the last shootDir.
            if (curGunController != null) { curGunController.showFire(this, dir ?? shootDir); }
            // Both paths run when both are present. A null dir reaches WeaponLauncher as null, and
            // for non-client players the launcher always has ammo.
            if (weaponLauncher != null) { weaponLauncher.Shoot(this, dir); }
            timeOfLastShowFire = Time.time;
            if (turret) {
                turret.recoilTurret(); //recoil the turret
            }
        }
    }
}
