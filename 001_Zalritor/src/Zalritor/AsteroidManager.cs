/*
 * Scatters asteroids in a ring around the planet transform at start and replaces exploded ones on
 * request. Each new asteroid takes the next angle step around the ring, a random radius between
 * minArea and maxArea, a random height, a random size and a random prefab. Asteroids are stored in
 * fixed-size arrays whose index wraps to 0 once they are full, so later asteroids take over
 * earlier slots.
 */
using UnityEngine;

namespace Zalritor
{
    public class AsteroidManager : MonoBehaviour
    {
		public static AsteroidManager s;

		void Awake() { s = this; }

		public bool asteroidsEnabled = true;

		public int totalAsteroids = 128;

		public GameObject[] asteroidPrefabs;
		GameObject[] asteroids;
		Rigidbody[] rbs;
		int cAsteroid;

		public Transform planetTF;
		Transform worldTF;
		Transform parentTF;

        public float minArea = 1000;
        public float maxArea = 1500;
        public float heightRange = 100;
        public float sizeVary = 2;
        float angle;
		float angle_stepsize;

		void Start()
		{
			if (!asteroidsEnabled) { return; }

			// There is one angle step per asteroid: with 128 asteroids each step is 2π/128, about
			// 0.049 radians.
			angle_stepsize = (2 * Mathf.PI) / totalAsteroids;

			parentTF = planetTF;

			asteroids = new GameObject[totalAsteroids];
			rbs = new Rigidbody[totalAsteroids];

			// Fills every slot and leaves cAsteroid equal to totalAsteroids, so the next
			// createAsteroid wraps to slot 0.
			while (cAsteroid < totalAsteroids) { createAsteroid(); }
		}

		public void createAsteroid()
		{
			if (!asteroidsEnabled) { return; }
			
            // Wrapping replaces only the slot reference; the earlier asteroid object is not
            // destroyed here.
            if (cAsteroid >= asteroids.Length) { cAsteroid = 0; }

			float radius = Random.Range(minArea, maxArea);
			float x = (radius * Mathf.Cos(angle));
			float z = (radius * Mathf.Sin(angle));
			// angle is never reset; sine and cosine repeat every 2π, so placement keeps cycling
			// around the ring.
			angle += angle_stepsize;

			// Scale ranges from 0.05 up to 0.05 + sizeVary, and mass is set to ten times the
			// scale.
			float scale = 0.05f + Random.value * sizeVary;
			var pos = new Vector3(x, Random.Range(-heightRange, heightRange), z);

			int prefab_id = Random.Range(0, asteroidPrefabs.Length);
			asteroids[cAsteroid] = Instantiate(asteroidPrefabs[prefab_id]);
			asteroids[cAsteroid].transform.parent = parentTF;
			var rb = asteroids[cAsteroid].GetComponent<Rigidbody>();
			rb.mass = scale * 10;
			rbs[cAsteroid] = rb;
			rb.Sleep(); // To give time to fall into place before being affected by gravity
			asteroids[cAsteroid].transform.localPosition = pos;
			asteroids[cAsteroid].transform.localEulerAngles = new Vector3(Random.Range(-180, 180), Random.Range(-180, 180), Random.Range(-180, 180));
			asteroids[cAsteroid].transform.localScale = new Vector3(scale, scale, scale);
			cAsteroid++;
		}
    }
}
