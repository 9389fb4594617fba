/*
 * Each physics step eases the main camera toward a target point and, if set, turns it to face
 * another transform.
 */
using UnityEngine;

public class GarageCam : MonoBehaviour {

	public Transform targetTF;
	public float speed = 0.3f;
	public Transform aimAt;

	
	Transform camT;	
	void Start(){
		camT = Camera.main.transform;
			
	}

	void FixedUpdate(){
		// At 0.02 s steps and speed 0.3 it closes 0.6% of the remaining gap per step, so it slows
		// near the target.
		camT.position = Vector3.Lerp( camT.position, targetTF.position, Time.deltaTime * speed);
		if(aimAt){
			camT.LookAt( aimAt.position);
		}
	}
}
