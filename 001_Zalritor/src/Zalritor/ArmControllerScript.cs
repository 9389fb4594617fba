/*
 * Drives one soldier's arm-and-weapon model. Each frame it copies the animator's layer-0 state
 * into flags. It then combines those flags with mgGun.isFiring and mouse input to pick the firing
 * path for the configured weapon kind: semi-automatic, automatic, shotgun, projectile,
 * flamethrower, minigun, grenade launcher, grenade or melee. Bullet paths aim through mgGun by
 * setting its firePoint and shootDir and calling mgGun.Shoot, while this component plays
 * animation, sound, muzzle flash and casing effects. Shots decrement currentAmmo, reaching zero
 * starts Reload, and the magazine refills only when AnimationCheck sees the animator in the Reload
 * state.
 */
using UnityEngine;
using System.Collections;

namespace Zalritor
{
	public class ArmControllerScript : GunController, IShooter
	{
		/// <summary>
		/// Weights the square root of mgGun.pentity's speed in getSpread; at 0, movement does not
		/// widen spread.
		/// </summary>
		[SerializeField] private float spreadSizeVelCoef = 0.1f;
		
		public mgProjectile projectilePrefab;


		/// <summary>
		/// Reloads do not draw from this count: RefillAmmo restores currentAmmo straight from
		/// ShootSettings.ammo.
		/// </summary>
		private int _totalAmmo;
		public override int totalAmmo {
			get => _totalAmmo;
			set => _totalAmmo = value;
		}

		/// <summary>
		/// Rounds left in the magazine. Shoot, ShotgunShoot and ProjectileShoot take one per call
		/// and the flamethrower takes one per frame; Update treats exactly 0 as empty.
		/// </summary>
		private int _currentAmmo;
		public override int currentAmmo {
			get => _currentAmmo;
			set => _currentAmmo = value;
		}

		
		/// <summary>
		/// Magazine capacity, the same value RefillAmmo writes into currentAmmo.
		/// </summary>
		public int maxAmmo => ShootSettings.ammo;

		//! Weapon name
		public string weaponName;

		#region Color
		[Header("Colorize")]
		public Renderer teamColorRenderer;
		/// <summary>
		/// init picks one of these two sleeve materials from the player's team name.
		/// </summary>
		public Material gunSleevesBlue;
		public Material gunSleevesRed;
		#endregion

		#region Animation & Gun Handling
		[Space(10)]

        private Animator anim;
		
		/// <summary>
		/// isReloading, isShooting, isAimShooting, isDrawing and isMeleeAttacking are set by
		/// AnimationCheck from the animator state at the start of each Update; outOfAmmo is set
		/// from currentAmmo near the end of Update.
		/// </summary>
		private bool isReloading;
		private bool outOfAmmo;
		private bool isShooting;
		private bool isAimShooting;
		private bool isDrawing;
		private bool isRunning;
		private bool isJumping;
		private bool isMeleeAttacking;
		
		/// <summary>
		/// True only while the animator is in "Spin", so minigun bullets wait for the spin-up
		/// animation to finish.
		/// </summary>
		private bool enableMinigunShooting;

		/// <summary>
		/// Melee attack choice, rerolled to 1, 2 or 3 every frame for melee weapons.
		/// </summary>
		private int randomAttackAnim;
		#endregion

        #region Gun Stats, FOV, Recoil
		/// <summary>
		/// Time.time of the last automatic or minigun shot; both paths share it for rate limiting.
		/// </summary>
		private float lastFired;
        #endregion

        #region Settings
        [System.Serializable]
		public class meleeSettings
		{
            #region Melee Weapons
            [Header("Melee Weapons")]
			public bool isMeleeWeapon;
			#endregion
		}

		[System.Serializable]
		public class shootSettings
		{
			#region Ammo
			/// <summary>
			/// ammo is the magazine size that RefillAmmo restores and that GunSwitchScript shows at
			/// startup.
			/// </summary>
			[Header("Ammo")]
			public int ammo;
			public int totalAmmo;
			#endregion

			#region Fire Rate & Bullet Settings
			/// <summary>
			/// fireRate is in shots per second, because the automatic and minigun paths wait 1 /
			/// fireRate seconds: 10 gives 0.1 s between shots, and 0 gives an infinite interval, so
			/// nothing fires.
			/// </summary>
			[Header("Fire Rate & Bullet Settings")]
			public bool automaticFire;
			
