/*
 * Moves the splash camera each physics step: it faces the origin and moves, speeding up while z is
 * below 0 and slowing by 2% per step after that. readyForLogo is set once z passes 10 and is never
 * cleared.
 */
using UnityEngine;

class mgMarsCamOrbit : MonoBehaviour {

    public GameObject mars;
    public GameObject flare;

    [HideInInspector]
	public bool readyForLogo = false;

    Transform tf;
    float vel;

    void Start()
    {
        tf = transform;
    }

    void FixedUpdate()
    {

        //our approach..
        if (tf.position.z < 0)
        {
            vel += 0.0004f;
        }
        else
        {
            //we're within range..
            if (tf.position.z > 10)
            {
                readyForLogo = true;
            }
            vel *= 0.98f;
        }

        tf.LookAt(Vector3.zero);
        // Forward movement is four times the sideways movement, so the camera spirals in while it
        // keeps facing the origin.
        tf.Translate(vel, 0, vel * 4);
        mars.transform.RotateAroundLocal(new Vector3(0, 1, 0), 0.1f * Time.deltaTime);
    }
}
