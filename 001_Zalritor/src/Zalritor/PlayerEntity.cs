/*
 * A Unity component holding the state shared by any game entity a Player occupies: health, alive
 * state, team colours, spawn placement, freeze mode, flag pickup and the XP paid out when it dies.
 * Awake caches components and init runs once to register the rigidbody with the planet.
 * insertPlayer binds a Player and switches client-only objects, then setAlive(true) arms the
 * entity, and assignTeam colours it and sets its force-field collisions. Damage and regeneration
 * both pass through addHealth, which calls explode at zero health; explode freezes the body
 * through setAlive(false) and schedules revive by name with Invoke. FixedUpdate does the per-step
 * bookkeeping: apparent velocity, regeneration, distances, collider toggling and freeze pinning.
 */
using UnityEngine;
using UnityEngine.AI;
using System;
using UnityEngine.Events;
using System.Linq;
using Zalritor.Core.Math;


namespace Zalritor {
	/// <summary>
	/// The Nametag component is required because Awake caches it and addHealth and assignTeam call
	/// into it.
	/// </summary>
	[RequireComponent (typeof (Nametag))]
	public class PlayerEntity : MonoBehaviour {
		//==============================================================================================================================================================
		[Serializable]
		public class AssigningTeam : UnityEvent<string> { }
		/// <summary>
		/// Raised at the end of assignTeam with the lower-cased team name.
		/// </summary>
		[NonSerialized]
		public AssigningTeam onAssignTeam = new AssigningTeam();
		[NonSerialized]
		public UnityEvent OnInited = new UnityEvent();
		[NonSerialized]
		public UnityEvent OnPlayerInserted = new UnityEvent();
		[NonSerialized]
		public UnityEvent OnRevived = new UnityEvent();
		[NonSerialized]
		public UnityEvent OnDeath = new UnityEvent();
		/// <summary>
		/// Mirrors the last enableColliders call, so FixedUpdate only flips colliders when the
		/// wanted state changes.
		/// </summary>
		bool collidersEnabled = true;
		/// <summary>
		/// Orbs spawned on death are round(xpEarnedForDeath * coef); with the defaults, 100 * 0.03
		/// gives 3 orbs.
		/// </summary>
		public float deathOrbCountCoef = 0.03f;
		//===================================INTERNAL VARS==============================================================================================================
		protected Game g;
		/// <summary>
		/// insertPlayer activates these only on the client's entity, and setAlive leaves them alone
		/// on other entities so death and revive cannot undo that choice.
		/// </summary>
		public GameObject[] enableIfClient;
		/// <summary>
		/// The reverse of enableIfClient: active only on entities not driven by the client.
		/// </summary>
		public GameObject[] enableIfNotClient;
		public MonoBehaviour[] enableCompsIfClient;
		public GameObject[] activateOnInitObjs;
		public GameObject[] deactivateOnDeathObjs;
		/// <summary>
		/// Not read by any method in this class.
		/// </summary>
		public GameObject[] deactivateInWater;
		/// <summary>
		/// When set, entities of remote human players (neither client nor bot) start with colliders
		/// off, and FixedUpdate turns them on only within 100 units of the client.
		/// </summary>
		public bool disableOtherPlayerColliders = false;

		[NonSerialized]
		public PlayerStatusTag statusTag;

		public GameObject deathOrbPrefab;
		public PentityType pentityType = PentityType.Car;
		public int numMinions = 0;
		[NonSerialized]
		public bool isMinion;
		public bool isPickUp = false;
		public bool canGrabFlag = true;
		public bool isVehicle = false;

		[Space(20)]
		public bool scaleWithDist;
		[NonSerialized]
		[Space(20)]
		public Minion minion = null;
		[NonSerialized]
		public bool isOnMovingPlatform;
		[NonSerialized]
		public bool insideUnderwaterTunnel = false;
		/// <summary>
		/// These three tracking fields are written only by the isTrackingPlayer setter, and only
		/// while a client exists.
		/// </summary>
		public float trackingPlayerStartDist;
		public Vector3 trackingPlayerStartPos = Vector3.zero;
		public float startTrackingPlayerTime = 0;
		public float distToPlayer;
		public float altitude;
		public float overrideScaleWithDistCoef = 1f;

		public float overrideScaleWithDistMaxCoef = 1f;
		/// <summary>
		/// Starts very large so the entity counts as far from the camera until its first
		/// FixedUpdate.
		/// </summary>
		[NonSerialized]
		public float distToCam = 999999;
		//===================================UPGRADES================================================
		[NonSerialized]
		public float damageUpgrade = 0f;
		[NonSerialized]
		public float gunRechargeUpgrade = 0f;
		public float baseShootDelay = 0.13f;
		[Space(10)]
		public Vector3 flagPos = new Vector3(0, 2, 2);
		public float shootingRangeAngle = 90;
		/// <summary>
		/// Health runs on a 0 to 100 scale; addHealth clamps the top, and reaching 0 or less
		/// triggers explode.
		/// </summary>
		float _health = 100;
		public bool isSpawnProtectable = true;

		public bool useParachuteSpawn = true;
		public bool showTeammateProtected = true;
		public float rotSpeedToVelCoef = 1f;

		private bool _isTrackingPlayer = true;
		/// <summary>
		/// Setting this snapshots the client's position, its current distance to this entity and
		/// the time, even when the value does not change.
		/// </summary>
		public bool isTrackingPlayer {
			get {
				return _isTrackingPlayer;
			}
			set {
				_isTrackingPlayer = value;
				if (g.hasClient) {
					trackingPlayerStartPos = g.client.transform.position;
					trackingPlayerStartDist = (tf.position - g.client.tf.position).magnitude;
					startTrackingPlayerTime = Time.time;
				}
			}
		}

		private bool _isAlive = true;

		/// <summary>
		/// Reads true only while the stored flag is set and the game is in Battle, Racing or
		/// FlagCaptured, or while no Game instance exists; outside those states the entity reads as
		/// dead even after setAlive(true).
		/// </summary>
		public bool isAlive {
			get {
				return _isAlive && (Game.s == null || (Game.s.gameState == GameState.Battle || Game.s.gameState == GameState.Racing || Game.s.gameState == GameState.FlagCaptured));
			}
			set {
				_isAlive = value;
			}
		}
		[NonSerialized]
		public int curLap = 1;
		[NonSerialized]
		public int goalPathNum = 5;

		[NonSerialized]
		public Vector3 localPlanetUp = Vector3.up;
		[NonSerialized]
		public Transform tf;
		[NonSerialized]
		public Rigidbody rb;
		[NonSerialized]
		public Player player;
		[NonSerialized]
		public mgGun gun;
		[NonSerialized]
		public Flag targetFlag;
		[NonSerialized]
		public Base homeBase;
		private float timeOfLastShowHealth = 0;
		public float throttleCoef = 2;
		public float turboThrottleCoef = 1.5f;
		[NonSerialized]
		public bool isBuilt;

