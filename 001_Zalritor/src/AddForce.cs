/*
 * Gives the rigidbody one push and one spin at Start in the default force mode, and does nothing
 * when there is no Rigidbody.
 */
using UnityEngine;

public class AddForce : MonoBehaviour
{
    public Vector3 Force;
    public bool RandomForce;
    public Vector3 TurqueForce;
    public bool RandomTurque;

    void Start()
    {
        if (!GetComponent<Rigidbody>()) return;
        
        if (RandomForce)
        {
            // Each component becomes a random value between its negative and its positive: Force
            // (10, 0, 4) gives x in -10..10, y 0 and z in -4..4.
            Force = new Vector3(Random.Range(-Force.x, Force.x), Random.Range(-Force.y, Force.y), Random.Range(-Force.z, Force.z));
        }
        GetComponent<Rigidbody>().AddForce(Force);

        if (RandomTurque)

        {
            TurqueForce = new Vector3(Random.Range(-TurqueForce.x, TurqueForce.x), Random.Range(-TurqueForce.y, TurqueForce.y), Random.Range(-TurqueForce.z, TurqueForce.z));
        }
        GetComponent<Rigidbody>().AddTorque(TurqueForce);
    }
}
