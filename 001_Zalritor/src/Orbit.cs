/*
 * Each frame, places the object on a unit circle in local x and z at one radian per second,
 * keeping its local height.
 */
using UnityEngine;

public class Orbit : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{
		float speed = 1;
		float statX = Mathf.Sin(Time.time*speed);
		float statY = transform.localPosition.y;
		float statZ = Mathf.Cos(Time.time*speed);
		transform.localPosition = new Vector3(statX, statY, statZ);
	}
}
