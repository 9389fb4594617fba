/*
 * Turns a projectile hit on a limb collider into damage against the PlayerEntity above it.
 */
using UnityEngine;

namespace Zalritor
{
    public class HitBox : MonoBehaviour
    {
        public float maxDamage = 10;
        private PlayerEntity hitPlayerEntity;

        private void Start()
        {
            hitPlayerEntity = transform.GetComponentInParents<PlayerEntity>();
        }

        public void applyDamage(float damage, mgProjectile mgProj)
        {
            // For example, damage 1 with maxDamage 10 gives RoundToInt(5)=5, which is passed
            // negated along with the offset from the player's origin.
            int limbDamage = Mathf.RoundToInt(damage * maxDamage * .5f);
            mgProj.causeDamage(mgProj.player.curEntity, hitPlayerEntity, -limbDamage, (transform.position - hitPlayerEntity.player.tf.position));
        }
    }
}
