/*
 * Trigger volume that marks a PlayerEntity as inside an underwater tunnel. It finds the entity on
 * the root of whichever collider touches it, sets the flag on every stay callback, and clears it
 * when a collider leaves. An entity with several colliders can therefore lose the flag briefly
 * until the next stay callback sets it again.
 */
using UnityEngine;

namespace Zalritor
{
    public class UnderwaterTunnelZone : MonoBehaviour
    {
        void OnTriggerStay(Collider other)
        {
            PlayerEntity e = other.transform.root.GetComponent<PlayerEntity>();

            if (e)
            {
                e.insideUnderwaterTunnel = true;
            }
        }
        void OnTriggerExit(Collider other)
        {
            PlayerEntity e = other.transform.root.GetComponent<PlayerEntity>();

            if (e)
            {
                e.insideUnderwaterTunnel = false;
            }
        }
    }
}
