/*
 * A launched mine that sets up a Player on its own object, marked as a bot and given the client's
 * team name, then fires its projectile at once. It explodes when explodeDelay runs out, when the
 * projectile's area check succeeds after two seconds alive, or, in soccer games, when it hits the
 * ball or a cow. Exploding spawns the explosion object, hides the listed parts and destroys the
 * mine later.
 */
using System;
using UnityEngine;
using Zalritor;

namespace Zalritor {
public class ExplosiveMine : MonoBehaviour {


	public float explodeDelay = 10;
	private bool isActive = true;

	public AudioClip[] launchSounds;

	public GameObject[] hideOnExplodeObjs;
	public GameObject explosionObj;

	private int id;
	private float dieDelay = 0;


	private mgProjectile mgProj;

	private PlayerEntity pentity;
	private Player player;

	/// <summary>
	/// A counter shared by all mines: each Start increments it and uses the new value as this
	/// mine's id, so the first mine gets 101.
	/// </summary>
	public static int projID = 100;


	private bool isCheckingArea;
	public float timeAlive;
	private float launchTime;

	Game g;


	void Start() {


		g = Game.s;


		// die is invoked this long after explode, so with the default 10 the object stays 15
		// seconds after exploding.
		dieDelay = explodeDelay + 5;

		Invoke("explode", explodeDelay);

		pentity = GetComponent<PlayerEntity>();
		pentity.init();

		player = GetComponent<Player>();

		projID++;
		id = projID;

		player.init(false,id,id,g.client.teamName,1,true);
		player.isBot = true;


		pentity.insertPlayer(player);

		pentity.gameObject.tag = "Concrete";

		mgProj = GetComponent<mgProjectile>();

		if (launchSounds.Length>0) {
			AudioClip launchSnd = launchSounds[ UnityEngine.Random.Range(0,launchSounds.Length) ];
			GetComponent<AudioSource>().PlayOneShot( launchSnd, 0.3f);

			GetComponent<AudioSource>().pitch = UnityEngine.Random.Range(1.2f,2);
		}


		AudioSource[] sources = this.gameObject.GetComponents<AudioSource>();

		foreach (AudioSource src in sources) {

			src.dopplerLevel=0;
			src.spatialBlend=1;

		}

		launchTime = Time.time;

		startCheckingAreaEnemies();
	}





	public void startCheckingAreaEnemies() {
		mgProj.fire(player,gameObject,false);

		isCheckingArea = true;
	}

	public void explode() {

		// The timer, the area check and a collision can each call this, so the flag lets only the
		// first call do the work.
		if (!isActive) { return; }

		isActive = false;

		Instantiate( explosionObj, transform.position, Quaternion.identity );

		// delay destroy a bit so the player doesn't stack up a ton of instances
		Invoke("die", dieDelay );


		foreach (GameObject obj in hideOnExplodeObjs) {
			obj.SetActive(false);
		}

	}

	void die() {
		Destroy( this.gameObject );
	}



	void FixedUpdate() {

		if (!isActive) { return; }

		if (!isCheckingArea) { return; }

		timeAlive = Time.time - launchTime;


		// The && short-circuits, so checkArea is not called at all during the first two seconds.
		if (timeAlive>2 && mgProj.checkArea()) {
			explode();
		}

	}




	void OnCollisionEnter(Collision col) {
		
		if (GameData.s.settings.isSoccarGame) {
			// hit the ball or a cow
			if (col.collider.name =="SoccerBall" || col.transform.root.name=="SoccerCow") {
				explode();
			}
		}
	}





}

}