		[NonSerialized]
		public bool isInCamView;
		[NonSerialized]
		public float curVelMag;
		[NonSerialized]
		public bool optimized = false;
		[NonSerialized]
		public HitInfo recentHitInfo;
		[NonSerialized]
		public Flag flagAttached = null;
		[NonSerialized]
		public float prevFlagDroppedTime = 0f;
		[NonSerialized]
		public bool hasPlayer;

		//======================================SPAWNING================================
		[NonSerialized]
		public Transform spawnTF; //a.k.a. Dock
		[NonSerialized]
		public Transform startposT;
		[NonSerialized]
		public Transform startTrans;
		[NonSerialized]
		public int netID;
		[Serializable]
		public enum InjuryCause { None = 0, Suicide, Projectile, CarExplosion, CarCrush }
		[NonSerialized]
		public InjuryCause recentDeathCause = InjuryCause.None;

		/// <summary>
		/// Snapshot of the last bullet hit kept by bulletForce; rigAssemblyIndex is the RigAssembly
		/// id of the collider that was struck.
		/// </summary>
		public struct ProjectileImpact {
			public Vector3 impactDir;
			public Vector3 hitPoint;
			public float impactMag;
			public int rigAssemblyIndex;

			public ProjectileImpact(Vector3 impactDir, float impactMag, Vector3 hitPoint, int rigAssemblyID) {
				this.impactDir = impactDir;
				this.impactMag = impactMag;
				this.hitPoint = hitPoint;
				rigAssemblyIndex = rigAssemblyID;
			}
		}

		//=======================CAR-STUFF===========================================
		[NonSerialized]
		public int curPathNum = 0;
		[NonSerialized]
		public int cPathsMetCurLap = 0;

		[NonSerialized]
		public Collider[] colliders;

		//--planet--
		[NonSerialized]
		public float distToPlanet;
		[NonSerialized]
		public float distToPlanetSeaLevel;

		public GameObject healthBarObj;
		public GameObject healthBarObjGreen;

		[Space(20)]
		protected bool inited = false;
		[NonSerialized]
		public Vector3 deathPos;
		public GameObject target;
		public Transform targetTF;
		protected Collider teamForceFieldCol;

		[Header("Team Color")]
		[SerializeField]
		protected MeshRenderer[] colorRenderers = null;
		[SerializeField]
		protected Material blueMat = null;
		[SerializeField]
		protected Material redMat = null;
		[SerializeField][Range(0f, 1f)]
		protected float clientEmissive = 0.5f;
		[SerializeField][Range(0f, 1f)]
		protected float otherPlayerEmissive = 1f;

		[Header("Health")]
		public float healthRegenRate = 1f;

		//-----privates--------------------
		Nametag nametag = null;
		protected RigAssembly rigAssembly;
		protected ProjectileImpact lastImpact;
		protected CarCam m_CarCam;
		protected BotBrain m_BotBrain;
		/// <summary>
		/// Velocity captured at the moment of explode, taken from a position difference when the
		/// rigidbody reports zero speed.
		/// </summary>
		protected Vector3 rbDeathVel = Vector3.zero;
		/// <summary>
		/// Position from the previous FixedUpdate, used for apparentVel and as the fallback for the
		/// death velocity.
		/// </summary>
		protected Vector3 prevPos;
		/// <summary>
		/// These four freeze fields are filled by startFreezeMode; FixedUpdate pins the transform
		/// to the snapshot position and rotation, and stopFreezeMode restores the two velocities.
		/// </summary>
		protected Vector3 freezeAngVel = Vector3.zero;
		protected Vector3 freezeVel = Vector3.zero;
		protected Vector3 freezePos = Vector3.zero;
		protected Quaternion freezeRot = Quaternion.identity;
		/// <summary>
		/// Guards assignUpgrades so upgrades stack only once per entity.
		/// </summary>
		bool uAssigned = false;

		[Header("Special Attributes")]
		public int xpEarnedForDeath = 100;
		//-------SPEED/HANDLING-----------------------

		//-----------FUEL-------------------------
		public float armorCoef = 1;
		//======FUEL==============
		public float turboJuiceBurnRate = 30;
		public float startTurboCost = 0.3f;
		public float turboJuicePressedBenefit = 0.25f;
		public float turboJuicePressedTimeCap = 3;

		public float turboJuiceRechargeRate = 5;
		public float turboJuiceRechargeRateBot = 5;
		float showHealthbarDur = 3f;
		public float extraGrav = 0;
		/// <summary>
		/// The dock used last time; gotoBestSpawnPoint skips it so two respawns in a row do not
		/// reuse the same dock.
		/// </summary>
		Transform prevRespawnTF;

		/// <summary>
		/// Displacement over one fixed step (not per second), set in FixedUpdate and zeroed while
		/// frozen or after a jump of more than 100 units.
		/// </summary>
		public Vector3 apparentVel { get; private set; }
		/// <summary>
		/// For jets the position is pulled toward the camera by the fraction warpPosToCam; with 0.1
		/// and a camera 100 units away, the point returned lies 10 units closer. Other entity types
		/// get the plain position.
		/// </summary>
		public Vector3 warpedPos {
			get {
				if (pentityType == PentityType.Jet) {
					Vector3 warpedPosition = tf.position;
					if (GameData.s.settings.warpPosToCam > 0) {
						Vector3 warpVector = (g.cam.transform.position - warpedPosition);
						warpedPosition += warpVector * GameData.s.settings.warpPosToCam;
					}
					return warpedPosition;
				}
				return tf.position;
			}
		}

		//this property is overriden in the child object (eg. mgCar or mgSoldier)
		virtual public Vector3 bestShotPos {
			// The plain position at this level, made virtual so derived entities can supply
			// another aim point.
			get {
				return tf.position;
			}
		}

		/// <summary>
		/// Caches the components the rest of the class uses every frame; init repeats the transform
		/// and rigidbody lookups in case it runs on an object whose Awake has not run yet.
		/// </summary>
		protected void Awake() {
			g = Game.s;
			tf = transform;
			rb = GetComponent<Rigidbody>();
			m_BotBrain = GetComponent<BotBrain>();
			colliders = gameObject.GetComponentsInChildren<Collider>();
			rigAssembly = GetComponent<RigAssembly>();
			nametag = GetComponent<Nametag>();
		}

		public CarCam carCam {
			get {
				return m_CarCam;
			}
			set { m_CarCam = value; }
		}

		public BotBrain botBrain {
			get {
				return m_BotBrain;
			}
			set { m_BotBrain = value; }
		}

