/*
 * Destroys the object after lifeTime seconds; optionally, the delay is shortened as distance from
 * the camera grows.
 */
using UnityEngine;

public class WaitForDestroy : MonoBehaviour {

	public float lifeTime = 2;
	public bool relativeToDistance = false;

	void Start () {
		if (relativeToDistance)
		{
			float dist = Vector3.Magnitude(transform.position - Camera.main.transform.position);
			// Beyond 40 units, 0.0001 is subtracted per unit of distance: at 1000 units a lifeTime
			// of 2 becomes 1.9, and anything below 1 drops to 0.
			if (dist > 40)
				lifeTime -= (dist*0.0001f);
			if (lifeTime < 1)
				lifeTime = 0;
		}
		Destroy(gameObject, lifeTime);
	}
}
