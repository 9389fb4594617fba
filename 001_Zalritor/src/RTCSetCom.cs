/*
 * Sets the Rigidbody's centre of mass to COM once at start.
 */
using UnityEngine;

public class RTCSetCom : MonoBehaviour {

    public Vector3 COM;

	void Start () {
        GetComponent<Rigidbody>().centerOfMass = COM;
	}
}