		/// <summary>
		/// Keeps targetTF in step with target, clearing it when the new target is null or
		/// destroyed.
		/// </summary>
		virtual public void assignTarget(GameObject newTargetObj) {
			target = newTargetObj;
			if (target) {
				targetTF = target.transform;
			}
			else {
				targetTF = null;
			}
		}

		//=========================
		//	MAIN FUNCTIONS
		//=============================

		virtual public void init() {
			// Returns at once on every call after the first, so the planet registration and
			// OnInited happen only once per entity.
			if (inited) {
				return;
			}

			inited = true;

			g = Game.s;
			rb = GetComponent<Rigidbody>();
			tf = transform;
			// The gun is searched among inactive children too, because client-only objects may
			// still be disabled at this point.
			gun = gameObject.GetComponentInChildren<mgGun>(true);

			if (g.hasPlanet) {
				g.planet.addRigidbody(rb);
			}

			OnInited.Invoke();
		}

		/// <summary>
		/// Binds the Player both ways (player.curEntity points back here) and clears the player's
		/// in-car state. The tag, client-only objects, collision mode and colliders all depend on
		/// whether this is the local client. When isOverridden is true the OnPlayerInserted event
		/// is not raised here.
		/// </summary>
		virtual public void insertPlayer(Player _player, bool isOverridden = false) {
			hasPlayer = true;
			isPickUp = false;
			player = _player;
			player.curEntity = this;
			player.drivingCar = null;
			player.isInCar = false;

			if (player.isClient) {
				gameObject.tag = "Player";
			}
			else {
				// Non-client entities get the Enemy tag; initPos also counts Enemy-tagged objects
				// to space out bot spawns.
				gameObject.tag = "Enemy"; //need this so that clients canGrabFlag is false and thwy do not steal another player's flag
			}

			foreach (GameObject obj in enableIfClient) {
				obj.SetActive(player.isClient);
			}
			foreach (GameObject obj in enableIfNotClient) {
				obj.SetActive(!player.isClient);
			}

			foreach (MonoBehaviour comp in enableCompsIfClient) {
				comp.enabled = player.isClient;
			}

			if (!player.isClient) {
				// Remote entities use the cheaper discrete collision detection; the client's
				// entity keeps whatever mode the prefab set.
				rb.collisionDetectionMode = CollisionDetectionMode.Discrete;
			}

			if (disableOtherPlayerColliders) {
				if (!player.isClient && !player.isBot) {
					enableColliders(false);
				}
			}

			if (gun != null) {
				gun.init();
			}

			// setAlive runs after the gun is initialised, so the death-toggle objects and the
			// client health bar see a ready entity.
			setAlive(true);

			if (!isOverridden) {
				OnPlayerInserted.Invoke();
			}
		}

		/// <summary>
		/// Switches every collider cached in Awake and records the state for FixedUpdate's distance
		/// toggle.
		/// </summary>
		private void enableColliders(bool b) {
			foreach (Collider col in colliders) {
				col.enabled = b;
			}
			collidersEnabled = b;
		}

		/// <summary>
		/// The name is lower-cased first, and the enemy team is "blue" for "red" and "red" for any
		/// other name, the empty one included. For the client, the enemy force field is moved to
		/// the ForceField-on layer and made faint. Otherwise this entity's colliders, wheel
		/// colliders excepted, stop colliding with its own team's field. Because the two branches
		/// are exclusive, a client whose enemy field exists skips the own-field ignore step.
		/// </summary>
		virtual public void assignTeam(string newTeamName) {
			newTeamName = newTeamName.ToLower();
			string enemyTeamName = newTeamName == "red" ? "blue" : "red";

			if (player.isClient && GameObject.FindGameObjectWithTag("ForceField-" + enemyTeamName) != null) {
				GameObject enemyField = GameObject.FindGameObjectWithTag("ForceField-" + enemyTeamName).gameObject;
				enemyField.layer = LayerMask.NameToLayer("ForceField-on");
				enemyField.SendMessage("setOrigAlpha", 0.2f);
			}
			else if (newTeamName.Length > 0 && GameObject.FindGameObjectWithTag("ForceField-" + newTeamName) != null) {
				teamForceFieldCol = GameObject.FindGameObjectWithTag("ForceField-" + newTeamName).GetComponent<Collider>();

				foreach (Collider localCol in tf.root.GetComponentsInChildren<Collider>()) {
					if (localCol.GetComponent<WheelCollider>() == null) {
						Physics.IgnoreCollision(localCol, teamForceFieldCol);
					}
				}
				Collider rootCol = tf.root.GetComponent<Collider>();
				if (rootCol != null) {
					print("rootCol=" + rootCol + "  IGNORE:" + teamForceFieldCol);
					Physics.IgnoreCollision(rootCol, teamForceFieldCol);
				}
			}

			if (newTeamName.ToLower() == "blue") {
				assignColor(GameData.s.settings.colorTeamBlue);
			}
			else if (newTeamName.ToLower() == "red") {
				assignColor(GameData.s.settings.colorTeamRed);
			}
			else {
				assignColor(Color.white);
			}

			// Renderers whose first material is not a ColorMe material get every material slot
			// replaced with a fresh copy of the blue or red material (red for any name other than
			// "blue"). Emission is white scaled by clientEmissive or otherPlayerEmissive.
			if (colorRenderers != null) {
				foreach (var mr in colorRenderers) {
					if (mr.material.name.Substring(0, 7) != "ColorMe") {
						Material[] mats = mr.materials;
						for (int i = 0; i < mats.Length; i++) {
							mats[i] = new Material(newTeamName == "blue" ? blueMat : redMat);

							Color emissiveColor = player.isClient ? (Color.white * clientEmissive) : (Color.white * otherPlayerEmissive);
							mats[i].SetColor("_EmissionColor", emissiveColor);

						}
						mr.materials = mats;
					}
				}
			}

			// Only remote entities are marked as enemies, and only once a client exists to compare
			// teams against.
			if (!player.isClient && g.hasClient) {
				player.assignIsEnemy();
			}

			onAssignTeam.Invoke(newTeamName);

			// Inactive children are included so hidden name labels are already coloured when they
			// appear.
			SkinnedColor[] nametags = GetComponentsInChildren<SkinnedColor>(true);
			foreach (var tag in nametags) {
				tag.setNameColor(newTeamName);
			}

			Nametag nametag = GetComponent<Nametag>();
			if (player.isClient) {
				// The client's own labels hang under the camera rather than the entity, so they
				// are recoloured separately.
				SkinnedColor[] clientNameTags = g.cam.transform.GetComponentsInChildren<SkinnedColor>(true);
				foreach (var tag in clientNameTags) {
					tag.setNameColor(newTeamName);
				}
			}
			if (nametag != null) {
				nametag.assignTeam(player.teamNameEnum, this);
			}
		}

