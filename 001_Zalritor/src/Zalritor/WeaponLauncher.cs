/*
 * Fires one shot of a weapon for a given mgGun, and shows the ammo count and reload state for the
 * local player. Each Shoot call spends one round, spawns an optional team-coloured muzzle flash,
 * spawns and launches the projectile, and kicks the car back if the shooter is driving. It also
 * ejects a shell casing and plays a random firing sound. When the magazine is empty, a local
 * client's shot becomes a reload instead: ammo is zeroed at once and refilled two seconds later
 * through Invoke, guarded by isReloading.
 */
using UnityEngine;

namespace Zalritor
{

    /// <summary>
    /// Awake reads the AudioSource from this object and adds one only if none is found.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    public class WeaponLauncher : MonoBehaviour
    {
        public GameObject projectilePrefab;
        public bool raycastFromCamera = false; //if true, raycast from camera instead of gun.firePoint.position

        public bool InfinityAmmo;
        public float turboJuiceCost = 1f; //how much turbojuice each shot costs

        /// <summary>
        /// Counts down once per shot; Shoot forces it to 1 first for InfinityAmmo and for players
        /// that are not the local client, so their shots never run dry.
        /// </summary>
        public int cAmmo = 10;
        public int AmmoMax = 10;

        public float ShellLifeTime = 4f;
        public float shellScale = 1.5f;
        public int ShellOutForce = 300;
        public GameObject shellObj;
        public GameObject Muzzle;
        public float MuzzleLifeTime = 2f;
        /// <summary>
        /// When non-empty, it needs at least two entries: index 0 is used for team "blue" and index
        /// 1 for any other team, and it overwrites Muzzle on each shot.
        /// </summary>
        public GameObject[] MuzzleColors;

        public AudioClip[] gunSounds;
        private AudioSource asrc;
        public float gunSoundsVol = 0.5f;
        public AudioClip reloadSnd;

        public float recoilForceMag; //how much recoil is applied to the vehicle after firing this weapon

        private Transform tf;
        private Game g;
        private Collider[] entityColliders;

        private GameObject target;
        /// <summary>
        /// Set by reload and cleared by refillAmmo, so repeated empty-trigger presses during the
        /// two-second wait do not queue extra refills.
        /// </summary>
        private bool isReloading = false;

        void Awake ()
        {
            tf = transform;

            //init asrc
            if (!asrc) {
                asrc = GetComponent<AudioSource>();
                if (!asrc) {
                    asrc = gameObject.AddComponent<AudioSource>();
                }
                // Doppler off and full 3D blend, so shots are heard by position without pitch
                // shifts from moving vehicles.
                asrc.dopplerLevel = 0;
                asrc.spatialBlend = 1f;//3d emitter
            }
        }

        public void reload(mgGun gun)
        {
            // Later calls return here until refillAmmo has run.
            if (isReloading) { return; }
            if (gun.player.soldier) {  gun.player.soldier.reloadGunAnim(); }
            isReloading = true;
            cAmmo = 0;
            CanvasGame.s.ammoTxt.text = cAmmo.ToString();
            if (reloadSnd) { asrc.PlayOneShot(reloadSnd); }
            // Calls refillAmmo by its name after 2 seconds, so renaming that method breaks
            // reloading.
            Invoke("refillAmmo", 2);
        }
        void refillAmmo()
        {
            cAmmo = AmmoMax;
            CanvasGame.s.ammoTxt.text = cAmmo.ToString();
            isReloading = false;
        }

        /// <summary>
        /// Turns both null and Vector3.zero into null, so proj.fire gets one "no direction" value
        /// whichever of the two the caller passed.
        /// </summary>
        public static Vector3? NormalizeFireDir(Vector3? dir)
        {
            //if dir is a zero vector, then convert to null
            if (dir != null && dir != Vector3.zero) {
                return dir;
            }
            return null;
        }

        // Takes dir null parameter to use the default gun aim as the dir for the projectile 
        public void Shoot(mgGun gun, Vector3? dir)
        {
            if (gun == null) {  return; }
            g = Game.s;
            var localAimPos = gun.firePoint.InverseTransformPoint(gun.aimPos);
            // Setting 1 means the shot below always goes through and leaves cAmmo at 0 for these
            // shooters.
            if (InfinityAmmo || !gun.player.isClient) { cAmmo = 1; }
            if (cAmmo > 0) {
                float distToCamera = Vector3.Distance(tf.position, g.cam.transform.position);
                cAmmo--;

                if (!InfinityAmmo && gun.player == g.client) { CanvasGame.s.ammoTxt.text = cAmmo.ToString(); }
                // Runs before the null check on Muzzle, so a team flash replaces whatever prefab
                // was assigned.
                if (MuzzleColors.Length != 0)
                {
                    if (gun.player.teamName == "blue")
                    {
                        Muzzle = MuzzleColors[0];
                    }
                    else
                    {
                        Muzzle = MuzzleColors[1];
                    }
                }
                if (Muzzle)
                {
                    // Parented to the fire point so the flash moves with the gun, and removed
                    // after MuzzleLifeTime seconds.
                    var MuzzleClone = Instantiate(Muzzle, gun.firePoint.position, transform.rotation);
                    MuzzleClone.transform.parent = gun.firePoint;
                    MuzzleClone.transform.LookAt(gun.aimPos);
                    Destroy(MuzzleClone, MuzzleLifeTime);
                }

                //instantiate and launch projectile
                if (projectilePrefab) {
                    var firePos = gun.firePoint.position;
                    // When the aim point is less than 0.4 units in front of the fire point (or
                    // behind it), the spawn point is pulled back 0.4 units along
                    // firePoint.forward.
                    if (localAimPos.z < 0.4f) 
                    {
                        firePos -= gun.firePoint.forward * 0.4f;
                    }
                    var projObj = Instantiate(projectilePrefab, firePos, Quaternion.identity);
                    var proj = projObj.GetComponent<mgProjectile>();

                    //a missing direction is treated as a zero vector
                    if (dir == null) dir = Vector3.zero;
                    // With dir set to zero, the projectile is pointed at its own position;
                    // NormalizeFireDir turns that zero back into null for fire.
                    projObj.transform.LookAt(projObj.transform.position + dir.Value, Vector3.up);

                    // Only an exact ArmControllerScript overrides the prefab's speed and damage;
                    // any other controller keeps the prefab values.
                    if (gun.curGunController != null && gun.curGunController.GetType() == typeof(ArmControllerScript)) {
                        ArmControllerScript controller = gun.curGunController as ArmControllerScript;
                        proj.speed =  controller.ShootSettings.bulletVelocity;
                        proj.damage = controller.ShootSettings.damage;
                    }

                    // Only the local client's and bots' projectiles deal damage; shots replayed
                    // for other players are visual.
                    if (gun.player == g.client || gun.player.isBot) {
                        proj.doDamage = true;
                    }

                    proj.fire(gun.player, projObj, raycastFromCamera && gun.player.isClient, NormalizeFireDir(dir));

                    //apply recoil if player is in car
                    if (gun.player.isInCar) {
                        // Acceleration mode ignores the car's mass, so the same recoilForceMag
                        // pushes light and heavy cars back equally, opposite to the projectile's
                        // facing.
                        gun.player.drivingCar.rb.AddForce(-projObj.transform.forward * recoilForceMag, ForceMode.Acceleration);
                    }

                    if (proj.rb != null) {
                        // Stops the new projectile from hitting the shooter's own enabled
                        // colliders.
                        var frontCol = proj.rb.GetComponent<Collider>();

                        foreach (Collider col in proj.player.curEntity.colliders) {
                            if (col.enabled) {
                                Physics.IgnoreCollision(frontCol, col);
                            }
                        }
                    }
                }

                //instantiate shell
                if (shellObj && distToCamera < 60) {
                    // Shells spawn only within 60 units of the camera, offset up and to the right
                    // of the launcher.
                    var outVec = tf.up + tf.right;

                    var shellClone = Instantiate(shellObj, tf.position + outVec, Random.rotation);
                    shellClone.transform.localScale = new Vector3(shellScale, shellScale, shellScale);
                    var rb = shellClone.GetComponent<Rigidbody>();
                    // The shell takes the gun's rigidbody velocity first, so it does not drop
                    // behind a moving shooter.
                    rb.linearVelocity = gun.rb.linearVelocity;
                    // With ShellOutForce 300, the force is about 600 along each of up and right,
                    // plus a random vector of size up to about 1 scaled by 300.
                    rb.AddForce(((outVec*2) + Game.getRndVector(1))*ShellOutForce);
                    Destroy(shellClone.gameObject, ShellLifeTime);
                }

                //play firing sound
                if (gunSounds.Length != 0 && asrc) {
                    // Picks a random clip, with the volume scaled by both the global sfx volume
                    // and gunSoundsVol.
                    asrc.PlayOneShot(gunSounds[Random.Range(0, gunSounds.Length)], g.sfxVol * gunSoundsVol);
                }
            } else {
                // Only the local client reloads; other shooters already skipped this branch
                // because their ammo was forced to 1.
                if (gun.player.isClient) {
                    reload(gun);
                }
            }
        }

    }
}
