/*
 * Acts as a spherical planet: FixedUpdate pulls each registered Rigidbody toward the centre and
 * damps its velocity, and Update can move and rotate the planet under the client's movement.
 * Bodies join through addRigidbody and leave through removeRigidbody. The body passed to
 * assignPlayerRB also gets the gravity-zone direction and altitude-based drag. getUpDir gives the
 * outward direction at any point.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Zalritor
{
    public class mgPlanet : MonoBehaviour
    {
        public float mass = 1.5e9f;
        public float radius = 20000.0f;
        public float atmosphereHeight = 200f;
        [Range(0f, 1f)] public float atmosphereDensity = 0.1f;

        float G = 6.67408f;
        public bool rotateUnderPlayer = false;
        public bool gravityEnabled = false;
        [NonSerialized] 
        public float playerFrict;
        [HideInInspector]
        public float waterRadius;

        Rigidbody playerRB;
        Game g;
        [HideInInspector]
        public Transform tf;
        List<Rigidbody> rbs;
        Vector3 prevPlayerPos;
        Vector3 origPlayerPos;

        void Awake()
        {
            g = Game.s;
            tf = transform;
            rbs = new List<Rigidbody>();
        }

        void Start()
        {
            // Needs Game.s.client to exist by Start; its position seeds the rotation tracking.
            prevPlayerPos = g.client.tf.position;
            origPlayerPos = g.client.tf.position;
        }

        public void assignPlayerRB(Rigidbody _rb)
        {
            playerRB = _rb;
        }

        /// <summary>
        /// Translates the planet by the client's step since the last call (passed through ClampY0),
        /// then turns it about the axis perpendicular to that step and world up, by the step's arc
        /// angle at the client's distance. Example: a 10-unit step 20000 units from the centre
        /// turns it 10/20000 rad ≈ 0.029°.
        /// </summary>
        void doRotateUnderPlayer()
        {
            Vector3 curPlayerPos = g.client.tf.position;
            float distFromPlanetCenter = (curPlayerPos - tf.position).magnitude;
            Vector3 difDist = (curPlayerPos - prevPlayerPos).ClampY0();
            tf.Translate(difDist, Space.World);
            Vector3 rotAxis = Vector3.Cross(difDist.normalized, Vector3.up);
            float ang = (difDist.magnitude / distFromPlanetCenter) * Mathf.Rad2Deg;
            tf.RotateAround(tf.position, rotAxis, ang);
            prevPlayerPos = g.client.tf.position;
        }


        public Vector3 getUpDir(Vector3 pos)
        {
            return (pos - tf.position).normalized;
        }


        /// <summary>
        /// Duplicates are ignored, so a body is never pulled twice per step.
        /// </summary>
        public void addRigidbody(Rigidbody rb)
        {
            if (rbs.Contains(rb))
                return;
            rbs.Add(rb);
        }

        public void removeRigidbody(Rigidbody rb)
        {
            rbs.Remove(rb);
        }

        void Update()
        {
            if (rotateUnderPlayer)
            {
                doRotateUnderPlayer();
            }
        }

        void FixedUpdate()
        {
            if (!gravityEnabled)
            {
                return;
            }

            Vector3 planetPos = tf.position;

            foreach (Rigidbody rb in rbs)
            {
                // Destroyed and sleeping bodies are skipped.
                if (rb == null || rb.IsSleeping())
                    continue;

                Vector3 difDist = rb.position - planetPos;
                Vector3 forceDir = -difDist.normalized;
                // Outside the radius the pull stays at its surface value; inside, it shrinks
                // linearly with depth. With the defaults it is about 25 × rb.mass, so halfway to
                // the centre a body feels about 12.5 × rb.mass.
                float forceMagnitude = G * (mass * rb.mass / radius / radius);


                if (difDist.magnitude <= radius)
                {
                    forceMagnitude *= (difDist.magnitude / radius);
                }

                // When the player's car is in a gravity zone, its pull points along that zone's
                // down instead of toward the centre.
                if (playerRB == rb && g.client.drivingCar.inGravZone)
                {
                    forceDir = -g.client.drivingCar.inGravZone.up.normalized;
                }

                rb.AddForce(forceDir * forceMagnitude);

                if (playerRB == rb)
                {
                    if (atmosphereDensity > 0f)
                    {
                        float distFromSeaLevel = g.client.drivingCar.distToPlanetSeaLevel;
                        // Example: 50 units above sea level with an atmosphere height of 200 gives
                        // 0.75, and a density of 0.1 then scales velocity by 0.99925 each physics
                        // step.
                        playerFrict = Mathf.Clamp01(1.0f - distFromSeaLevel / atmosphereHeight);
                        if (playerFrict > 0f)
                        {
                            rb.linearVelocity *= (1f - playerFrict * atmosphereDensity * 0.01f);
                        }
                    }
                }
                else
                {
                    // Other bodies lose a fixed share of their velocity each step regardless of
                    // altitude: 1% with density 0.1.
                    rb.linearVelocity *= (1f - atmosphereDensity * 0.1f);
                }
            }

        }
    }
}
