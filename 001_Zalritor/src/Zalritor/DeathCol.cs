/*
 * Kills a player whose vehicle touches this object, by collision or by trigger. Only colliders on
 * the Vehicle layer count, and the PlayerEntity is looked up the collider's parent chain.
 */
using UnityEngine;

namespace Zalritor
{
    public class DeathCol : MonoBehaviour
    {
        void OnCollisionEnter(Collision col)
        {
            if (col.gameObject.layer != LayerMask.NameToLayer("Vehicle")) return;

            PlayerEntity pentity = col.transform.GetComponentInParent<PlayerEntity>();
            if (pentity)
            {
                Kill(pentity);
            }
        }

        void OnTriggerEnter(Collider col)
        {
            if (col.gameObject.layer != LayerMask.NameToLayer("Vehicle")) return;

            PlayerEntity pentity = col.transform.GetComponentInParent<PlayerEntity>();
            if (pentity)
            {
                Kill(pentity);
            }
        }

        void Kill(PlayerEntity pentity)
        {
            // Damage applies only in single-player, or to bots or players flagged isClient, and
            // takes 100 health with cause Suicide.
            if (Game.isSinglePlayer || pentity.player.isBot || pentity.player.isClient)
            {
                pentity.addHealth(-100f, PlayerEntity.InjuryCause.Suicide);
            }
        }
    }
}
