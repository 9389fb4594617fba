/*
 * Every physics step applies the impulse dir at the object's position plus the world-space offset,
 * which also adds torque when offset is non-zero.
 */
using UnityEngine;

public class testForce : MonoBehaviour {

    public Vector3 dir;
    public Vector3 offset;
	// Use this for initialization
	void Start () {
		
	}
	
	void FixedUpdate () {
        GetComponent<Rigidbody>().AddForceAtPosition(dir, transform.position + offset, ForceMode.Impulse);
	}
}