		/// <summary>
		/// Only materials whose names start with ColorMe are tinted; the rest keep their colours.
		/// Reading mr.materials gives per-renderer instances, so the tint does not touch the shared
		/// asset.
		/// </summary>
		public void assignColor(Color newColor) {
			int cTotal = 0;

			if (colorRenderers == null) {
				return;
			}

			foreach (var mr in colorRenderers) {
				foreach (var mat in mr.materials) {
					cTotal++;
					if (mat.name.Substring(0, 7) == "ColorMe") {
						mat.color = newColor;
					}
				}
			}
		}

		/// <summary>
		/// Stores the most recent hit position and velocity for other code to read.
		/// </summary>
		public void assignRecentHitInfo(Vector3 pos, Vector3 vel) {
			recentHitInfo = new HitInfo(pos, vel);
		}

		/// <summary>
		/// With no transform passed in, a new spawn object is made. Arena bots go ahead of the
		/// client by 20 + 3 per Enemy-tagged object and 10 up, so with 4 enemies that is 32 units
		/// forward. Arena humans take the result of gotoBestSpawnPoint from their team base, and
		/// Race uses the race manager's start transform in place of the new object.
		/// </summary>
		public void initPos(Transform assignSpawnTF = null) {
			if (assignSpawnTF != null) {
				spawnTF = assignSpawnTF;
			}
			else {
				spawnTF = new GameObject("spawnPos" + tf.name).transform;
				if (Game.playMode == PlayMode.Arena) {
					if (player.isBot) {
						spawnTF.position = g.client.tf.position + (g.client.tf.forward * (20 + GameObject.FindGameObjectsWithTag("Enemy").Length * 3)) + Vector3.up * 10;
						spawnTF.localRotation = g.client.tf.localRotation;
					}
					else {
						Vector3 baseSpawnPos = player.teamNameEnum == TeamName.Blue ? Base.blue.spawnPos : Base.red.spawnPos;
						spawnTF.match(gotoBestSpawnPoint(baseSpawnPos));
					}
				}
				else if (Game.playMode == PlayMode.Race) {
					spawnTF = GameManagerRace.s.getStartTF();
				}
			}


			// The entity is snapped to the spawn and that pose is copied into startTrans before
			// the init-only objects are switched on.
			tf.position = spawnTF.position;
			tf.rotation = spawnTF.rotation;
			startTrans = Game.dupTrans(tf);
			for (int i = 0; i < activateOnInitObjs.Length; i++) {
				activateOnInitObjs[i].SetActive(true);
			}
		}

		/// <summary>
		/// Health goes through addHealth, so an orb gives nothing to an entity at full health;
		/// turbo is added to the driven car and capped at 100.
		/// </summary>
		public void suckOrb(Orb orb) {
			addHealth(orb.replenishHealth, InjuryCause.None);
			if (player.drivingCar) {
				player.drivingCar.turboJuice += orb.replenishTurbo;
				CarDash.s.highlightTurbo();

				if (player.drivingCar.turboJuice > 100) {
					player.drivingCar.turboJuice = 100;
				}
			}
		}

		/// <summary>
		/// Positive amounts are dropped at full health. With a player, damage to a soldier sitting
		/// in a car is ignored unless it is a car explosion, and no change applies while dead, at
		/// zero health, finished or frozen. Health is clamped at 100 but not at 0, so health 20
		/// with amount -30 gives -10 and triggers explode.
		/// </summary>
		public void addHealth(float amount, InjuryCause injuryCause = InjuryCause.None) {
			if (!g.isPlayLevel) {
				return;
			}
			if (amount > 0 && health >= 100) {
				return;
			}

			if (player) {
				if (amount < 0 && injuryCause != InjuryCause.CarExplosion && player.isInCar && player.soldier == this) {
					print(this + "  " + player.nickname + " ignoring damage because we are in a car!");

					return; //drivers can only be killed from their own car explosions that overwrite this if condition
				}

				// These guards run only when a player is set; a player-less entity skips the
				// checks.
				if (!isAlive || health <= 0 || player.botIsFinished || player.cFreezeMode != 0) {
					return;
				}

				if (nametag != null && player.isEnemy && amount < 0) {
					nametag.showEnemyTag();
				}
			}

			health += amount;
			if (health > 100) {
				health = 100;
			}


			if (health <= 0) {
				explode(injuryCause);
				// A suicide also reports self-destruction to the player, after explode has already
				// scheduled the revive.
				if (hasPlayer && injuryCause == InjuryCause.Suicide) {
					player.selfDestruct("Destroyed Themself!");
				}
			}
		}

		/// <summary>
		/// The setter keeps the UI in step by working from the change in health. Damage shows the
		/// world health bar on non-client entities and restarts the timer FixedUpdate uses to hide
		/// it again. Both bars scale on x by health/100, so 40 health gives 0.4. The status tag
		/// also receives the signed change so it can display it.
		/// </summary>
		public float health {
			get {
				return _health;
			}
			set {
				float dHealth = value - _health;
				_health = value;
				if (healthBarObj) {
					if (_health <= 0) {
						healthBarObj.SetActive(false);
					}
					else {
						if (dHealth < 0) {
							if (!hasPlayer || !player.isClient) {
								healthBarObj.SetActive(true);
								timeOfLastShowHealth = Time.time;
							}
						}
						healthBarObjGreen.transform.localScale = healthBarObjGreen.transform.localScale.newX(_health / 100f);
					}
				}
				if (statusTag) {
					if (_health <= 0) {
						if (GameData.s.settings.useCanvasHealthPanels) {
							statusTag.healthPanelObj.SetActive(false);
						}
					}
					else {
						timeOfLastShowHealth = Time.time;
						if (GameData.s.settings.useCanvasHealthPanels) {
							statusTag.healthPanelObj.SetActive(true);
						}

						statusTag.healthRect.localScale = statusTag.healthRect.localScale.newX(_health / 100f);
						statusTag.showDmg(dHealth);
					}
				}
			}
		}

		/// <summary>
		/// Turns an absolute value into a delta so every addHealth rule still applies; health 80
		/// and newHealth 50 becomes addHealth(-30).
		/// </summary>
		public void updateHealth(float newHealth, InjuryCause injuryCause = InjuryCause.None) {
			if (newHealth != health) {
				addHealth(newHealth - health, injuryCause);
			}
		}

		/// <summary>
		/// Empty at this level; being virtual, derived entities can provide the effect.
		/// </summary>
		virtual public void showDamageBlast(PlayerEntity fromEntity, mgProjectile proj, Vector3 pos) {
		}

