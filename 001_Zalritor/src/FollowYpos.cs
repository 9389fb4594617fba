/*
 * In LateUpdate, keeps this object's x and z but sets its world height from the followed object's
 * height plus yOffset.
 */
using UnityEngine;

class FollowYpos : MonoBehaviour
{
	public Transform followObj;
	public float yOffset;
	
	Transform tf;
	Vector3 localPos;
	float difY;

	void Start () {
		tf = transform;
		localPos = tf.position;
	}
	
	void LateUpdate () {
		tf.position = new Vector3(tf.position.x, followObj.position.y + difY + yOffset, tf.position.z);
	}
}
