/*
 * A health drink the local player consumes by pressing E while inside its trigger. The trigger
 * handlers track whether that player is in range and show or clear the bottom prompt. Consuming
 * heals the client's current entity, hides the drink and disables its colliders.
 */
using UnityEngine;
using Zalritor;


[RequireComponent(typeof(AudioSource))]
public class HealthPickup : MonoBehaviour
{
	public string myName = "Health";

	public int replenish = 25;

	public AudioClip consumeSnd;

	public new Collider collider;

	public SphereCollider trigger;



	bool inZone;

	bool isConsuming;

	Collider playerColliderEntered;

	PlayerEntity pentity;

	void Update()
	{
		// Set once and never cleared, so the drink can only be consumed once.
		if (isConsuming)
			return;
		if (inZone && Input.GetKeyDown(KeyCode.E))
		{
			isConsuming = true;
			GetComponent<AudioSource>().PlayOneShot(consumeSnd);
			Game.s.client.curEntity.addHealth(replenish, PlayerEntity.InjuryCause.None);
			GetComponent<MeshRenderer>().enabled = false;
			collider.enabled = false;
			trigger.enabled = false;
			Game.s.informBottom("", 0f);
			// The delay lets the one-shot sound play before the object and its AudioSource are
			// destroyed.
			Destroy(gameObject, 4f);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (isConsuming)
			return;
		pentity = other.transform.root.GetComponent<PlayerEntity>();
		// Only the local client's player counts; any other collider leaves pentity null.
		if (pentity && pentity.player.isClient)
		{
			playerColliderEntered = other;
			inZone = true;
			Game.s.informBottom("Press E to Drink", 1.5f);
		}
		else
		{
			pentity = null;
		}
	}

	void OnTriggerExit(Collider other)
	{
		if (isConsuming)
			return;
		// Other colliders leaving the trigger, even ones on the same player, do not clear the
		// prompt.
		if (other == playerColliderEntered)
		{
			inZone = false;
			Game.s.informBottom("", 0f);
		}
	}
}
