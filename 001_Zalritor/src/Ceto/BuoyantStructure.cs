/*
 * Keeps a rigidbody afloat: each physics step, every child buoy computes its forces, and the
 * forces of submerged buoys are applied, scaled, at that buoy's position. Setup runs from a
 * zero-delay Invoke. In a play level it removes the component unless the root car's player is the
 * client; otherwise it caches the rigidbody and buoys.
 */
using UnityEngine;

namespace Ceto
{
    /// @brief A component that makes a rigidbody float.
    ///
    /// Attach it and add buoy components beneath it to get the object to float on
    /// water.
    public class BuoyantStructure : MonoBehaviour
    {
        [HideInInspector]
        public bool isInWater = false;

        //The force of the buoyancy is multiplied with this.
        public float forceCoef = 10.0f;

        //Damp the velocity by this amount each frame if in the water.
        public float dampVel = 0.99f;

        private Rigidbody rb;
        // Sub-buoys are collected once at start, not every frame.
        private Buoyancy[] buoys;

        // Start is called before the first frame update
        void Start()
        {
            Invoke("doStart", 0);
        }

        void doStart()
        {
            if (Zalritor.Game.s.isPlayLevel && !transform.root.GetComponent<Zalritor.mgCar>().player.isClient)
            {
                Destroy(this);
                return;
            }

            rb = GetComponent<Rigidbody>();
            buoys = GetComponentsInChildren<Buoyancy>();

            for (int i = 0; i < buoys.Length; i++)
            {
                buoys[i].PartOfStructure = true;
                buoys[i].UpdateProperties();
            }
        }

        // FixedUpdate is called once per fixed step.
        void FixedUpdate()
        {
            // Buoys stay null until doStart has run, so physics steps before setup apply nothing.
            if (buoys == null)
            {
                return;
            }

            // Reset each step; it ends true if any buoy reported being in water.
            isInWater = false;

            for (int i = 0; i < buoys.Length; i++)
            {
                Vector3 buoyPosition = buoys[i].transform.position;
                bool inWater = buoys[i].UpdateForces(rb, buoyPosition);
                Vector3 force = buoys[i].TotalForces;
                if (inWater)
                {
                    isInWater = true;
                    rb.AddForceAtPosition(force * forceCoef, buoyPosition);
                    // Damping compounds per submerged buoy: with four buoys in water and dampVel
                    // at 0.99, velocity is scaled by about 0.961 each step.
                    rb.linearVelocity *= dampVel;
                }
            }
        }
    }
}