			//! Used for Automatic Weapons only
			public float fireRate;
            #endregion

            #region Shotgun Settings
            [Header("Shotgun Settings")]
            public bool isShotgun;
            #endregion

            #region Projectile Weapon Settings
			/// <summary>
			/// projectile is the prefab spawned per shot; currentProjectile is the loaded-round
			/// model that ProjectileShoot hides after firing and shows again after reloadTime, so
			/// it must be assigned for projectile weapons.
			/// </summary>
			[Header("Projectile Weapon Settings")]
            public bool projectileWeapon;
			public bool grenadeLauncher;
			public Transform projectile;
			public Transform currentProjectile;
			public float reloadTime;
			#endregion

			#region Grenade Settings
			[Header("Grenade Settings")]
			public bool isGrenade;
			#endregion

			#region Flamethrower Settings
			[Header("Flamethrower Settings")]
			public bool flamethrower;
			#endregion

			#region Minigun Settings
			[Header("Minigun Settings")]
			public bool minigun;
			#endregion

			public float damage = 1f;
			public float aimedFOV = 35f;
			[Space(10)]
			public int bulletVelocity = 100;
			public float bulletDistance = 500f;
			public float bulletForce = 500f;
			/// <summary>
			/// spreadSize is the base of getSpread before the 0.03 scale; pellets is how many
			/// mgGun.Shoot calls one ShotgunShoot makes for a single round of ammo.
			/// </summary>
			public float spreadSize = 2f;
			public int pellets = 30;
			public float throwDelay = 0.15f;
			public float hideGrenadeTimer = 0.75f;
			public float showGrenadeTimer = 0.75f;
		}

		[System.Serializable]
		public class reloadSettings
		{
			#region Reload Info
			/// <summary>
			/// When casingOnReload is set, casings spawn on Reload instead of on each shot, in both
			/// cases casingDelay seconds later.
			/// </summary>
			[Header("Reload Settings")]
			public bool casingOnReload;
			public float casingDelay;
			#endregion

			#region Use a Bullet in Mag
			[Header("Bullet In Mag")]
			public bool hasBulletInMag;
			/// <summary>
			/// Hidden by Reload only when reloading from empty, then shown again by
			/// BulletInMagTimer after enableBulletTimer seconds.
			/// </summary>
			public Transform[] bulletInMag;
			#endregion

			#region Useses Actual Cartridges
			/// <summary>
			/// With usesInsert, isReloading stays true after the Reload state ends until the
			/// animator returns to Idle.
			/// </summary>
			[Header("Bullet Or Shell Insert")]
			public bool usesInsert;
			public float enableBulletTimer = 1f;
			#endregion
		}

		[System.Serializable]
		public class impactTags
		{
            #region Impact Tags
            [Header("Impact Tags")]
			public string metalImpactStaticTag = "Metal (Static)";
			public string metalImpactTag = "Metal";
			public string woodImpactStaticTag = "Wood (Static)";
			public string woodImpactTag = "Wood";
			public string concreteImpactStaticTag = "Concrete (Static)";
			public string concreteImpactTag = "Concrete";
			public string dirtImpactStaticTag = "Dirt (Static)";
			public string dirtImpactTag = "Dirt";
			#endregion
		}

		[System.Serializable]
		public class components
		{
			#region Muzzleflash Holders
			[Header("Muzzleflash Holders")]
			public bool useMuzzleflash;
			public GameObject sideMuzzle;
			public GameObject topMuzzle;
			public GameObject frontMuzzle;
			/// <summary>
			/// With useMuzzleflash on, this array must be non-empty, because MuzzleFlash indexes it
			/// with Random.Range(0, Length).
			/// </summary>
			public Sprite[] muzzleflashSideSprites;
			#endregion

			#region Light Front
			[Header("Light Front")]
			public bool useLightFlash;
			public Light lightFlash;
			#endregion

			#region Particle System Stuff
			[Header("Particle System")]
			public bool playSmoke;
			public ParticleSystem smokeParticles;
			public bool playSparks;
			public ParticleSystem sparkParticles;
			public bool playTracers;
			public ParticleSystem bulletTracerParticles;
			#endregion