		/// <summary>
		/// Records the cause and drops any carried flag in Arena mode, marking killedHoldingFlag
		/// for the XP bonus. It then captures the death velocity and position and disables the
		/// entity. The revive is scheduled by method name, so renaming revive breaks respawning.
		/// </summary>
		protected virtual void explode(InjuryCause injuryCause) {
			recentDeathCause = injuryCause;
			if (Game.playMode == PlayMode.Arena && flagAttached) {
				flagAttached.drop("EXPLODED from " + injuryCause.ToString());

				player.killedHoldingFlag = true;
			}

			if (rb) {
				if (rb.velocity.magnitude == 0) {
					// A resting rigidbody gives zero speed, so the velocity is rebuilt from the
					// move since the last step.
					rbDeathVel = rb.apparentVel(prevPos);
				}
				else {
					rbDeathVel = rb.velocity;
				}
			}

			if (tf == null) {
				return;
			}

			deathPos = tf.position;

			setAlive(false);

			if (player && player.isBot && m_BotBrain != null) {
				// A bot's suicide always respawns; any other bot death respawns only while
				// BotManager still allows spawns for that player.
				if (injuryCause == InjuryCause.Suicide) {
					Invoke("revive", m_BotBrain.respawnDelay);
				}
				else {
					bool maySpawn = BotManager.s.countEnemySpawn(player);
					if (maySpawn) {
						Invoke("revive", m_BotBrain.respawnDelay);
					}
					else {
						print("revive:ABORT - ALL Bots have Spawned!");
					}
				}
			}
			else {
				Invoke("revive", GameData.s.settings.respawnDelay);
			}
		}

		/// <summary>
		/// Syncs the Player's alive flag only when this is its soldier or current entity. It
		/// toggles the root collider and freezes or releases the rigidbody. The constraint is based
		/// on the isAlive getter, so outside a playable game state the body stays frozen even when
		/// alive is true.
		/// </summary>
		virtual protected void setAlive(bool alive) {
			isAlive = alive;
			if (hasPlayer && (player.soldier || player.curEntity == this)) {
				player.isAlive = alive;
			}
			if (tf.root.GetComponent<Collider>() != null) {
				tf.root.GetComponent<Collider>().enabled = alive;
			}
			rb.constraints = (isAlive ? RigidbodyConstraints.None : RigidbodyConstraints.FreezeAll);

			foreach (GameObject obj in deactivateOnDeathObjs) {
				if (obj) {
					// Objects that insertPlayer hid for this kind of entity (client-only objects
					// on remote entities, and the reverse) are skipped so a revive cannot show
					// them.
					if (!player || ((player.isClient || !enableIfClient.Contains(obj)) && (!player.isClient || !enableIfNotClient.Contains(obj)))) {
						obj.SetActive(alive);
					}
				}
			}

			if (player && player.isClient && player.curEntity == this) {

				// Panning is stopped on any alive change of the client's current entity, and the
				// canvas health bar follows the alive state.
				if (gun && gun.isPanning) {
					gun.setPanning(false);
				}
				CanvasGame.s.showHealthBar(alive);
			}

			if (!alive && hasPlayer) {
				player.deathsDone++;
			}

			if (!alive) {
				OnDeath.Invoke();
			}
		}

		/// <summary>
		/// The impact is always recorded for lastImpact; the impulse of impactForce along impactDir
		/// at the hit point is applied unless ignoreBulletForce is set.
		/// </summary>
		public void bulletForce(Vector3 impactDir, Vector3 hitPoint, Collider rigCollider, mgProjectile proj) {
			int curRigAssemblyIndex = rigAssembly.getID(rigCollider.transform);

			lastImpact = new ProjectileImpact(impactDir, proj.impactForce, hitPoint, curRigAssemblyIndex);
			if (!ignoreBulletForce) {
				rb.AddForceAtPosition(impactDir * proj.impactForce, hitPoint, ForceMode.Impulse);
			}
		}
		public bool ignoreBulletForce = false;


		/// <summary>
		/// setAlive runs first so the entity is live before health is restored. Assigning health
		/// directly goes through the setter, which refreshes the bars and status tag. Then the bot
		/// brain and the player are revived, and a client that is still in a car gets its camera
		/// moved back to the car.
		/// </summary>
		protected virtual void revive() {
			setAlive(true);

			if (hasPlayer && player.cFreezeMode != 0) {
				stopFreezeMode();
			}

			health = 100;
			addHealth(100, InjuryCause.None);

			if (botBrain) {
				botBrain.revive();
			}
			if (hasPlayer) {
				player.revive();
				if (player.isClient && player.isInCar) {
					carCam.moveCamToCar();
				}
			}

			OnRevived.Invoke();
		}

		//=========UPGRADES--------------------------
		public void assignUpgrades(int[] upgrades) {
			// Each upgrade level is read by index, so the array needs an entry at every Game.k
			// index. Example: speed level 2 with speedUpgradeInfluence 0.1 turns throttleCoef 2
			// into 2 * 1.2 = 2.4. Shield lowers armorCoef by influence * level with a floor of
			// 0.1, and turbo adds level * 0.065 * turboInfluence.
			if (uAssigned) {
				Debug.LogError("OOPS!: upgrades are already Assigned!!!");
				return;
			}

			uAssigned = true;

			if (upgrades[Game.kSpeed] > 0) throttleCoef *= 1f + (upgrades[Game.kSpeed] * GameData.s.settings.speedUpgradeInfluence);
			if (upgrades[Game.kGunDamage] > 0) damageUpgrade = upgrades[Game.kGunDamage];
			if (upgrades[Game.kGunRecharge] > 0) gunRechargeUpgrade = upgrades[Game.kGunRecharge];
			if (upgrades[Game.kShield] > 0) {
				armorCoef -= GameData.s.settings.armorUpgradeInfluence * upgrades[Game.kShield];
				if (armorCoef < 0.1f) {
					Debug.LogError("WARNING:  armorCoef<0.1  ABORT!!");
					armorCoef = 0.1f;
				}
			}
			if (upgrades[Game.kShieldRecharge] > 0) healthRegenRate += upgrades[Game.kShieldRecharge] * GameData.s.settings.armorRechargeUpgradeInfluence;
			if (upgrades[Game.kTurbo] > 0) turboThrottleCoef += upgrades[Game.kTurbo] * 0.065f * GameData.s.settings.turboInfluence;
			if (upgrades[Game.kTurboRecharge] > 0) turboJuiceRechargeRate += upgrades[Game.kTurboRecharge] * GameData.s.settings.turboRechargeInfluence;
		}

