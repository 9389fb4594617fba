/*
 * Applies a one-shot blast when the object starts: it plays a random sound, pushes rigidbodies
 * inside the radius, spawns a random effect prefab under itself and scatters debris through
 * DebriManager. Callers that need non-default values call init right after instantiating, because
 * Start reads the fields once and init scales scaleFX and debriScale multiplicatively.
 */
using UnityEngine;

namespace Zalritor {
	public class Explosion : MonoBehaviour {
		public float scaleFX=1f;
		public float force = 3000f;
		public float playerForceCoef = 0.0001f;
		public float radius = 50f;
		public bool hitPlayersOnly;

		public bool debriEnabled=true;
		public float debriScale=1f;
		public int debriCount=8;
		public float debriVel=20f;

		public GameObject[] fxPrefabs;

		public float gravityModifier;

		Transform tf;

		GameObject fxObj;
		Vector3 inheritVel;

		public AudioClip[] Sounds;

		void Awake () {
			tf = transform;
		}

		/// <summary>
		/// Multiplies rather than assigns the scale values, so a second call compounds: scaleFX 1
		/// with an argument of 2 gives 2, and a further call with 2 gives 4.
		/// </summary>
		public void init(float force, float playerForceCoef, float radius, Vector3 inheritVel, float scaleFX) {
			this.force = force;
			this.playerForceCoef = playerForceCoef;
			this.radius = radius;
			this.inheritVel = inheritVel;
			this.scaleFX *= scaleFX;

			debriScale *= scaleFX;
		}

		void Start () {
			Vector3 pos = transform.position;
			Collider[] cols = Physics.OverlapSphere(pos, radius);

			if (Sounds.Length != 0) {
				AudioSource.PlayClipAtPoint(Sounds[Random.Range(0, Sounds.Length)], transform.position);
			}

			// A collider and its root can share one Rigidbody, and several colliders can belong to
			// one body; the set lets each body receive the force only once.
			var pushed = new System.Collections.Generic.HashSet<Rigidbody>();
			foreach (Collider col in cols) {

				float pushForce = force;

				PlayerEntity pe = col.transform.root.GetComponent<PlayerEntity>();
				// Players get a scaled-down push: 3000 times 0.0001 gives 0.3.
				if (pe != null) pushForce *= playerForceCoef;

				if (!hitPlayersOnly || pe != null) {

					if (col.GetComponent<Rigidbody>() && pushed.Add(col.GetComponent<Rigidbody>())) {
						col.GetComponent<Rigidbody>().AddExplosionForce(pushForce, transform.position, radius, 1F);
					}

					if (col.transform.root.GetComponent<Rigidbody>() && pushed.Add(col.transform.root.GetComponent<Rigidbody>())) {
						col.transform.root.GetComponent<Rigidbody>().AddExplosionForce(pushForce, transform.position, radius, 1F);
					}
				}
			}

			if (fxPrefabs.Length != 0) {
				int r = Random.Range(0, fxPrefabs.Length);
				if (fxPrefabs[r] == null) {
					print("WARNING: Prefab Missing: #" + r);
					// A null entry in fxPrefabs ends Start here, so no debris is spawned either.
					return;
				}
				fxObj = Instantiate(fxPrefabs[r], transform.position + Vector3.up * scaleFX, Quaternion.identity);
				fxObj.transform.localScale = Vector3.one * scaleFX;
				fxObj.transform.parent = tf;

				if (inheritVel != Vector3.zero) {
					fxObj.AddComponent<InheritVelocity>().init(inheritVel, 0.95f);
				}

				if (gravityModifier != 0) {
					if (transform.childCount > 0) {
						for (int i = 0; i < transform.childCount; i++) {
							ParticleSystem ps = transform.GetChild(i).gameObject.GetComponent<ParticleSystem>();
							if (ps != null) {
								ps.gravityModifier = gravityModifier;
							}
						}
					}

					fxObj.GetComponent<ParticleSystem>().gravityModifier = gravityModifier;


					for (int i = 0; i < fxObj.transform.childCount; i++) {
						ParticleSystem ps = fxObj.transform.GetChild(i).gameObject.GetComponent<ParticleSystem>();
						if (ps != null) {
							ps.gravityModifier = gravityModifier;
						}
					}
				}
			}


			if (debriEnabled && debriScale > 0) {
				float curDebriSize = debriScale;
				for (int i = 1; i <= debriCount; i++) {
					// With s = curDebriSize, x and z fall in [-0.5s, 0.5s) and y in [0.5s, 1.5s);
					// after halving, every piece starts above the centre and flies outward and
					// upward.
					Vector3 randVec =
						new Vector3(Random.value * curDebriSize, Random.value * curDebriSize, Random.value * curDebriSize) - Vector3.one * curDebriSize * 0.5f + Vector3.up * curDebriSize;

					randVec *= 0.5f;

					float scale = curDebriSize + Random.value * curDebriSize;
					Vector3 vel = randVec * debriVel;
					vel += inheritVel * 0.5f;

					DebriManager.s.spawnDebri(tf.position + randVec, scale * 0.2f, vel);
				}
			}



		}


	}
}