			#region Melee Components
			[Header("Melee Components")]
			public GameObject weaponTrail;
			#endregion
		}

		[System.Serializable]
		public class prefabs
		{
            #region Prefabs
            [Header("Prefabs")]
            public Transform casingPrefab;
			#endregion

			#region Metal
            [Header("Metal")]
			[Header("Bullet Impacts & Tags")]
			public Transform metalImpactStaticPrefab;
			public Transform metalImpactPrefab;
			#endregion

			#region Wood
			[Header("Wood")]
            public Transform woodImpactStaticPrefab;
			public Transform woodImpactPrefab;
			#endregion

			#region Concrete
			[Header("Concrete")]
			public Transform concreteImpactStaticPrefab;
			public Transform concreteImpactPrefab;
			#endregion

			#region Dirt
			[Header("Dirt")]
			public Transform dirtImpactStaticPrefab;
			public Transform dirtImpactPrefab;
			#endregion
		}

		[System.Serializable]
		public class spawnpoints
		{
            #region Spawnpoints
            [Header("Spawnpoints")]
            public Transform[] casingSpawnPoints;
			public Transform bulletSpawnPoint;
			#endregion
		}

		[System.Serializable]
		public class audioClips
		{
			#region AudioSource
			[Header("Audio Source")]
			public AudioSource mainAudioSource;
			#endregion

			#region Audio Clips
			[Header("Audio Clips")]
			public AudioClip shootSound;
			public AudioClip reloadSound;
            #endregion
        }

		public  meleeSettings MeleeSettings;
		public  shootSettings ShootSettings;
       public reloadSettings ReloadSettings;
       public impactTags ImpactTags;
       public components Components;
       public prefabs Prefabs;
       public spawnpoints Spawnpoints;
       public audioClips AudioClips;

       /// <summary>
       /// True while the Reload state plays and cleared by AnimationCheck; GunSwitchScript ignores
       /// number keys while it is set.
       /// </summary>
       public bool noSwitch;
       #endregion

      /// <summary>
      /// Only grenade weapons report that they can throw.
      /// </summary>
      public override bool CanThrowGrenade()
       {
           return ShootSettings.isGrenade;
       }


      public override mgProjectile projectile => projectilePrefab;
       
       public override bool isAiming { get; set; }

       /// <summary>
       /// base.init runs first so soldier and mgGun are set; a team name of exactly "red" gets red
       /// sleeves, and any other value gets blue.
       /// </summary>
       public override void init(mgSoldier soldier)
       {
           base.init(soldier);
            teamColorRenderer.sharedMaterial = soldier.gun.player.teamName == "red" ? gunSleevesRed : gunSleevesBlue;
       }

       /// <summary>
       /// Activating the object runs OnEnable, which clears any muzzle flash left on when the gun
       /// was last hidden.
       /// </summary>
       public override void equip(bool b)
       {
           gameObject.SetActive(b);
       }

       public override bool CanShoot()
       {
           return true;
       }

       public override void SetMeleeMode(bool b)
       {
           print("SetMeleeMode: " + b.ToString());
       }

       protected override void Awake()
		{
           // GunController.Awake fills currentAmmo from clipSize, and RefillAmmo right after
           // replaces that with ShootSettings.ammo, so the inspector magazine size wins.
           base.Awake();
           anim = GetComponent<Animator>();

            RefillAmmo();

            // Plain bullet guns, including shotgun and minigun, start with all three muzzle
            // sprites hidden until MuzzleFlash shows them.
            if (ShootSettings.projectileWeapon == false && MeleeSettings.isMeleeWeapon == false && ShootSettings.isGrenade == false && ShootSettings.grenadeLauncher == false && ShootSettings.flamethrower == false) {
				Components.sideMuzzle.GetComponent<SpriteRenderer>().enabled = false;
				Components.topMuzzle.GetComponent<SpriteRenderer>().enabled = false;
				Components.frontMuzzle.GetComponent<SpriteRenderer>().enabled = false;
			}

			if (MeleeSettings.isMeleeWeapon == false && ShootSettings.isGrenade == false) {
				Components.lightFlash.GetComponent<Light>().enabled = false;
			}

			// Melee attacks in Update call Play without setting a clip, so the shoot sound is
			// loaded here once.
			if (MeleeSettings.isMeleeWeapon) {
				AudioClips.mainAudioSource.clip = AudioClips.shootSound;
				Components.weaponTrail.GetComponent<TrailRenderer>().enabled = false;
			}
		}