		/// <summary>
		/// Revives, then zeroes both velocities so no motion carries into the new round. It may
		/// move the entity to a random point within 50 units of its base, without centring or edge
		/// padding.
		/// </summary>
		public virtual void beginNextRound() {
			revive();
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;

			if (GameData.s.curMapInfo.newRoundSpawnNearBase) {
				tf.position = getRndSpawnPosNear(homeBase.pos, 50, false, false);
				// Looking along its own forward keeps the heading but resets the up vector to
				// world up.
				tf.LookAt(tf.position + tf.forward);
			}

			if (player.isInCar) {
				player.drivingCar.turboJuice = 100;
			}
		}

		/// <summary>
		/// Snapshots motion and pose for FixedUpdate to hold. A large positive cFreezeMode sends
		/// FixedUpdate into its pinning branch and makes addHealth ignore every change; the gun is
		/// reset and the radar hidden.
		/// </summary>
		public virtual void startFreezeMode() {
			freezeVel = rb.velocity;
			freezeAngVel = rb.angularVelocity;
			freezePos = tf.position;
			freezeRot = tf.localRotation;
			isAlive = false;
			player.cFreezeMode = 999999;

			if (gun) {
				gun.reset();
			}

			if (Radar.s) {
				Radar.s.setVisible(false);
			}
		}

		/// <summary>
		/// Restores the saved velocities; the position needs no restore because FixedUpdate held it
		/// at the snapshot the whole time.
		/// </summary>
		public virtual void stopFreezeMode() {
			rb.velocity = freezeVel;
			rb.angularVelocity = freezeAngVel;

			isAlive = true;
			player.cFreezeMode = 0;

			if (Radar.s) {
				Radar.s.setVisible(true);
			}
		}

		/// <summary>
		/// Returns the XP for killing this entity and, as a side effect, spawns death orbs at
		/// deathPos, so each call adds more orbs. Bonuses come from the victim's Player. Trace with
		/// upgrades off and no assist: base 100, killsWon 2 adds 200 for 300, and secsSinceKilled
		/// 100 scales it by 0.5 to 150. That stays above the floor of 10, so a client killer with
		/// earnXPcoef 1 gets 150.
		/// </summary>
		public int getXPEarnedForKill(PlayerEntity pentityKiller) {
			int xpEarned = xpEarnedForDeath;

			if (deathOrbPrefab) {
				int numOrbs = Mathf.RoundToInt(xpEarned * deathOrbCountCoef);

				for (int i = 0; i < numOrbs; i++) {
					Instantiate(deathOrbPrefab, deathPos, Quaternion.identity);
				}
			}

			if (Game.upgradesEnabled) {
				xpEarned += player.curLevel * 4; //veteran bonus
				xpEarned += XpMath.LevelDiffBonus(g.client.curLevel, player.curLevel);
			}

			//---------------KILL-STREAK------------------
			int killStreakBonus = Mathf.Clamp(player.killsWon * 100, 0, 1000);
			xpEarned += killStreakBonus;

			//------------super-assist----------------
			if (Game.arenaMode == ArenaMode.CaptureTheFlag) {
				// Applies in Capture the Flag when the flagger of the client's enemy team is a
				// remote entity. Within 3000 units the bonus is (3000 - distance) * 0.2 plus twice
				// the XP so far, so at 1000 units with 300 XP it adds 400 + 600.
				PlayerEntity enemyFlagger = g.getTeamFlagger(g.client.enemyTeamName);
				if (enemyFlagger != null) {
					if (!enemyFlagger.player.isClient) {
						float distToFlagger = Vector3.Distance(tf.position, enemyFlagger.tf.position);
						if (distToFlagger < 3000) {		// if we get within a certain range
							int assistBonus = Mathf.FloorToInt((3000 - distToFlagger) * 0.2f);
							assistBonus += Mathf.FloorToInt(xpEarned * 2);                          // times 2 reward
							if (pentityKiller.player.isClient) g.inform("Flagger Assist Bonus: +" + assistBonus.ToString() + "XP");
							xpEarned += assistBonus;
						}
					}

				}

			}
			//======QUICK COLLECTION BONUS===============
			if (xpEarned > 0 && player.secsSinceKilled < 200) {
				xpEarned = (int)(xpEarned * (player.secsSinceKilled * 0.005f));
			}

			if (xpEarned < 10) xpEarned = 10;

			if (player.killedHoldingFlag) xpEarned = Mathf.RoundToInt(xpEarned * Game.xpEarnedForKillingFlagHolderCoef);
			// A non-client killer turns the XP into the client's share, dmgLocalPlayerCaused
			// percent of it and capped at the full amount; 150 XP with 40 gives 60. A share of 10
			// or less returns 0.
			if (!(pentityKiller.player.isClient)) {
				int otherPlayerXP = Mathf.FloorToInt(xpEarned * player.dmgLocalPlayerCaused * 0.01f);
				if (otherPlayerXP > xpEarned) otherPlayerXP = xpEarned;
				xpEarned = otherPlayerXP; //divert xp
				if (xpEarned <= 10) {
					return 0;
				}
			}

			// Bot victims are worth an eighth, rounded.
			if (player.isBot) {
				xpEarned = Mathf.RoundToInt(xpEarned / 8f);
			}

			xpEarned = Mathf.RoundToInt(xpEarned * GameData.s.settings.earnXPcoef);

			return xpEarned;
		}

		//=====FLAGS=================================================================

		virtual protected void OnTriggerEnter(Collider col) {
			// Only the client's own entity reacts, and pickups never do. Touching the enemy team's
			// flag grabs it, and entering the own base trigger while carrying a flag scores it.
			if (player == null) return;

			if (player.isClient && !isPickUp) { //isPickup disables trigger
				if (Game.playMode == PlayMode.Arena && isAlive && canGrabFlag && col.name == "flag-" + player.enemyTeamName) {
					Flag flag = col.gameObject.GetComponent<Flag>();
					grabFlag(flag);
				}
				if (col.name == "baseTrig-" + player.teamName) {
					if (flagAttached) {
						if (player.isBot) {
							BotManager.s.flagWon(this);
						}
						else {
							GameManager.s.ClientWonFlag();
						}
					}
				}
			}
		}

