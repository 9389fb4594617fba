/*
 * The soldier's weapon-kit parts. weaponselector shows the chosen gun among the guns under
 * weaponsParent (its own children when unset) and remembers when the last grenade left the hand.
 * genericShooter is the per-gun fire gate: a gun cannot fire while it is held in melee mode (hands
 * busy, e.g. throwing a grenade); anim is the gun's legacy Animation. GrenadeScript flies a thrown
 * grenade and blows it up when its fuse has burnt down.
 */
using UnityEngine;

namespace Zalritor
{
    public class weaponselector : MonoBehaviour
    {
        public Transform weaponsParent;
        [System.NonSerialized] public float lastGrenadeThrowTime = -1000f;
        [System.NonSerialized] public int currentWeapon = -1;

        public void startSelectingWeapon(int index)
        {
            Transform parent = weaponsParent ? weaponsParent : transform;
            currentWeapon = index;
            for (int i = 0; i < parent.childCount; i++)
                parent.GetChild(i).gameObject.SetActive(i == index);
        }
    }

    public class genericShooter : MonoBehaviour
    {
        public Animation anim;
        [System.NonSerialized] public bool canFire = true;

        void Awake()
        {
            if (anim == null) anim = GetComponent<Animation>();
        }

        public void setMeleeMode(bool melee) { canFire = !melee; }
    }

    [RequireComponent(typeof(Rigidbody))]
    public class GrenadeScript : MonoBehaviour
    {
        public float fuseTime = 3f;
        public GameObject explosionPrefab;
        public float explosionLife = 5f;
        [System.NonSerialized] public mgGun thrower;

        /// Thrown along the grenade's forward at strength m/s on top of the thrower's own velocity.
        public void launch(mgGun gun, float strength)
        {
            thrower = gun;
            Vector3 inherited = gun && gun.rb ? gun.rb.linearVelocity : Vector3.zero;
            GetComponent<Rigidbody>().linearVelocity = inherited + transform.forward * strength;
            Invoke(nameof(explode), fuseTime);
        }

        void explode()
        {
            if (explosionPrefab) Destroy(Instantiate(explosionPrefab, transform.position, Quaternion.identity), explosionLife);
            Destroy(gameObject);
        }
    }
}
