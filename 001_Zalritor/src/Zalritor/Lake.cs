/*
 * Keeps the local player's car inside a lake's water volume. Trigger callbacks make entering
 * bullets splash and set the car's isInLake flag for the player's "NetSphere" collider. While the
 * car is in the lake and below the surface, FixedUpdate lifts the camera to at least minCamHeight
 * above the water, limits how deep the car can sink and records its depth. Each lake adds itself
 * to the static lakes list in Start.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace Zalritor
{
    public class Lake : MonoBehaviour
    {
        public static List<Lake> lakes;
        public float minCamHeight = 4;
        public float maxDepth = 3;
        public float underwaterFogDist = 200;
        public Transform waterSurfaceTF;
        public Color underwaterFogColor;

        float waterY;
        mgCar car;
        bool playerIsInWater, fogEnabledAboveWater;
        BoxCollider boxCol;
        Camera cam;

        void Start()
        {
            if(lakes == null)
            {
                lakes = new List<Lake>();
            }

            lakes.Add(this);

            cam = Camera.main;
            boxCol = GetComponent<BoxCollider>();
            fogEnabledAboveWater = RenderSettings.fog;
            // The surface height is read once here, so moving waterSurfaceTF later has no effect.
            waterY = waterSurfaceTF.position.y;
        }

        void OnDestroy()
        {
            lakes = null;
        }

        void OnDisable()
        {
            lakes = null;
        }

        void OnTriggerEnter(Collider col)
        {
            if (col.transform.root.tag == "Bullet")
            {
                col.transform.root.GetComponent<mgProjectile>().splash();
            }
            else
            {
                // The local client's car is cached on the first contact that is not a bullet;
                // until a client exists, the contact is ignored.
                if (car == null)
                {
                    if (Game.s.client != null)
                        car = Game.s.client.drivingCar;
                    else
                        return;
                }

                if (col.transform.root.tag != "Player")
                    return;

                // Only the collider named "NetSphere" counts, so the car's other colliders do not
                // change the flag.
                if (col.transform.name != "NetSphere")
                    return;
                
                if (!car)
                    return;

                car.isInLake = true;

            }
        }

        void OnTriggerExit(Collider col)
        {
            if (col.transform.root.tag != "Player")
                return;

            if (col.transform.name != "NetSphere")
                return;
            
            if (!car)
                return;

            car.isInLake = false;
        }

        void FixedUpdate()
        {
            if (car == null)
                return;

            if (!car.isInLake || car.tf.position.y > waterY)
                return;

            // A minCamHeight of 0 or less turns the camera lift off.
            if (minCamHeight > 0 && cam.transform.position.y < waterY + minCamHeight)
                cam.transform.position = new Vector3(cam.transform.position.x, waterY + minCamHeight, cam.transform.position.z);

            // For example, with waterY 10 and maxDepth 3 the car is held at y 7 or higher, so
            // underwaterDepth stays between 0 and 3.
            if(car.tf.position.y < waterY - maxDepth)
            {
                car.tf.position = new Vector3(car.tf.position.x, waterY - maxDepth, car.tf.position.z);
            }

            car.underwaterDepth = waterY - car.tf.position.y;
        }
    }
}