		/// <summary>
		/// Ignored outside Battle and FlagCaptured, and while a flag is already carried, so a
		/// second flag cannot be attached.
		/// </summary>
		public void grabFlag(Flag flag) {
			if (g.gameState != GameState.Battle && g.gameState != GameState.FlagCaptured) {
				print("IGNORING grabFlag:  because GameState is not in a playable state!");
				return;
			}

			if (!flagAttached) {
				flag.attachTo(this, "OnTriggerEnter: " + player.nickname);
			}
		}
		//====SPAWNING===========
		public PosRot gotoBestSpawnPoint(Vector3 relativePos)
		{
			// Moves this entity to a spawn and returns the pose it ended at, after zeroing its
			// velocities so it does not arrive still moving. Standby lifts it 500 units and
			// pickups return to spawnTF. For client and bot entities the home base is used when
			// near enough, and otherwise the nearest acceptable dock.
			if (rb) {
				rb.velocity = Vector3.zero;
				rb.angularVelocity = Vector3.zero;
			}

			if (Game.playMode == PlayMode.Standby) {
				print("No play mode, so reset high up into air");
				tf.position = new Vector3(tf.position.x, tf.position.y + 500, tf.position.z);
				return new PosRot(tf.position, Quaternion.identity);
			}

			if (isPickUp) {
				tf.position = spawnTF.position;
				tf.rotation = spawnTF.rotation;
				return new PosRot(tf.position, Quaternion.identity);
			}

			if (player.isBot) {
				botBrain.cStuckframes = 0;
			}

			Transform bestSpawnTF = null;
			float closestDist = 999999;

			Transform spawnsParent = GameManager.s.spawnsParent;
			if (player.isClient || player.isBot) {
				// Entities already within respawnInBaseMinDist of their home spawn point respawn
				// at the base spawn itself.
				if (GameData.s.curMapInfo.respawnInBaseMinDist > 0) {
					if (tf.position.DistTo(homeBase.spawnPos) <= GameData.s.curMapInfo.respawnInBaseMinDist) {
						tf.position = homeBase.spawnPos;
						tf.rotation = homeBase.spawnRot;
						return new PosRot(tf.position, tf.rotation);
					}
				}

				Vector3 spawnPosOffset = Vector3.zero;
				if(GameData.s.settings.isSoccarGame) {
					// In soccar games the team spawn child is used directly; if the child cannot
					// be found, the fallback to spawnTF below applies.
					bestSpawnTF = player.teamNameEnum == TeamName.Blue ? spawnsParent.Find("spawnPos_blue") : spawnsParent.Find("spawnPos_red");
				}
				else { 
				//-----------use closest dock-------------------------

				if (spawnsParent) {
					foreach (Transform tTrans in spawnsParent) {
						// The loop stops at the first destroyed child instead of skipping it.
						if (tTrans == false) break;
						if (tTrans != prevRespawnTF) {
							float tDist = Vector3.Distance(relativePos, tTrans.position);
							float minRespawnDist = isVehicle ? GameData.s.settings.carMinRespawnDist : GameData.s.settings.soldierMinRespawnDist;
							// The dock nearest relativePos is picked, but only among docks farther
							// away than the minimum respawn distance for a car or soldier, and not
							// the previous dock.
							if (tDist > minRespawnDist && tDist < closestDist) {
								closestDist = tDist;
								bestSpawnTF = tTrans;
							}
						}
					}

					if (bestSpawnTF) {
						float distToBase = Vector3.Distance(relativePos, spawnTF.position);
						// Vehicles use their own spawn when the best dock is more than 1.5 times
						// the base distance. With the base 100 away, a dock at 160 loses, since
						// 160 > 150. The 15-up and random sideways offset keeps cars from landing
						// exactly on the spawn point.
						if (isVehicle && closestDist > distToBase * 1.5f) {
							print("Base*1.5f is closer than closestDist: " + closestDist + "     distToBase=" + distToBase);
							bestSpawnTF = spawnTF;
							spawnPosOffset = (Vector3.up * 15) + (tf.right * UnityEngine.Random.Range(-10f, 10f));
						}
					}
					else {
						bestSpawnTF = spawnTF;
					}
				}
				else {
					// Without a spawn parent, a random terrain point near the current position is
					// used, pushed toward the centre and padded away from the edges.
					tf.position = getRndSpawnPosNear(tf.position, GameData.s.settings.carMinRespawnDist, true, true);
					if (GameManager.s.spawnTerrain) {
						lookAtCenterTerrain();
					}

					return new PosRot(tf.position, tf.rotation);
				}
			}

				if (bestSpawnTF) {
					tf.position = bestSpawnTF.transform.position + spawnPosOffset;
					tf.rotation = bestSpawnTF.transform.rotation;
					// Recorded so the next respawn skips this dock.
					prevRespawnTF = bestSpawnTF;

					tf.rotation = bestSpawnTF.transform.rotation;
				}
				else {
					print(this + " No ideal spawn point found in within min/max range, so spawning at: " + spawnTF);
					tf.position = spawnTF.position;
					tf.rotation = spawnTF.rotation;
				}
			}
			else
			if (g.gameState == GameState.Racing) {
				// Other racing entities are put back on the track by their car instead of a spawn
				// point.
				player.drivingCar.resetToTrack();
			}
			else if (spawnTF != null) {
				tf.position = spawnTF.position;
				tf.rotation = spawnTF.rotation;
			}

			return new PosRot(tf.position, tf.rotation);
		}

		/// <summary>
		/// The centre is built from the terrain's x size on both axes, and newY makes the turn
		/// yaw-only, so the entity does not pitch toward the ground. db.cube marks the target.
		/// </summary>
		private void lookAtCenterTerrain() {
			Terrain terrain = GameManager.s.spawnTerrain;
			Vector3 pos = terrain.transform.position;
			float sWidth = terrain.terrainData.size.x;
			Vector3 tPos = pos + new Vector3(sWidth / 2, 0, sWidth / 2);
			db.cube(tPos, 1.02f);

			tf.LookAt(tPos.newY(tf.position.y));
		}

		private Vector3 getRndSpawnPosNear(Vector3 nearPos, float areaSize = 0, bool preferCenter = false, bool usePadding = true) {

			// The result sits 30 units above the sampled ground, or 4000 above nearPos.y for jets
			// of type mgCar. Without any terrain, the span is three car respawn distances and the
			// height is the current height.
			float minY = 30;
			if (GetType() == typeof(mgCar) && pentityType == PentityType.Jet) {
				minY = nearPos.y + 4000;
			}

			Terrain terrain = GameManager.s.spawnTerrain;
			if (terrain == null) {
				terrain = Terrain.activeTerrain;
			}

			Vector3 pos = terrain ? terrain.transform.position : Vector3.up * tf.position.y;
			float sWidth = terrain ? terrain.terrainData.size.x : GameData.s.settings.carMinRespawnDist * 3;

			// An areaSize of 0 means a third of the terrain width.
			if (areaSize == 0) areaSize = sWidth / 3;

			if (preferCenter) {
				Vector3 tPos = pos + new Vector3(sWidth / 2, 0, sWidth / 2);
				// preferCenter shifts the origin by areaSize toward the terrain centre before the
				// random offset.
				nearPos += (tPos - nearPos).normalized * areaSize;
			}

			// The random vector is normalised, so the offset always has length areaSize and only
			// its direction varies.
			Vector3 offset = (Vector3.one.rnd(sWidth, true).normalized * areaSize);
			Vector3 newPos = nearPos + offset;

			Vector3 diff = newPos - pos;
			// Keeps x and z inside a border of 20% of the width. With width 1000 and the terrain
			// at 0, x is held between 200 and 800.
			if (usePadding) {
				float padding = sWidth * 0.2f;
				if (diff.x < padding) newPos.x = pos.x + padding;
				else if (diff.x > sWidth - padding) newPos.x = pos.x + sWidth - padding;

				if (diff.z < padding) newPos.z = pos.z + padding;
				else if (diff.z > sWidth - padding) newPos.z = pos.z + sWidth - padding;
			}

			// SampleHeight is measured from the terrain's own position, so the terrain's y is
			// added back.
			newPos.y = terrain ? terrain.SampleHeight(newPos) + pos.y : tf.position.y;

			newPos.y += minY;

			return newPos;
		}