        /// <summary>
        /// AnimationCheck runs first so every firing gate sees this frame's animator state. The
        /// ammo check comes after all firing paths, so a shot that empties the magazine starts
        /// Reload in the same frame. Everything after the isClient return runs only for the local
        /// client: aiming, grenade throwing, manual reload, animation speed and jump.
        /// </summary>
        void Update()
		{
			// A dead soldier skips everything, including the empty-magazine reload.
			if (soldier.player.curEntity.isAlive == false)
				return;

			if (MeleeSettings.isMeleeWeapon) {
				randomAttackAnim = Random.Range(1, 4);
            }

			AnimationCheck();

            //! Shooting Buttons / Functions
			if (mgGun.isFiring) {
				// For a player, a press this frame gives one shot per click; a bot passes this
				// check every frame while firing, so only the animation gates such as isShooting
				// during "Fire" pace it.
				if (Input.GetMouseButtonDown(0) || soldier.player.isBot) {
					if (ShootSettings.automaticFire == false) {
						if (isReloading == false) {
							if (outOfAmmo == false) {
								if (isShooting == false) {
									if (isAimShooting == false) {
										if (isRunning == false) {
											if (isJumping == false) {
												// Shotgun is excluded from the Shoot condition
												// below, so it fires only its pellets.
												if (ShootSettings.isShotgun) {
                                                    ShotgunShoot();
                                                }

												// Shoot runs only when no special weapon flag is
												// set; grenade launcher, flamethrower and minigun
												// are handled in their own blocks further down.
												if (ShootSettings.projectileWeapon == false && ShootSettings.isShotgun == false && MeleeSettings.isMeleeWeapon == false && ShootSettings.isGrenade == false && ShootSettings.grenadeLauncher == false && ShootSettings.flamethrower == false && ShootSettings.minigun == false) {
                                                    Shoot();
												} else {
													if (ShootSettings.projectileWeapon) {
														StartCoroutine(ProjectileShoot());
													}
												}

												// A new attack starts only when no attack or draw
												// animation is playing; the trigger matches the
												// value rolled this frame.
												if (MeleeSettings.isMeleeWeapon) {
                                                    if (randomAttackAnim == 1) {
														if (isMeleeAttacking == false) {
															if (isDrawing == false) {
																anim.SetTrigger("Attack 1");
																AudioClips.mainAudioSource.Play();
															}	
														}
													}

													if (randomAttackAnim == 2) {
														if (isMeleeAttacking == false) {
															if (isDrawing == false) {
																anim.SetTrigger("Attack 2");
																AudioClips.mainAudioSource.Play();
															}
														}
													}

													if (randomAttackAnim == 3) {
														if (isMeleeAttacking == false) {
															if (isDrawing == false) {
																anim.SetTrigger("Attack 3");
																AudioClips.mainAudioSource.Play();
															}
														}
													}
                                                }
											}
										}
									}
								}
							}
						}
					}
				}
			}

			if (mgGun.isFiring) {
				// There is no timer here: tryThrowGrenade is called on every frame that firing is
				// held and the gates pass.
				if (ShootSettings.grenadeLauncher) {
					if (isReloading == false) {
						if (outOfAmmo == false) {
							if (isShooting == false) {
								if (isAimShooting == false) {
									if (isRunning == false) {
										if (isJumping == false) {
											soldier.grenadeThrower.tryThrowGrenade();
										}
									}
								}
							}
						}
					}
				}
			}

			// One round per frame makes burn time frame-rate dependent, e.g. 100 ammo lasts about
			// 1.7 s at 60 fps. Audio starts only when nothing is playing, so the clip is not
			// restarted every frame. The else branch stops the effects when any gate fails, except
			// during a reload.
			if (mgGun.isFiring && ShootSettings.flamethrower && isReloading == false && outOfAmmo == false && isShooting == false && isAimShooting == false && isRunning == false && isJumping == false) {
				if (currentAmmo > 0) {
					currentAmmo -= 1;
					Components.smokeParticles.Play();
					Components.lightFlash.enabled = true;
				}

				if (AudioClips.mainAudioSource.isPlaying == false) {
					AudioClips.mainAudioSource.clip = AudioClips.shootSound;
					AudioClips.mainAudioSource.Play();
				}
			} else {
				if (isReloading == false) {
					if (ShootSettings.flamethrower) {

						Components.smokeParticles.Stop();
						AudioClips.mainAudioSource.Stop();
						Components.lightFlash.enabled = false;
					}
				}
			}

			if (mgGun.isFiring) {
				if (ShootSettings.automaticFire) {
					if (isReloading == false) {
						if (outOfAmmo == false) {
							if (isShooting == false) {
								if (isAimShooting == false) {
									if (isRunning == false) {
										if (isJumping == false) {
											// With fireRate 10, a shot at 2.00 s allows the next
											// only once Time.time passes 2.10 s, checked once per
											// frame.
											if (Time.time - lastFired > 1 / ShootSettings.fireRate) {
                                                Shoot();

												lastFired = Time.time;
											}
										}
									}
								}
							}
						}
					}
				}
			}

			// Holding fire keeps "Spin Up" set, but bullets come only once AnimationCheck has seen
			// the Spin state. This path does not check isReloading or isAimShooting.
			if (mgGun.isFiring && ShootSettings.minigun && outOfAmmo == false && isShooting == false && isRunning == false && isJumping == false) {
				bool canFire = Time.time - lastFired > 1 / ShootSettings.fireRate;
				if (canFire) {
					if (enableMinigunShooting) {
                        Shoot();

						lastFired = Time.time;
					}
				}

				anim.SetBool("Spin Up", true);
			} else if (ShootSettings.minigun) {
				anim.SetBool("Spin Up", false);
			}

			
			// Exactly 0 marks the weapon empty and calls Reload on each frame until AnimationCheck
			// sees the Reload state and refills; a negative count leaves outOfAmmo unchanged.
			if (currentAmmo == 0) {
				outOfAmmo = true;
				Reload();
			} else if (currentAmmo > 0) {
				outOfAmmo = false;
			}

			if (soldier.player.isClient == false)
				return;

			if (MeleeSettings.isMeleeWeapon == false) {
				if (ShootSettings.isGrenade == false) {
					// Holding the right mouse button aims; the animator bool set here is what the
					// firing methods read to choose "Fire" or the "Shoot" trigger.
					if (Input.GetMouseButton(1)) {
						isAiming = true;
						anim.SetBool("isAiming", true);
					}
					else {
						isAiming = false;
						anim.SetBool("isAiming", false);
					}
				}
			}

			if (ShootSettings.isGrenade) {
				if (mgGun.isFiring) {
					if (soldier.grenadeThrower.isGrenadeReloading == false) {
						if (soldier.grenadeThrower.preparingToThrow == false) {
							// A grenade is thrown only from Idle, and only while the grenade
							// thrower is neither reloading nor preparing a throw.
							if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
								soldier.grenadeThrower.tryThrowGrenade();
							}
						}
					}
				}
			}

