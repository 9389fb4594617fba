/*
 * Gathers every GunController beneath this object, inactive ones included, and initialises each
 * with the mgSoldier on the hierarchy root.
 */
using UnityEngine;

namespace Zalritor
{
    public class GunventoryContainer : MonoBehaviour
    {
        [System.NonSerialized] public GunController[] guns;
        mgSoldier soldier;
        void Awake()
        {
            guns = transform.GetComponentsInChildren<GunController>(true);
            soldier = transform.root.GetComponent<mgSoldier>();
            foreach (var gun in guns) gun.init(soldier);

        }
    }
}