		virtual protected void FixedUpdate() {
			// Extra gravity is applied as an acceleration, so mass does not change it.
			if (extraGrav != 0) {
				rb.AddForce(Vector3.down * extraGrav, ForceMode.Acceleration);
			}

			Vector3 posInView = g.cam.transform.InverseTransformPoint(tf.position);
			// Only checks that the entity is in front of the camera plane, not inside the view
			// frustum.
			isInCamView = posInView.z > 0;


			if (!hasPlayer) {
				return;
			}

			//---------freeze-----------
			if (player.cFreezeMode > 0) {
				rb.velocity = Vector3.zero;
				rb.angularVelocity = Vector3.zero;
				tf.position = freezePos;
				tf.localRotation = freezeRot;
				apparentVel = Vector3.zero;
				return;
			}
			//----no-freeze---------
			else {
				// Keeps the rigidbody constraints in step with isAlive, which can change without
				// setAlive when the game state changes.
				if (isAlive && rb.constraints == RigidbodyConstraints.FreezeAll) {
					rb.constraints = RigidbodyConstraints.None;
				}
				else if (!isAlive && rb.constraints == RigidbodyConstraints.None) {
					rb.constraints = RigidbodyConstraints.FreezeAll;
				}
			}

			apparentVel = tf.position - prevPos;
			// A move of more than 100 units in one step is treated as a teleport and not as
			// motion.
			if (apparentVel.magnitude > 100f) {
				apparentVel = Vector3.zero;
			}

			prevPos = tf.position;

			// Regeneration is per second scaled by the step; at rate 1 and a 0.02 s step, 0.02
			// health is added, and addHealth drops it at full health.
			addHealth(healthRegenRate * Time.fixedDeltaTime, InjuryCause.None);

			// Remote entities hide their health displays once showHealthbarDur seconds pass
			// without damage.
			if (!player.isClient && Time.time - timeOfLastShowHealth > showHealthbarDur) {
				if (healthBarObj && healthBarObj.activeSelf) {
					healthBarObj.SetActive(false);
				}

				if (GameData.s.settings.useCanvasHealthPanels && statusTag.healthPanelObj && statusTag.healthPanelObj.activeSelf) {
					statusTag.healthPanelObj.SetActive(false);
				}
			}

			distToCam = Vector3.Distance(tf.position, g.cam.transform.position);

			if (!g.hasClient || tf == null || g.client.tf == null) {
				return;
			}
			distToPlayer = 0;
			if (!player.isClient) {
				distToPlayer = Vector3.Distance(tf.position, g.client.tf.position);
				// Remote human entities keep colliders on only within 100 units of the client.
				if (disableOtherPlayerColliders && !player.isBot) {
					if (distToPlayer < 100 && !collidersEnabled) {
						enableColliders(true);
					}
					else if (distToPlayer >= 100 && collidersEnabled) {
						enableColliders(false);
					}
				}
			}

			if (g.hasPlanet) {
				// localPlanetUp is normalised only after the raw offset has been used, and
				// distToPlanetSeaLevel is the distance minus the planet radius.
				localPlanetUp = tf.position - g.planet.tf.position;

				distToPlanet = (tf.position - g.planet.tf.position).magnitude;
				distToPlanetSeaLevel = distToPlanet - g.planet.radius;
				localPlanetUp.Normalize();
			}

			if (rb) {
				curVelMag = rb.velocity.magnitude;
			}

			//-------optimization, can't see so ignore physics sim--------------
			if (!player.isBot) {
				// Remote human entities that are behind the camera, farther than 500 units, or
				// farther than five times the average frame rate are marked optimized, except on
				// every 40th frame. Bots are always marked not optimized.
				if (!player.isClient && (!isInCamView || distToCam > 500 || distToCam > Framerate.s.fpsAvg * 5) && Game.s.cFrame % 40 != 0) {
					optimized = true;
					return;
				}
				}
			else {
				optimized = false;
			}

			//---------------------------------------END INTERNAL FIXED-----------------------------------------------------
		}

		/// <summary>
		/// While the player occupies another entity, this one follows that entity's pose. The
		/// client's canvas health bar shows the car's health when driving and this entity's
		/// otherwise.
		/// </summary>
		virtual protected void Update() {
			if (hasPlayer) {
				if (player.curEntity != this) {
					tf.position = player.curEntity.tf.position;
					tf.rotation = player.curEntity.tf.rotation;
				}

				if (player.isClient) {
					float healthToUse = player.drivingCar ? player.drivingCar.health : health;
					CanvasGame.s.healthRect.localScale = new Vector3(healthToUse / 100f, 1f, 1f);
                }
			}

		}

		/// <summary>
		/// Null-safe wrapper over the Transform overload.
		/// </summary>
		public void showChildren(GameObject obj, bool show) {
			if (obj == null) {
				return;
			}

			showChildren(obj.transform, show);
		}

		/// <summary>
		/// Toggles renderers on obj and up to three levels of descendants; objects nested deeper
		/// are left unchanged.
		/// </summary>
		public void showChildren(Transform obj, bool show) {
			if (obj == null) {
				return;
			}

			if (obj.GetComponent<Renderer>()) {
				obj.GetComponent<Renderer>().enabled = show;
			}

			for (int i = 0; i < obj.transform.childCount; i++) {
				Transform trans = obj.transform.GetChild(i);
				if (trans.GetComponent<Renderer>()) {
					trans.GetComponent<Renderer>().enabled = show;
				}
				for (int m2 = 0; m2 < trans.transform.childCount; m2++) {
					Transform trans2 = trans.transform.GetChild(m2);
					if (trans2.GetComponent<Renderer>()) {
						trans2.GetComponent<Renderer>().enabled = show;
					}
					for (int m3 = 0; m3 < trans2.transform.childCount; m3++) {
						Transform trans3 = trans2.transform.GetChild(m3);
						if (trans3.GetComponent<Renderer>()) {
							trans3.GetComponent<Renderer>().enabled = show;
						}
					}
				}

			}
		}
	}
}