			// A manual reload with rounds left keeps outOfAmmo false, so Reload leaves the
			// bullet-in-mag meshes visible.
			if (Input.GetKeyDown(KeyCode.R) && isReloading == false && ShootSettings.projectileWeapon == false && MeleeSettings.isMeleeWeapon == false && ShootSettings.isGrenade == false && ShootSettings.minigun == false) {
				Reload();
			}

			if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
				// Idle speed grows with the client soldier's apparentVel: a magnitude of 0.05
				// gives 1 + 1.5 = 2.5 times normal speed.
				anim.speed = 1 + (Game.s.client.soldier.apparentVel.magnitude * 30);
            } else {
                anim.speed = 1;
			}

			// Jump is refused during a gun reload or a grenade reload.
			if (Input.GetKeyDown(KeyCode.Space) && isReloading == false) {
				if (soldier.grenadeThrower.isGrenadeReloading == false) {
					anim.Play("Jump");
				}
			}
		}

		

		//===================================
		//= Private Events
		//===================================
		IEnumerator MuzzleFlash() {
			// Effects stay on for 0.02 s before turnOffMuzzleFlash. Side and top each draw their
			// own random sprite, and projectile weapons skip the sprites but still get light and
			// particles.
			if (ShootSettings.projectileWeapon == false) {
				if (Components.useMuzzleflash) {
					Components.sideMuzzle.GetComponent<SpriteRenderer>().sprite = Components.muzzleflashSideSprites[Random.Range(0, Components.muzzleflashSideSprites.Length)];
					Components.topMuzzle.GetComponent<SpriteRenderer>().sprite = Components.muzzleflashSideSprites[Random.Range(0, Components.muzzleflashSideSprites.Length)];

					Components.sideMuzzle.GetComponent<SpriteRenderer>().enabled = true;
					Components.topMuzzle.GetComponent<SpriteRenderer>().enabled = true;
					Components.frontMuzzle.GetComponent<SpriteRenderer>().enabled = true;
				}
			}

			if (Components.useLightFlash) {
				Components.lightFlash.GetComponent<Light>().enabled = true;
			}

			if (Components.playSmoke)
			{
                Components.smokeParticles.Play();
			}

			if (Components.playSparks)
			{
                Components.sparkParticles.Play();
			}

			if (Components.playTracers)
			{
                Components.bulletTracerParticles.Play();
			}

			yield return new WaitForSeconds(0.02f);

			turnOffMuzzleFlash();
		}

		
		void OnEnable()
		{
			// Unity stops an object's coroutines when it is deactivated, so a flash or
			// ProjectileShoot cut short by a gun switch is reset here on reactivation.
			turnOffMuzzleFlash();

			if (ShootSettings.currentProjectile) {
				ShootSettings.currentProjectile.GetComponent<SkinnedMeshRenderer>().enabled = true;
			}
		}

		void turnOffMuzzleFlash() {
			if (ShootSettings.projectileWeapon == false) {
				if (Components.useMuzzleflash) {
					Components.sideMuzzle.GetComponent<SpriteRenderer>().enabled = false;
					Components.topMuzzle.GetComponent<SpriteRenderer>().enabled = false;
					Components.frontMuzzle.GetComponent<SpriteRenderer>().enabled = false;
				}
			}

			if (Components.useLightFlash) {
				Components.lightFlash.GetComponent<Light>().enabled = false;
			}
		}

		/// <summary>
		/// Takes a round, spawns the projectile at the bullet spawn point and hides the loaded
		/// round. After reloadTime it plays "Reload"; AnimationCheck then refills the magazine and
		/// the loaded round is shown again.
		/// </summary>
		IEnumerator ProjectileShoot() {
			if (anim.GetBool("isAiming") == false) {
				anim.Play("Fire");
			} else {
				anim.SetTrigger("Shoot");
			}

			currentAmmo -= 1;


            AudioClips.mainAudioSource.clip = AudioClips.shootSound;
            AudioClips.mainAudioSource.Play();

            StartCoroutine(MuzzleFlash());


            Instantiate(ShootSettings.projectile, Spawnpoints.bulletSpawnPoint.transform.position, Spawnpoints.bulletSpawnPoint.transform.rotation);
            ShootSettings.currentProjectile.GetComponent<SkinnedMeshRenderer>().enabled = false;

            yield return new WaitForSeconds(ShootSettings.reloadTime);

            anim.Play("Reload");

            AudioClips.mainAudioSource.clip = AudioClips.reloadSound;
            AudioClips.mainAudioSource.Play();

            ShootSettings.currentProjectile.GetComponent<SkinnedMeshRenderer>().enabled = true;
        }

        /// <summary>
        /// One round and one sound per trigger pull, but mgGun.Shoot runs once per pellet, each
        /// time with a fresh direction in shootDir.
        /// </summary>
        void ShotgunShoot()
        {
			print("ShotgunShoot");
            //! Random Animations for shooting
            if (anim.GetBool("isAiming") == false) {
				anim.Play("Fire");
			} else {
				anim.SetTrigger("Shoot");
			}

			currentAmmo -= 1;

			//! Audio, Muzzle & Tracer Handling
			AudioClips.mainAudioSource.clip = AudioClips.shootSound;
			AudioClips.mainAudioSource.Play();

			//! Bullet Casing Spawning
			if (ReloadSettings.casingOnReload == false)
			{
				StartCoroutine(CasingDelay());
			}

			StartCoroutine(MuzzleFlash());


			//! Shortgun Gun pellet variables
			float spread = getSpread();

            //! Shotgun Gun pellet loop
            for (int i = 0; i < ShootSettings.pellets; i++)
            {
                // r is drawn uniformly rather than by area, so pellets cluster toward the centre.
                // With spread 0.072, the widest pellet leans about atan(0.072 / 15) ≈ 0.27° off
                // the forward axis.
                float r = Random.Range(0, spread);
                float theta = Random.Range(0, 2 * Mathf.PI);
                var shootDirection = new Vector3(r * Mathf.Cos(theta), r * Mathf.Sin(theta), 15);
                shootDirection = transform.TransformDirection(shootDirection.normalized);

                print("TODO: Handle Shotgun with ArmControllerScript!");
                this.mgGun.firePoint = Spawnpoints.bulletSpawnPoint.transform;
                this.mgGun.shootDir = shootDirection;
                this.mgGun.Shoot();
            }
        }

        /// <summary>
        /// For spreadSize 2 at speed 4: sqrt(4) × 0.1 = 0.2, so 2 × 1.2 × 0.03 = 0.072, and aiming
        /// cuts it to 0.0216.
        /// </summary>
        float getSpread()
		{
			float spread = (ShootSettings.spreadSize * (1 + Mathf.Sqrt(this.mgGun.pentity.rb.linearVelocity.magnitude) * spreadSizeVelCoef)) * 0.03f;
			if (isAiming) {
				spread = spread * 0.3f;
			}
			return spread;
		}

        /// <summary>
        /// Effects only: no ammo is taken and mgGun.Shoot is not called, but mgGun.firePoint is
        /// still moved to this gun's spawn point.
        /// </summary>
        public override void showFire() {
			if (anim.GetBool("isAiming") == false) {
				anim.Play("Fire");
			}
			else {
				anim.SetTrigger("Shoot");
			}

			AudioClips.mainAudioSource.clip = AudioClips.shootSound;
			AudioClips.mainAudioSource.Play();

			StartCoroutine(MuzzleFlash());

            // override firepoint
			this.mgGun.firePoint = Spawnpoints.bulletSpawnPoint.transform;
        }

        //! Shooting Handling
        public bool Shoot() {
			//! Random Animations for shooting
			if (anim.GetBool("isAiming") == false) {
				anim.Play("Fire");
			} else {
				anim.SetTrigger("Shoot");
			}

			// Takes one round without a lower bound; the outOfAmmo gate in Update keeps this from
			// running at 0.
			currentAmmo -= 1;

			//! Audio, Muzzle & Tracer Handling
			AudioClips.mainAudioSource.clip = AudioClips.shootSound;
			AudioClips.mainAudioSource.Play();

			//! Bullet Casing Spawning
			if (ReloadSettings.casingOnReload == false)
            {
				StartCoroutine(CasingDelay());
			}

            StartCoroutine(MuzzleFlash());

            // firePoint must be set before dir is computed, because dir runs from firePoint to
            // mgGun.aimPos.
            this.mgGun.firePoint = Spawnpoints.bulletSpawnPoint.transform;

            Vector3 dir = (mgGun.aimPos - mgGun.firePoint.position).normalized;
            float r = Random.Range(0, getSpread());
            float theta = Random.Range(0, 2 * Mathf.PI);
            // The offset lies in this transform's local XY plane and is added to the unit
            // direction before renormalising; an offset of 0.072 at right angles tilts the shot
            // about 4°.
            var spreadVec = new Vector3(r * Mathf.Cos(theta), r * Mathf.Sin(theta), 0);
            spreadVec = transform.TransformDirection(spreadVec);
            dir = (dir + spreadVec).normalized;
            mgGun.shootDir = dir;

            this.mgGun.Shoot();
            return true;
		}

		/// <summary>
		/// Only the magazine is refilled; totalAmmo is left as it is.
		/// </summary>
		void RefillAmmo() {
			currentAmmo = ShootSettings.ammo;
		}

		/// <summary>
		/// Starts the animation and sound only; the rounds come back later, when AnimationCheck
		/// sees the Reload state.
		/// </summary>
		void Reload() {
			print("TODO: Make sure we still have more ammo with which to reload!");

            anim.Play("Reload");


			//! Audio, Muzzle & Tracer Handling
			AudioClips.mainAudioSource.clip = AudioClips.reloadSound;
			AudioClips.mainAudioSource.Play();

			//! Bullet Casing Spawning
			if (ReloadSettings.casingOnReload )
			{
				StartCoroutine(CasingDelay());
			}


			// The bullet-in-mag models are hidden only on a reload from empty.
			if (outOfAmmo)
			{
				if (ReloadSettings.hasBulletInMag)
				{
					for (int i = 0; i < ReloadSettings.bulletInMag.Length; i++) {
						ReloadSettings.bulletInMag[i].GetComponent<MeshRenderer>().enabled = false;
					}

					StartCoroutine(BulletInMagTimer());
				}
			}
		}

		IEnumerator BulletInMagTimer() {
			yield return new WaitForSeconds(ReloadSettings.enableBulletTimer);
			for (int i = 0; i < ReloadSettings.bulletInMag.Length; i++) {
				ReloadSettings.bulletInMag[i].GetComponent<MeshRenderer>().enabled = true;
			}
		}

		/// <summary>
		/// After casingDelay, spawns one casing at each casing spawn point.
		/// </summary>
		IEnumerator CasingDelay() {
			yield return new WaitForSeconds(ReloadSettings.casingDelay);

			for (int i = 0; i < Spawnpoints.casingSpawnPoints.Length; i++) {
				Instantiate(Prefabs.casingPrefab, Spawnpoints.casingSpawnPoints[i].transform.position, Spawnpoints.casingSpawnPoints[i].transform.rotation);
			}
		}

		/// <summary>
		/// Every check reads layer 0 of the animator; the flags set here gate the firing paths in
		/// Update for the rest of the frame.
		/// </summary>
		void AnimationCheck() {
			//! FIRE ANIMATION CHECK
			if (anim.GetCurrentAnimatorStateInfo(0).IsName("Fire")) {
				isShooting = true;
			} else {
				isShooting = false;
			}

			//! MINIGUN SPIN CHECK
			if (anim.GetCurrentAnimatorStateInfo(0).IsName("Spin")) {
				enableMinigunShooting = true;
			} else {
				enableMinigunShooting = false;
			}

			//! AIM FIRE ANIMATION CHECK
			if (anim.GetCurrentAnimatorStateInfo(0).IsName("Aim Fire")) {
				isAimShooting = true;
			} else {
				isAimShooting = false;
			}

			//! DRAW ANIMATION CHECK
			if (anim.GetCurrentAnimatorStateInfo(0).IsName("Draw")) {
				isDrawing = true;
			} else {
				isDrawing = false;
			}

			//! RELOAD ANIMATION CHECK
			if (ReloadSettings.usesInsert) {
				if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle")) {
					isReloading = false;
					noSwitch = false;
                }
			}

			if (ShootSettings.isGrenade)
			{
				if (anim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
				{
					// Returning to Idle ends the grenade reload and allows gun switching again.
					soldier.grenadeThrower.isGrenadeReloading = false;
					noSwitch = false;
				}
			}

			// RefillAmmo runs on every frame of the Reload state, so the magazine is already full
			// while the animation is still playing.
			if (anim.GetCurrentAnimatorStateInfo(0).IsName("Reload")) {
				isReloading = true;

				RefillAmmo();

				//! Make it so that you cannot switch guns when reloading
				noSwitch = true;
			} else {
				if (ReloadSettings.usesInsert == false) {
					isReloading = false;
					noSwitch = false;
				}
			}

			//! MELEE ANIMATIONS CHECK
			if (MeleeSettings.isMeleeWeapon) {
				// The weapon trail shows only while one of the three attack states plays.
				if (anim.GetCurrentAnimatorStateInfo(0).IsName("Attack 1") || anim.GetCurrentAnimatorStateInfo(0).IsName("Attack 2") || anim.GetCurrentAnimatorStateInfo(0).IsName("Attack 3")) {
					isMeleeAttacking = true;
					Components.weaponTrail.GetComponent<TrailRenderer>().enabled = true;
				} else {
					isMeleeAttacking = false;
					Components.weaponTrail.GetComponent<TrailRenderer>().enabled = false;
				}
			}
		}
	}
}
