/*
 * Respawnable target that waits on the Game found in Start: once older than six seconds and over
 * 1000 units from the client, or when hit by a client bullet (which also spawns the detonator and
 * calls valentineKill), it clones itself near the client and destroys itself.
 */
using UnityEngine;

namespace Zalritor {
	class Heart : MonoBehaviour {
		Game g;
		float lifeTime;

		void Start () {
			g = GameObject.FindObjectOfType<Game>();
		}
        public GameObject detonator;
		void FixedUpdate () {
			//increment timer
			lifeTime+=Time.deltaTime;
			//self-destruct
			if (g.hasClient && lifeTime>6 && Vector3.Distance(transform.position, g.client.tf.position)>1000){
				die();
			}
		}
		void OnCollisionEnter (Collision col)
		{
			if (col.transform.root.tag=="Bullet"){
				print ("ROCKET HIT!");
				mgProjectile proj = col.transform.root.GetComponent<mgProjectile>();
				if (proj.player.isClient)
					explode ();
			}
		}
		void explode(){
			print ("EXPLODE!");
			
			//explode fx
			g.client.valentineKill();
			Instantiate(detonator, transform.position, Quaternion.identity);
			die();
		}
		void die()
        {
			// The clone lands 700–1099 units ahead of the client, offset by −200..199 on x and z
			// and raised 300..499 on y; Random.Range with ints excludes its maximum.
			Instantiate(gameObject, g.client.tf.position + g.client.tf.forward * (700 + UnityEngine.Random.Range(0, 400))
				+ new Vector3(UnityEngine.Random.Range(-200, 200), 350 + UnityEngine.Random.Range(-50, 150), UnityEngine.Random.Range(-200,200))
				, Quaternion.identity);
			Destroy(gameObject);
		}
	}
}
