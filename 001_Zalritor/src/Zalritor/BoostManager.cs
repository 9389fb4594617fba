/*
 * Keeps a static instance that takes absorbed orbs out of play. The orb is deactivated, and when
 * its respawnDelay is positive, its respawn is invoked after that delay.
 */
using UnityEngine;

namespace Zalritor
{
    /// <summary>
    /// Manages the boost respawning
    /// </summary>
    public class BoostManager : MonoBehaviour
    {
        public static BoostManager s;

        void Awake()
        {
            s = this;
        }

        public void absorb(Orb orb)
        {
            orb.gameObject.SetActive(false);
            if (orb.respawnDelay > 0)
            {
                orb.Invoke("respawn", orb.respawnDelay);
            }
        }
    }
}
