/*
 * Emits dust smoke under a wheel, with a strength that builds from dirt force, forward speed and
 * sideways drift and then decays. Awake spawns the smoke prefab at the tyre's contact point. Start
 * caches its particle modules and schedules slowUpdate every 0.3 seconds. slowUpdate keeps a
 * dustiness value that updateSmoke turns into emission rates.
 */
using UnityEngine;

namespace Zalritor {
    public class Skidsmoke : MonoBehaviour
    {
        public GameObject smokePrefab;
        public float smokeThresh = 1f; // when to emit
        public float dustinessCoef = 1f;
        public float maxDustiness = 5f;
        public float dampDustCoef = 0.97f;
        GameObject smoke;
        ParticleSystem pSys;
        ParticleSystem.EmissionModule emitter;
        ParticleSystem.MainModule pSysMain;
        Transform tf;
        float tireRadius;
        mgCar car;
        SuperWheel superWheel;
        float dustiness = 0;
        Vector3 prevPos;

        void Awake()
        {
            if (Game.s.isInGarage)
            {
                // Garage has a unique wheel collider setup and can't use this component because "car" is not found in the hierarchy
                enabled = false;
            }
            // Start checks enabled again and OnDisable checks pSys, because none of the fields
            // below are set when the garage disables the component.
            if (!enabled) return;
            tf = transform;
            car = tf.root.GetComponent<mgCar>();
            prevPos = car.transform.position;
            var wCol = GetComponent<WheelCollider>();
            if (wCol == null) 
            {
                // If the wheel has no collider of its own, a root child named "Collider_" plus
                // this object's name must exist.
                wCol = tf.root.Find("Collider_" + tf.name).GetComponent<WheelCollider>();
            }
            tireRadius = wCol.radius;
            superWheel = this.GetComponent<SuperWheel>();
            smoke = GameObject.Instantiate(smokePrefab);
            smoke.transform.parent = tf;
            smoke.transform.localPosition = new Vector3(0f, -tireRadius, 0f);
        }

        void Start() 
        {
            if (!enabled) return;
            pSys = smoke.GetComponent<ParticleSystem>();
            emitter = pSys.emission;
            pSysMain = pSys.main;
            InvokeRepeating("slowUpdate", 0.3f, 0.3f);
        }

        void OnDisable()
        {
            if (pSys) reset();
        }

        void reset()
        {
            dustiness = 0F;
            updateSmoke(0);
        }

        void slowUpdate()
        {
            if (car.tf == null) return;
            if (!car.tf.gameObject.activeInHierarchy) return;
            if (car.pentityType == PentityType.Jet && car.jetParams.isOnRunway)
            {
                reset();
                return;
            }
            // A move of more than 400 units between two 0.3 s ticks pauses emission for that tick,
            // so no smoke is spread across the gap.
            if (Vector3.Distance(car.tf.position, prevPos) > 400)
            {
                emitter.enabled = false;
                prevPos = car.tf.position;
                return;
            }
            else
            {
                emitter.enabled = true;
                prevPos = car.tf.position;
            }
            if (superWheel.onGround)
            {
                if (car.relativeVelocity.magnitude > 1)
                {
                    // Example: dirtForce 10, smokeThresh 1, dustinessCoef 1 and speed 20 give
                    // 10*10*0.1 - 1 + 20*0.01 = 9.2 before drift is added. A low dirt force makes
                    // this negative and drains dustiness.
                    var dst = (superWheel.dirtForce * superWheel.dirtForce * 0.1f - smokeThresh) * dustinessCoef + (car.relativeVelocity.magnitude * 0.01f);

                    // Drifting produces more dirt
                    var rightAxisVel = Mathf.Abs(car.relativeVelocity.x);
                    dst += rightAxisVel * dustinessCoef;

                    dustiness += dst;

                }
                dustiness = Mathf.Clamp(dustiness, 0, maxDustiness);
            }
            // Decays 3% per tick. Airborne wheels also take dampDustCoef*0.9, so with the defaults
            // dustiness falls to about 0.85 of its value per tick.
            dustiness *= dampDustCoef;
            if (!superWheel.onGround) 
            {
                dustiness *= (dampDustCoef * 0.9f);
            }

            if (dustiness < 1) dustiness = 0;
            updateSmoke(car.curVelMag);
        }

        void updateSmoke(float vel)
        {
            // Example: speed 20 and dustiness 5 give 0.0001 + 0.1*5*2, about 1 particle per second
            // and per unit travelled. At dustiness 0 only the 0.0001 baseline remains.
            emitter.rateOverTimeMultiplier = 0.0001f + (vel * 0.005f) * dustiness * 2;
            emitter.rateOverDistanceMultiplier = emitter.rateOverTimeMultiplier;
        }
    }
}
