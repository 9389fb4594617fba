/*
 * Defines the contract every weapon controller meets: ammo and aiming state, equipping, shooting
 * and grenade checks, plus the soldier and mgGun links that init stores.
 */
using UnityEngine;
using Zalritor;

namespace Zalritor
{
    //! Base Gun Controller
    public abstract class GunController : MonoBehaviour
    {
        //! Whether the gun can automatically fire or not
        public bool isAutoFire;
        public Sprite iconSprite;

        public abstract mgProjectile projectile { get; }
        public abstract bool isAiming { get; set; }
        public abstract int totalAmmo { get; set; }
        public abstract int currentAmmo { get; set; }

        public int clipSize = 20;

        public int projectileCount = 1;

        public abstract void equip(bool b);
       
        public abstract bool CanShoot();
        public abstract bool CanThrowGrenade();
        public abstract void SetMeleeMode(bool b);

       public mgSoldier soldier { get; set; }
       public mgGun mgGun { get; set; }
       

        public virtual void showFire() { }
        public virtual void showFire(mgGun mgGun, Vector3? dir) { }


        /// <summary>
        /// Gives currentAmmo the clipSize default; a subclass that calls base.Awake first can
        /// overwrite it afterwards.
        /// </summary>
        protected virtual void Awake()
        {
            currentAmmo = clipSize;
        }

        public virtual void init(mgSoldier soldier)
        {
            this.soldier = soldier;
            this.mgGun = soldier.gun;
        }
    }
}
