/*
 * Turns the object about its local Y axis at a steady speed, starting from a random heading.
 */
using UnityEngine;

public class Rotateobject : MonoBehaviour
{
	public float speed;
	// Start is called before the first frame update
	void Start()
	{
		transform.Rotate(new Vector3(0, Random.Range(0f, 360f), 0)); // offsets initial rotation so it is not copied too closely to other copies.
	}

	// Update is called once per frame
	void Update()
	{
		// Multiplying by Time.deltaTime makes speed degrees per second: a speed of 90 makes a
		// quarter turn each second.
		transform.Rotate(new Vector3(0, speed * Time.deltaTime, 0));
	}
}
