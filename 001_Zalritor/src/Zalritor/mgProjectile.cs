/*
 * Moves a fired projectile, detects what it hits, and applies area damage, impact forces and hit
 * effects. fire() must run first: it sets the owner, team, speed, direction and the start points
 * of both the moved position and the ray, and marks the projectile alive. Without a Rigidbody,
 * Update moves the position itself and casts from the previous ray end to the new one, handling
 * the first valid hit; with a Rigidbody, physics moves it and OnCollisionEnter triggers the
 * impact. Either path can also burst by proximity through checkArea, which records nearby enemies
 * that doAreaDamage later damages inside explode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zalritor {
  public class mgProjectile : MonoBehaviour {

    public float damage = 4;
    public int speed = 600;
    /// <summary>
    /// Zero or less makes Update use RaycastAll; a positive value sweeps a sphere of this radius
    /// instead.
    /// </summary>
    [Tooltip("0 Radius = RayCast Instead")]
    public float sphereCastRadius;
    /// <summary>
    /// Ray steps no longer than this are skipped, and prevRayEndPoint is then not advanced, so the
    /// short step adds into the next frame's cast.
    /// </summary>
    public float minIncrementRaycastDist = 0.1f;
    public float reversedWarpedPosCoef=2f;
    public float life = 8;
    public float delayRemoveFX = 1;

    [Header("For RBs Only")]
    public float airDistThreshCoef = 0.5f;
    [Header("explodeDistThresh = the distance i am guaranteed to explode if i am not rigidbody ..if i am rigidbody then this represents the area damage distance on impact or also the airborne proximity burst if applicable")]
    public float explodeDistThresh;
    /// <summary>
    /// Divides the warped distance in getDistToEnemy and multiplies the falloff distance in
    /// doAreaDamage; values above 1 also multiply area damage by 1000.
    /// </summary>
    public float scaleDistHitArea = 2;
    public float botScaleDistHitAreaCoef = 1;
    public float minDistForWarping = 100;
    public float hitBlastFXDur = 10;
    public float hitBlastForce=50000;
    public float hitBlastPlayerForceCoef=0.1f;
    public float hitBlastRadius=20;
    public bool showTeamColorBlastOnHit = true;

    [Header("Impace Force")]
    public float impactForce;
    public float impactArea;

    [Space(20)]
    public GameObject hitBlastFX;
    private GameObject bulletObj;
    private GameObject impactPrefab;
    public GameObject[] impactPrefabs;
    public GameObject damageBlast;
    public GameObject[] damageBlasts;
    public GameObject damageBlastBIG;
    [NonSerialized] public bool doDamage;
    [NonSerialized] public Vector3 velocity;
    private Vector3 rayVelocity;

    /// <summary>
    /// Holds the smallest distance seen for each enemy that came within explodeDistThresh; only
    /// enemies in this map take area damage.
    /// </summary>
    private Dictionary<PlayerEntity, float> hitEnemiesAndDistances = new Dictionary<PlayerEntity, float>();

    private Vector3 spawnPos;
    private Vector3 newPos;
    private Vector3 newPosRay;
    private Vector3 prevRayEndPoint;
    private bool hasHit;

    private Game g;
    [NonSerialized] public Transform tf;
    [NonSerialized] public Rigidbody rb;
    [NonSerialized] public PlayerEntity pentity;
    [NonSerialized] public Player player;
    [NonSerialized] public bool alive;
    private PlayerEntity closestEnemy;
    /// <summary>
    /// closestDist only ever shrinks over the projectile's life, while prevClosestDist keeps the
    /// value from the previous checkArea call (reset to 999999 in fire).
    /// </summary>
    private float closestDist = Mathf.Infinity;
    private float prevClosestDist;
    /// <summary>
    /// Set by a ray hit in Update, cleared before each cast, and read by doImpactForce.
    /// </summary>
    private Vector3? impactDir;
    private Vector3? hitPoint;
    private Rigidbody hitRB;
    public GameObject fx_splash;
    public GameObject blueFX;
    public GameObject redFX;

    [NonSerialized] public PlayerEntity enemyTargetForShowOnly;

    public List<GameObject> impactObjects = new List<GameObject>();
    public bool impactHoles = true;

    private void Awake() {
      g = Game.s;
      tf = transform;
      rb = GetComponent<Rigidbody>();
    }

    /// <summary>
    /// Trails stop at once; the FX objects are deactivated delayRemoveFX seconds later through
    /// Invoke.
    /// </summary>
    void removeFX() {
      blueFX.GetComponent<TrailRenderer>().enabled = false;
      redFX.GetComponent<TrailRenderer>().enabled = false;
      Invoke("doRemoveFX", delayRemoveFX);
    }
    void doRemoveFX() {
      if (blueFX) {
        blueFX.SetActive(false);
        redFX.SetActive(false);
      }
    }

    /// <summary>
    /// Uses the relayed direction when one is given, otherwise the gun's own shoot direction.
    /// </summary>
    public static Vector3 ResolveFireDir(Vector3? relayedDir, Vector3 gunShootDir) {
      return relayedDir ?? gunShootDir;
    }

    /// <summary>
    /// Destroy is scheduled before the owner check, so even an ownerless projectile is removed
    /// after life seconds; with no owner, alive stays false and Update never moves it.
    /// </summary>
    public void fire(Player _player, GameObject bulletObj, bool raycastFromCamera = false, Vector3? shootDir = null) {
      this.bulletObj = bulletObj;
      prevClosestDist = 999999;
      Destroy(gameObject, life);

      if (_player == null)
        return;

      player = _player;
      // These multiply the fields each time fire runs, so a second call on the same projectile
      // scales them again.
      if (player.isBot) {
        scaleDistHitArea *= botScaleDistHitAreaCoef;
        explodeDistThresh *= botScaleDistHitAreaCoef;
      }

      // Only slow frames raise damage: at deltaTime 0.0334 the ratio is about 2, so damage 4
      // becomes 8, and a coefficient of 0.5 lerps that to 6.
      if (GameData.s.settings.multiplyBulletDmgByFPS) {
        float normalFrameTime = 0.0167f;
        if (Time.deltaTime > normalFrameTime) {
          float fpsRatio = Time.deltaTime / normalFrameTime;
          float dmgIncreasedByFPS = damage * fpsRatio;
          damage = Mathf.Lerp(damage, dmgIncreasedByFPS, GameData.s.settings.multiplyBulletDmgByFPSCoef);
        }
      }

      assignTeamName(player.teamName);
      pentity = player.curEntity;
      if (player.isBot) {
        showTeamColorBlastOnHit = true;
        speed = Mathf.RoundToInt(speed * pentity.botBrain.bulletVelocityCoef);
      }

      // Trail lights are turned off below 50 average fps for the local client and below 55 for
      // other players.
      if ((player.isClient && Framerate.s.fpsAvg < 50) || (!player.isClient && Framerate.s.fpsAvg < 55)) {
        blueFX.GetComponent<Light>().enabled = false;
        redFX.GetComponent<Light>().enabled = false;
      }

      mgGun gun = player.curEntity.gun;
      Vector3 fireDir = ResolveFireDir(shootDir, gun.shootDir);
      // When the aim point lies within twice the gun's firePointRetract, the projectile faces it
      // directly; otherwise it faces along fireDir from the bullet object's position.
      if ((gun.aimPos - tf.position).magnitude <= gun.firePointRetract * 2) {
        tf.LookAt(player.curEntity.gun.aimPos);
      } else {
        tf.LookAt(bulletObj.transform.position + fireDir, Vector3.up);
      }

      velocity = (speed * tf.forward);
      // Adds the owner's speed to the magnitude but keeps the fired direction: speed 600 with the
      // owner moving at 50 gives 650 along tf.forward, whichever way the owner moves.
      if (pentity && pentity.rb) {
        float speedMagnitude = (velocity.magnitude + pentity.rb.linearVelocity.magnitude);
        velocity = velocity.normalized * speedMagnitude;
      }

      spawnPos = tf.position;
      newPos = spawnPos;
      // With raycastFromCamera the hit ray starts at the camera and travels along its forward,
      // apart from the visible path; the two share only their timing.
      if (raycastFromCamera) {
        newPosRay = g.cam.transform.position;
        rayVelocity = speed * g.cam.transform.forward;
      } else {
        newPosRay = newPos;
        rayVelocity = velocity;
      }

      // The first cast in Update starts from the ray origin.
      prevRayEndPoint = newPosRay;
      if (rb) {
        // VelocityChange applies the velocity regardless of the body's mass.
        rb.AddForce(velocity, ForceMode.VelocityChange);
      }
      alive = true;
      updateTeamEnemies();
    }

    /// <summary>
    /// FX are enabled after a short Invoke delay, longer in cockpit view; with no CarCam instance
    /// they are never enabled here.
    /// </summary>
    public void assignTeamName(string teamName) {
      this.teamName = teamName;
      if (blueFX == null)
        return;

      if (CarCam.s) {
        Invoke("doEnableFX", CarCam.s.viewModeCockpit ? 0.03f : 0.01f);
      }
    }
    /// <summary>
    /// Skipped once the projectile has hit; team names other than blue and red get no trail.
    /// </summary>
    void doEnableFX() {
      if (hasHit)
        return;

      if (teamName == "blue") {
        blueFX.SetActive(true);
      } else {
        if (teamName == "red") {
          redFX.SetActive(true);
        }
      }
    }

    /// <summary>
    /// impact runs before alive is cleared because explode returns at once when alive is false.
    /// </summary>
    public void splash() {
      removeFX();
      impact();
      hasHit = true;
      alive = false;
      Instantiate(fx_splash, tf.position + Vector3.up * 0.05f, Quaternion.identity);
    }

    List<PlayerEntity> hitablePentities;
    /// <summary>
    /// The list combines the owner's team enemies with every car and is rebuilt only when this is
    /// called; checkArea and doAreaDamage build it if fire never did.
    /// </summary>
    public void updateTeamEnemies() {
      hitablePentities = player.getTeamEnemies(0, null);
      if (CarManager.s) {
        hitablePentities = hitablePentities.Concat(CarManager.s.cars).ToList();
      }
    }

    /// <summary>
    /// Returns true once the projectile starts moving away from its closest enemy after having been
    /// within the threshold. With threshold 10 and distances 14, 8, 9 over three calls: 14 is not
    /// above 999999, so prev becomes 14; 8 is not above 14, so prev becomes 8; then 9 is above 8
    /// and 8 &lt;= 10, so it returns true. Dead, missing or off-camera enemies are skipped.
    /// </summary>
    public bool checkArea() {
      if (hitablePentities == null) {
        updateTeamEnemies();
      }

      foreach (PlayerEntity enemy in hitablePentities) {
        if (!enemy || enemy.tf == null || !enemy.isAlive || !enemy.isInCamView)
          continue;

        float dist = getDistToEnemy(enemy);
        if (dist <= explodeDistThresh) {
          if (!hitEnemiesAndDistances.ContainsKey(enemy)) {
            hitEnemiesAndDistances.Add(enemy, dist);
          } else if (dist < hitEnemiesAndDistances[enemy]) {
            hitEnemiesAndDistances[enemy] = dist;
          }
        }
        if (dist <= closestDist) {
          closestEnemy = enemy;
          closestDist = dist;
          // The position at closest approach is used later for hit info and damage direction.
          closestPos = tf.position;
        }
      }
      if (closestEnemy) {
        float dCurNew = getDistToEnemy(closestEnemy);
        float threshDist = explodeDistThresh;
        if (rb) {
          threshDist = explodeDistThresh * airDistThreshCoef;
        }
        if (dCurNew > prevClosestDist) {
          if (prevClosestDist <= threshDist) {
            return true;
          }
        }
        prevClosestDist = closestDist;
      }

      return false;
    }
    /// <summary>
    /// For distance-scaled owners, an enemy belonging to a client or at least minDistForWarping
    /// from the camera is measured to its warped position and shrunk by its size: 30 units with
    /// scale 1 and scaleDistHitArea 2 gives 30 / 3 = 10.
    /// </summary>
    private float getDistToEnemy(PlayerEntity enemy) {
      float dist = Mathf.Infinity;
      if (pentity.scaleWithDist) {
        if ((enemy.player && enemy.player.isClient) || (enemy.distToCam) >= minDistForWarping) {
          dist = Vector3.Distance(tf.position, enemy.warpedPos);
          dist /= 1 + enemy.tf.localScale.x * scaleDistHitArea;
        } else {
          dist = Vector3.Distance(tf.position, enemy.tf.position);
        }
      } else {
        dist = Vector3.Distance(tf.position, enemy.tf.position);
      }
      return dist;
    }

    /// <summary>
    /// Damages only enemies recorded by checkArea and returns whether any of them got a negative
    /// damage value.
    /// </summary>
    private bool doAreaDamage() {
      bool hitSomething = false;
      if (hitablePentities == null) {
        updateTeamEnemies();
      }
      // Non-Rigidbody falloff starts from zero; Rigidbody falloff starts at infinity so the first
      // enemy in reach sets it.
      float distToProjectile = 0;
      if (rb) {
        distToProjectile = Mathf.Infinity;
      }
      foreach (PlayerEntity enemy in hitablePentities) {
        if (!hitEnemiesAndDistances.ContainsKey(enemy)) {
          continue;
        }
        if (enemy == null || !enemy.isAlive)
          continue;
        // Skips human players who are spawn protectable and were killed less than
        // spawnProtectionSecs ago.
        if (enemy.hasPlayer && !((!enemy.player.isInCar || enemy.isAlive) && (!enemy.isSpawnProtectable || enemy.player.isBot || enemy.player.secsSinceKilled >= GameData.s.settings.spawnProtectionSecs)))
          continue;

        // The value carries over between enemies in this loop and is replaced only when an enemy
        // is nearer than it; it becomes that enemy's distance plus explodeDistThresh.
        if (rb) {
          float distToCurEnemy = Vector3.Distance(tf.position, enemy.tf.position);
          if (distToCurEnemy > explodeDistThresh * airDistThreshCoef) {
            continue;
          } else {
            if (distToCurEnemy < distToProjectile) {
              distToProjectile = distToCurEnemy + explodeDistThresh;
            }
          }
        } else {
          // Recorded distance 3, threshold 5, enemy scale 1 and scaleDistHitArea 2 give (3 + 5) *
          // 3 = 24.
          distToProjectile = hitEnemiesAndDistances[enemy] + explodeDistThresh;
          distToProjectile *= 1 + enemy.tf.localScale.x * scaleDistHitArea;
        }

        // Damage is negative and falls off as (1 + distance) ^ dmgDistPow: damage 4 with no
        // upgrade, distance 24 and power 1 gives -4 / 25 = -0.16, or -160 after the multiplier
        // below.
        float dmg = -(damage + damage * pentity.damageUpgrade * GameData.s.settings.damageUpgradeInfluence);
        if (distToProjectile > 0)
          dmg /= Mathf.Pow(1 + distToProjectile, GameData.s.settings.dmgDistPow);

        if (scaleDistHitArea > 1)
          dmg *= 1000;

        // A positive value is zeroed; a negative one counts as a hit, stores hit info and is
        // reduced by the enemy's armor.
        if (dmg > 0) {
          dmg = 0;
        } else {
          hitSomething = true;
          enemy.assignRecentHitInfo(closestPos - pentity.tf.position, velocity);
          dmg = Zalritor.Core.Math.DamageMath.ApplyArmor(dmg, enemy.armorCoef);
        }

        bool doDmgHere = false;
        bool doBotDmg = false;
        // Damage is applied here only for a local client owner or a bot owner.
        if (player != null && player.isClient) {
          doDmgHere = true;
        } else {
          if (player.isBot) {
            doBotDmg = true;
          }
        }

        if ((doDmgHere || doBotDmg) && dmg < 0 && enemy.health > 0) {
          Vector3 relativePos = closestPos - enemy.warpedPos;
          causeDamage(player.curEntity, enemy, dmg, relativePos);
        }
      }
      return hitSomething;
    }

    /// <summary>
    /// With team colors and at least two prefabs, blue uses the first and every other team the
    /// second; otherwise the impactPrefab already held, if any, is used.
    /// </summary>
    public void impact(bool showTeamColorBlast=true) {
      if (showTeamColorBlast && impactPrefabs.Length > 1) {
        if (player.teamNameEnum == TeamName.Blue) {
          impactPrefab = impactPrefabs[0];
        } else {
          impactPrefab = impactPrefabs[1];
        }
      }

      if (impactPrefab) {
        Destroy(Instantiate(impactPrefab, tf.position, tf.rotation), 2);
      }

      explode();
    }


    private string teamName;
    private Vector3 closestPos;
    private bool ignoreImpactForce;
    private Player hitPlayer;


    /// <summary>
    /// Debris collisions and anything after the projectile stops being alive are ignored.
    /// </summary>
    void OnCollisionEnter(Collision collision) {

      if (!alive || collision.gameObject.layer == LayerMask.NameToLayer("Debri"))
        return;

      // checkArea also records nearby enemies for doAreaDamage; its result only decides whether FX
      // are removed.
      bool isCloseForArea = checkArea();
      if (isCloseForArea) {
        removeFX();
      }

      impact(true);

      // splash calls impact again, but explode returns early since alive is already false, so only
      // the splash effect is added.
      if (collision.collider.tag == "Water") {
        splash();
      }

    }

    /// <summary>
    /// For jet owners the point is pushed away from the camera: with the camera 100 units away,
    /// warpPosToCam 0.1 and coefficient 2, it moves 20 units away. Other owner types get the plain
    /// position.
    /// </summary>
    public Vector3 reversedWarpedPos {
      get {
        if (pentity.pentityType == PentityType.Jet) {
          Vector3 warpedPos = tf.position;
          if (GameData.s.settings.warpPosToCam > 0) {
            Vector3 warpDiff = g.cam.transform.position - warpedPos;
            warpedPos -= warpDiff * GameData.s.settings.warpPosToCam * reversedWarpedPosCoef;
          }
          return warpedPos;
        } else {
          return tf.position;
        }
      }
    }
    /// <summary>
    /// Clearing alive first makes any later call from impact, splash or Update a no-op.
    /// </summary>
    public void explode() {
      if (!alive || pentity == null) {
        return;
      }
      alive = false;
      if (g == null || pentity == null) {
        Destroy(gameObject);
        return;
      }

      if (hitBlastFX) {
        GameObject newObj = Instantiate(hitBlastFX, tf.position, tf.rotation);
        // The blast grows with the projectile's scale, and the explosion's own scale follows the
        // hit player's entity when there is one.
        newObj.transform.localScale *= tf.localScale.x;
        Explosion explosion = newObj.GetComponent<Explosion>();
        float explosionScale = 1;
        if (hitPlayer) {
          explosionScale = hitPlayer.curEntity.tf.localScale.x;
        }
        explosion.init(hitBlastForce, hitBlastPlayerForceCoef, hitBlastRadius, velocity,explosionScale);
        Destroy(newObj, hitBlastFXDur);
      }

      doAreaDamage();

      doImpactForce();

      if (GetComponent<Renderer>()) {
        GetComponent<Renderer>().enabled = false;
      }
      if (tf.childCount > 0 && tf.GetChild(0).GetComponent<Renderer>() != null) {
        tf.GetChild(0).GetComponent<Renderer>().enabled = false;
      }


      if (bulletObj) {
        if (bulletObj.GetComponent<Renderer>()) {
          bulletObj.GetComponent<Renderer>().enabled = false;
        }

        Rigidbody bulletRB = bulletObj.GetComponent<Rigidbody>();
        if (bulletRB) {
          // The bullet object is frozen and stops colliding, then is destroyed after 1.5 seconds.
          bulletRB.constraints = RigidbodyConstraints.FreezeAll;
          bulletRB.detectCollisions = false;
        }
        Destroy(bulletObj, 1.5f);
      }

      Destroy(gameObject, 2);

    }

    /// <summary>
    /// Does nothing when an IHitable took the hit or no local client exists.
    /// </summary>
    void doImpactForce() {
      if (ignoreImpactForce)
        return;

      if (!g.hasClient)
        return;

      if (impactForce > 0 && impactArea > 0) {
        // Pushes every nearby rigidbody except the client's own root and soldiers; fully frozen
        // bodies are unfrozen first so the force can move them.
        Collider[] colliders = Physics.OverlapSphere(tf.position, impactArea, -1, QueryTriggerInteraction.Collide);
        foreach (Collider nearbyObject in colliders) {
          if (nearbyObject.transform.root == g.client.tf || nearbyObject.transform.root.GetComponent<mgSoldier>() != null) {
            continue;
          }
          Rigidbody rb = nearbyObject.attachedRigidbody;
          if (rb) {
            if (rb.constraints == RigidbodyConstraints.FreezeAll) {
              rb.constraints = RigidbodyConstraints.None;
            }
            rb.AddExplosionForce(impactForce, tf.position, impactArea, 1f);
          }
        }
      }

      // A direct impulse along the projectile's forward is added at the hit point, except on
      // soldiers; a soccer ball hit by the client is notified 0.1 seconds later.
      bool hitSoldier = hitPlayer != null && hitPlayer.soldier != null;
      if (hitRB && !hitSoldier && impactDir != null && hitPoint != null) {
        if (hitRB.constraints == RigidbodyConstraints.FreezeAll) {
          hitRB.constraints = RigidbodyConstraints.None;
        }
        hitRB.AddForceAtPosition(impactDir.Value * impactForce, hitPoint.Value, ForceMode.Impulse);

        if (GameData.s.settings.isSoccarGame) {
          if (player.isClient && hitRB == SoccarBall.s.rb) {
            SoccarBall.s.Invoke("clientBulletHit", 0.1f);
          }
        }
      }
    }

    /// <summary>
    /// Bot damage is scaled by botDamageCoef and rounded to a whole number; human targets between 1
    /// second and spawnProtectionSecs after death get only a message.
    /// </summary>
    public void causeDamage(PlayerEntity fromEntity, PlayerEntity damagedEntity, float _dmg, Vector3 relativePos) {
      if (fromEntity.player.isBot) {
        _dmg = Mathf.RoundToInt(_dmg * BotManager.s.botDamageCoef);
      }

      if (damagedEntity.isSpawnProtectable && damagedEntity.player && !damagedEntity.player.isBot) {
        if (damagedEntity.player.secsSinceKilled > 1 && damagedEntity.player.secsSinceKilled < GameData.s.settings.spawnProtectionSecs) { g.inform("(Spawn Protected)"); return; }
      }


      if (damageBlast != null || damageBlasts.Length > 0) {
        GameObject newObj = null;
        // _dmg is negative, so health + _dmg <= 0 means this hit is lethal and the big blast is
        // shown.
        if (damageBlastBIG != null && damagedEntity.health + _dmg <= 0) {
          newObj = Instantiate(damageBlastBIG, damagedEntity.tf.position, tf.rotation);
        } else {
          if (damageBlasts.Length > 0) {
            int i = fromEntity.player.teamNameEnum == TeamName.Blue ? 0 : 1;
            Vector3 damageBlastPos = reversedWarpedPos;

            // When a bot hits the local client, the target entity shows the blast itself;
            // otherwise a team-indexed blast is spawned, scaled by half the warped scale and
            // enlarged further when the client is hit.
            if (player.isBot && damagedEntity.player && damagedEntity.player.isClient) {
              damagedEntity.showDamageBlast(fromEntity, this, damageBlastPos);
            } else {
              newObj = Instantiate(damageBlasts[i], damageBlastPos, tf.rotation);
              newObj.transform.localScale *= GameData.s.settings.getWarpedScale(Vector3.Distance(damageBlastPos, g.cam.transform.position)) / 2;
              if (!damagedEntity.isPickUp &&damagedEntity.player.isClient) {
                newObj.transform.localScale *= GameData.s.settings.clientSelfDmgBlastScale;
              }
            }
          } else {
            // A blast named Blood spawns one copy on each of the target's hitboxes instead of one
            // at the projectile.
            if (damageBlast.name == "Blood") {
              foreach (HitBox hitbox in damagedEntity.tf.GetComponentsInChildren<HitBox>()) {
                GameObject bloodSplatter = Instantiate(damageBlast, hitbox.transform.position, hitbox.transform.rotation);
              }
            } else {
              newObj = Instantiate(damageBlast, tf.position, tf.rotation);
            }
          }
        }
        if (newObj) {
          Destroy(newObj, 2);
        }
      }
      float damageDone = 0;
      // Vehicle pickups are damaged through CarManager, which also skips the damage popup below.
      if (damagedEntity.isPickUp && damagedEntity.isVehicle) {
        CarManager.s.causeDamage(damagedEntity, _dmg);
        return;
      } else {
        damageDone = player.doDamage(damagedEntity, _dmg, relativePos, PlayerEntity.InjuryCause.Projectile);
      }

      // Floating damage numbers appear only for players other than the local client, and only for
      // nonzero damage.
      if (damagedEntity.hasPlayer) {
        if (!damagedEntity.player.isClient) {
          if (damageDone != 0) {
            g.informDmg(damageDone, damagedEntity.tf.position, damagedEntity.rb.linearVelocity);
          }
        }
      }
    }

    /// <summary>
    /// Jet-owned projectiles are rescaled each physics step by their distance to the camera.
    /// </summary>
    private void FixedUpdate() {
      if (pentity.pentityType == PentityType.Jet) {
        float dist = Vector3.Distance(tf.position, g.cam.transform.position);
        float scale = GameData.s.settings.getWarpedScale(dist);
        tf.localScale = new Vector3(scale, scale, scale);
      }
    }

    int prevFixedFrame;
    void Update() {
      if (hasHit || !alive) {
        return;
      }
      if (pentity == null) {
        print("DESTROY");
        Destroy(gameObject);
        return;
      }

      // A near-zero velocity is skipped since it gives no direction to face.
      if (rb) {
        if (rb.linearVelocity.sqrMagnitude > 0.001f) {
          tf.LookAt(tf.position + rb.linearVelocity);
        }
        newPos = tf.position;

      } else {
        // The visible position and the ray origin each move by their own velocity.
        newPos += velocity * Time.deltaTime;
        tf.position = newPos;

        newPosRay += rayVelocity * Time.deltaTime;
      }

      if (explodeDistThresh > 0) {
        bool isCloseForExplode = checkArea();
        if (isCloseForExplode) {
          removeFX();
          explode();
          return;
        }
      }

      // Rigidbody projectiles rely on OnCollisionEnter from here on.
      if (rb)
        return;

      Vector3 raycastVec = newPosRay - prevRayEndPoint;
      float raycastDist = raycastVec.magnitude;

      // Cleared before the cast so doImpactForce sees only this step's hit.
      impactDir = null;
      hitPoint = null;
      hitRB = null;
      // Without a local client no cast runs and prevRayEndPoint stays put.
      if (!Game.s.hasClient)
        return;

      RaycastHit[] hits;
      if (raycastDist > minIncrementRaycastDist) {
        if (sphereCastRadius <= 0) {
          hits = Physics.RaycastAll(prevRayEndPoint, raycastVec.normalized, raycastDist, GameData.s.settings.bulletLayerMask, QueryTriggerInteraction.Collide);
          // Sorted nearest first, so the loop handles hits in the order the ray meets them.
          hits = hits.OrderBy(h => h.distance).ToArray();
        } else {
          hits = Physics.SphereCastAll(prevRayEndPoint, sphereCastRadius, raycastVec.normalized, raycastDist, GameData.s.settings.bulletLayerMask, QueryTriggerInteraction.Collide);
          hits = hits.OrderBy(h => h.distance).ToArray();
        }

        foreach (RaycastHit hit in hits) {
          if (hit.collider.tag == "IgnoreBullets")
            continue;

          if (hit.collider.tag == "Water") {
            splash();
            return;
          }

          bool dohit = false;
          Quaternion newRot = Quaternion.FromToRotation(Vector3.up, hit.normal);

          hitPlayer = null;
          HitBox hitbox = null;
          // Hits on the owner's own entity are ignored; pickups are damaged directly without
          // becoming hitPlayer, and trigger colliders without an entity are skipped.
          PlayerEntity hitEntity = hit.transform.root.GetComponent<PlayerEntity>();
          if (hitEntity) {
            if (hitEntity.player == player)
              continue;

            if (hitEntity.isPickUp) {
              if (player.isClient || player.isBot) {
                causeDamage(player.curEntity, hitEntity, -damage, tf.position - hitEntity.warpedPos);
              }
            } else {
              hitPlayer = hitEntity.player;
            }
          } else {
            if (hit.collider.isTrigger)
              continue;
          }

          if (hitPlayer) {
            // A soldier on foot counts only when a HitBox collider is hit; any other player counts
            // only when alive and not the local client.
            if (hitPlayer.soldier && !hitPlayer.isInCar) {
              hitbox = hit.collider.GetComponent<HitBox>();
              dohit = hitbox != null;
            } else {
              if (hitPlayer.isAlive && !hitPlayer.isClient) {
                dohit = true;
              } else {
                dohit = false;
              }
            }
          }

          var targetCollider = hit.collider;
          // Any tag of at least 10 characters that starts with ForceField matches.
          bool isForceFieldCollider = targetCollider.tag is { Length: >= 10 } && targetCollider.tag.Substring(0, 10) == "ForceField";

          if (impactHoles) {
            // An untagged non-trigger collider matches the first non-null impact object; otherwise
            // the tag must equal that object's name.
            bool isTerrainCollider = !hit.collider.isTrigger && hit.collider.tag == "Untagged";
            for (int i = 0; i < impactObjects.Count; i++) {
              if (impactObjects[i] == null)
                continue;

              if (isTerrainCollider || hit.collider.tag == impactObjects[i].name) {
                dohit = true;
                // The hole sits 0.02 units off the surface and is parented to the hit object when
                // it has a Rigidbody or is not static, so it moves with it; terrain matches on
                // players spawn none.
                if (!isTerrainCollider || !hitPlayer) {
                  GameObject newObj = Instantiate(impactObjects[i], hit.point + hit.normal * 0.02f, newRot);
                  if (hit.transform.gameObject.GetComponentInChildren<Rigidbody>() || !hit.collider.gameObject.isStatic) {
                    newObj.transform.parent = hit.transform;
                  }
                }

                IHitable iHitable = hit.transform.GetComponent<IHitable>();
                if (iHitable == null) {
                  break;
                }
                // An IHitable takes the hit itself, and impact force is then skipped.
                ignoreImpactForce = true;
                iHitable.Hit();
                break;
              }
            }
          }

          if (dohit) {
            // The projectile snaps to the hit point and records direction, point and body for
            // doImpactForce.
            newPos = hit.point;
            hasHit = true;
            impactDir = tf.forward;
            hitPoint = hit.point;
            hitRB = hit.rigidbody;
            tf.position = newPos;

            if (hitRB && hit.collider.tag == "Blood" && hitPlayer && !hitPlayer.isClient) {
              hitPlayer.curEntity.bulletForce((Vector3)impactDir * impactForce, hit.point - hitRB.position, hit.collider, this);
            }

            if (targetCollider.tag == "Asteroid") {
              Asteroid a = targetCollider.gameObject.GetComponent<Asteroid>();
              if (a) {
                a.doHit(damage);
              }

            } else if (targetCollider.tag == "ExplosiveMine") {
              ExplosiveMine mineExplode = targetCollider.transform.root.GetComponent<ExplosiveMine>();
              // A mine younger than 2 seconds causes a return before impact and damage, but hasHit
              // is already set, so Update stops handling this projectile.
              if (mineExplode.timeAlive > 2) {
                mineExplode.explode();
              } else {
                return;
              }
            } else {
              if (isForceFieldCollider) {
                hit.collider.gameObject.GetComponent<FadeShader>().setAlpha(0.5f);
              }
            }

            removeFX();
            if (hitPlayer != null) {
              impact(showTeamColorBlastOnHit);
            } else {
              impact(true);
            }

            // Direct hitbox damage needs a client or bot owner and is skipped between two bots;
            // players hit without a HitBox take no direct damage here.
            if (player.isBot || player.isClient) {
              if (hitPlayer != null) {
                if (!player.isBot || !hitPlayer.isBot) {
                  if (hitPlayer.curEntity.isSpawnProtectable && hitPlayer.secsSinceKilled > 1 && hitPlayer.secsSinceKilled < GameData.s.settings.spawnProtectionSecs) { g.inform("(Spawn Protected)"); break;}
                  // Teammates take no damage; the message and the large damage value only mark the
                  // protection.
                  if (hitPlayer.teamName == player.teamName) { // team - so make invulnerable. Except for Pick up objects like Car
                    if ((!hitPlayer.curEntity || !hitPlayer.curEntity.isPickUp) && hitPlayer.curEntity.showTeammateProtected) {
                      g.inform("(TeamMate Protected)");
                      g.informDmg(-999999, tf.position, Vector3.zero);
                    }
                  } else {   // opponent
                    if (hitbox) {
                      hitbox.applyDamage(damage, this);
                    }
                  }
                }
              }
            }
          }
          // Only the first valid hit is processed.
          if (dohit) {
            break;
          }
        }
        // The next cast starts where this one ended.
        prevRayEndPoint = newPosRay;
      }
    }

  }

}
