/*
 * Drives a weapon model through its required IShooter and genericShooter components. It reports
 * whether firing or a grenade throw is allowed and sets the model's layer, parent and pose when it
 * is equipped. It spawns projectiles with random spread for the local client and bots, and with
 * exact aim for other players. Aiming holds suppressible parts near their rest pose, raises the
 * scope camera frame rate and narrows spread.
 */
using UnityEngine;


namespace Zalritor
{
    [System.Serializable]
    [RequireComponent(typeof(IShooter), typeof(genericShooter))]
    public class RealGunController : GunController
    {
        [SerializeField] private string clientLayer = "PlayerWeapon", otherPlayerLayer = "Player";
        public float shootDelay = .1f;
        
        public Transform netParentTo;
        public mgProjectile projectilePrefab;
        public SlowRenderCam slowScopeCam;

        public float spreadSize;
        public float spreadSizeVelCoef;
        /// <summary>
        /// This class never changes the flag, so totalAmmo reads back clipSize; the setter still
        /// stores the value.
        /// </summary>
        private bool isInfiniteAmmo = true;

        public SuppressibleObj[] suppressWhileAimedObjs;

        [Space(15)]
        public float suppressWhileAimedAmt = 0.9f;
        private bool _isAiming;
        public override bool isAiming
        {
            get => _isAiming;
            set
            {
                // Setting isAiming pushes the state to every suppressible part: 0.9 pulls each
                // mostly back to its rest pose every frame, and 0 releases it.
                _isAiming = value;
                foreach (var obj in suppressWhileAimedObjs)
                {
                    obj.suppressAmount = _isAiming ? suppressWhileAimedAmt : 0f;
                }

                // The scope camera renders at 40 FPS while aiming and 20 otherwise; the check
                // skips guns without a scope camera.
                if (slowScopeCam) slowScopeCam.FPS = _isAiming ? 40 : 20;
            }
        }

        genericShooter genericShooter;
        [System.NonSerialized] public IShooter shooter;

        private int _totalAmmo;
        public override int totalAmmo
        {
            get => isInfiniteAmmo ? clipSize : _totalAmmo;
            set => _totalAmmo = value;
        }

        private int _currentAmmo;
        public override int currentAmmo { get => _currentAmmo; set => _currentAmmo = value; }

        public override mgProjectile projectile => projectilePrefab;

        protected override void Awake()
        {
            base.Awake();
            shooter = this.GetComponent<IShooter>();
            genericShooter = this.GetComponent<genericShooter>();
            // This only logs; Shoot checks again before use.
            if (shooter == null) Debug.LogError($"{this}:{transform.root}" + " IShooter component is required!");
        }
        
        public override bool CanShoot()
        {
            if (shooter == null)
            {
                print("shooter is null!");
                // The lookup is retried once before the call is delegated.
                shooter = this.GetComponent<IShooter>();
            }
            return shooter.CanShoot();
        }

        public override bool CanThrowGrenade()
        {
            // A grenade is allowed only when no animation is playing on the shooter and the
            // shooter reports that it can fire.
            return !genericShooter.anim.isPlaying && genericShooter.canFire;
        }

        public override void SetMeleeMode(bool b)
        {
            genericShooter.setMeleeMode(b);
        }
        public override void equip(bool b)
        {
            if (b)
            {
                // The local client's weapon uses clientLayer and remote copies use
                // otherPlayerLayer, applied to all children.
                gameObject.SetLayerRecursively(soldier.player.isClient ? clientLayer : otherPlayerLayer);

                // Remote copies are mounted on netParentTo with a zeroed local pose, activated,
                // and have their Animation component disabled.
                if (!soldier.player.isClient)
                {
                    if (netParentTo == null) Debug.LogError($"{this} netParentTo={netParentTo}");
                    transform.parent = netParentTo;
                    transform.localPosition = Vector3.zero;
                    transform.localRotation = Quaternion.identity;
                    transform.gameObject.SetActive(true);
                    GetComponent<Animation>().enabled = false;
                }
                // The sibling index serves as the weapon index for the selector, for both client
                // and remote players.
                soldier.realWeaponSelector.startSelectingWeapon(transform.GetSiblingIndex());
            }
            else
            {
                // Unequipping hides only remote copies; the client's object stays active here.
                if (!soldier.player.isClient) gameObject.SetActive(false);
            }
        }

        public override void showFire(mgGun gun, System.Nullable<Vector3> dir)
        {
            Shoot(gun, dir);
        }

        public void Shoot(mgGun gun, System.Nullable<Vector3> dir)
        {
            if (shooter == null)
            {
                Debug.LogError($"{this}:{transform.root}" + "IShooter component is required!");
                return;
            }
            // If the shooter refuses the shot, no projectile is spawned.
            if (!shooter.Shoot()) return;

            // The projectile count is read from gun.curGunController, not from this controller.
            for (var i = 0; i < gun.curGunController.projectileCount; i++)
            {
                // The spawn point is pulled back along dir by firePointRetract; dir must have a
                // value, or .Value throws.
                var projObj = Instantiate(projectilePrefab.gameObject, gun.firePoint.position - dir.Value * gun.firePointRetract, Quaternion.identity);
                var proj = projObj.GetComponent<mgProjectile>();
                // Only projectiles from the client or a bot get doDamage set; the others keep the
                // prefab's value.
                if (gun.player.isClient || gun.player.isBot) proj.doDamage = true;

                if (gun.player.isClient || gun.player.isBot)
                {
                    Vector3 spreadDir = dir.Value;
                    // Spread picks a uniform radius up to getSpread() and a uniform angle in the
                    // gun's local XY plane. It converts that offset to world space, adds it to dir
                    // and renormalises. A uniform radius packs shots toward the centre.
                    float magnitude = Random.Range(0, getSpread()); //magnitude of the vector
                    float theta = Random.Range(0, 2 * Mathf.PI);
                    Vector3 deviation = new Vector3(magnitude * Mathf.Cos(theta), magnitude * Mathf.Sin(theta), 0);
                    spreadDir = (spreadDir + transform.TransformDirection(deviation)).normalized;
                    gun.shootDir = spreadDir;
                }
                else
                {
                    // Other players fire straight from the fire point toward aimPos, with no
                    // spread.
                    gun.shootDir = (gun.aimPos - gun.firePoint.position).normalized;
                }
                proj.fire(gun.player, projObj, false);

                // Ignore collisions with the shooter's colliders
                if (proj.rb != null)
                {
                    var projCol = proj.rb.GetComponent<Collider>();
                    foreach (var col in proj.player.curEntity.colliders)
                    {
                        // Disabled colliders are skipped, so only the active colliders of the
                        // firing entity are ignored.
                        if (col.enabled) Physics.IgnoreCollision(projCol, col);
                    }
                }
            }
        }

        private float getSpread()
        {
            // Spread grows with the square root of speed. For example, spreadSize 2, speed 4 and
            // coef 0.5 give 2*(1+2*0.5)*0.03=0.12, which becomes 0.036 while aiming.
            float spread = spreadSize * (1 + Mathf.Sqrt(soldier.rb.linearVelocity.magnitude) * spreadSizeVelCoef) * 0.03f;
            if (isAiming)
            {
                spread *= 0.3f;
            }
            return spread;
        }
    }
}
