/*
 * A destructible asteroid that explodes once its heat first rises past heatExplode. Hits add heat
 * in inverse proportion to the squared length of its scale. Exploding asks the manager for a
 * replacement, shatters the object through Exploder, spawns the extra prefabs and scatters orbs.
 */
using UnityEngine;
using Exploder;

namespace Zalritor
{
    public class Asteroid : MonoBehaviour
	{
		public float heatExplode = 100;
		public GameObject[] spawnOnExplode;
		public GameObject orbPrefab;
		float heat;
		public float Heat { get { return heat; } set { bool wasHot = heat > heatExplode; heat = value; if (heat > heatExplode && !wasHot) { explode(); } } } // fire shot, Explosion(), etc.; explodes on passing heatExplode

		public void doHit(float dmg)
		{
			// A dmg of 1 at scale (1,1,1), whose sqrMagnitude is 3, adds about 2.67 heat.
			Heat += 8 * dmg / transform.localScale.sqrMagnitude;
		}

		public void explode()
		{
			if (AsteroidManager.s) { AsteroidManager.s.createAsteroid(); } // For automatically spawning planet, remember to disable this for multiple instance tests

			ExploderObject explObj = GetComponent<ExploderObject>();

			if (explObj) { explObj.ExplodeObject(gameObject); }

            foreach (GameObject spawner in spawnOnExplode)
            {
				Instantiate(spawner, transform.position, transform.rotation);
			}

			// Orb count grows with the fourth power of scale. At scale 1 on each axis, it is 1 +
			// round(3*3) = 10 orbs.
			int cOrb_max = 1 + Mathf.RoundToInt(transform.localScale.sqrMagnitude * transform.localScale.sqrMagnitude);
			for (int i = 0; i < cOrb_max; i++)
			{
				Instantiate(orbPrefab, transform.position, transform.rotation);
			}
		}
	}
}
