/*
 * Wake segment spawned behind a moving PlayerEntity. It fades in over its first second, then fades
 * out while it keeps growing, and destroys itself after the timeout. setParent must run before the
 * first FixedUpdate, because it is the only place tf is assigned.
 */
using UnityEngine;

namespace Zalritor
{
    class WakeSeg : MonoBehaviour
    {
        Transform tf;
        PlayerEntity boat;
        /// <summary>
        /// Per-physics-step multipliers: with a 0.02 s step, 150 steps in 3 s grow the scale about
        /// 2.11 times, and 100 fade steps leave about 13% of full alpha.
        /// </summary>
        float scaleCoef = 1.005f;
        float fadeCoef = 0.98f;
        float timeout = 3;
        float fadeIn;
        Renderer renderer;
        float timeAlive;

        void Awake()
        {
            renderer = gameObject.GetComponent<Renderer>();
            // Reading renderer.material gives this object its own material copy, so alpha changes
            // here never touch other segments.
            renderer.material.color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, 0);
        }
        public void setParent(PlayerEntity _boat)
        {
            tf = transform;
            boat = _boat;

            // Faster boats leave wider wakes, and height above the water shrinks them: speed 20 at
            // 1 unit above water gives 3 + 1.6 - 1 = 3.6.
            float startScale = 3 + (boat.curVelMag) * 0.08f;
            startScale += -(boat.tf.position.y - Game.s.waterY);
            // A boat high enough above the water to push the scale below 0.1 gets no wake, and the
            // segment removes itself at once.
            if (startScale < .1f)
            {
                Destroy(gameObject);
                return;
            }
            // Vehicles with float tires ignore the speed and height formula and always start at
            // scale 5.
            if(_boat.isVehicle && (_boat as mgCar).hasFloatTires)
            {
                tf.localScale = Vector3.one * 5;
            }else
            tf.localScale = new Vector3(startScale, startScale, startScale);
        }
        void FixedUpdate()
        {
            timeAlive += Time.fixedDeltaTime;

            tf.localScale *= scaleCoef;
            // During the first second alpha equals the time alive, ramping linearly from 0 to 1;
            // after that it decays geometrically.
            if (timeAlive <= 1)
            {
                renderer.material.color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, timeAlive);

            }
            else
            {
                renderer.material.color = new Color(renderer.material.color.r, renderer.material.color.g, renderer.material.color.b, renderer.material.color.a * fadeCoef);
            }


            if (timeAlive > timeout)
            {
                Destroy(gameObject);
            }
        }
    }
}
