/*
 * Lets a soldier throw grenades: it binds to the parent mgSoldier in Awake and sets itself up once
 * a player is inserted. On the client, G either throws at once or, when the gunventory asks for
 * it, first switches to the last gun slot and throws after a delay. A throw records the time,
 * plays the sound and launches a grenade after ejectdelay. On the client it also spends ammo and
 * plays the arm animation while the gun is in melee mode. Ammo refills on revive.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Zalritor {

public class GrenadeThrower : MonoBehaviour {

	public bool preparingToThrow { get; private set; }

	public GameObject throwerArmsObj;
	public GameObject grenadePrefab;

	public AudioClip throwSound;
	public AudioSource myAudioSource;


	public float throwStrength = 10;
	public float ejectdelay = 0.29f;


	public int maxAmmo = 5;

	int _ammo;
	/// <summary>
	/// The setter clamps to 0..maxAmmo and mirrors the value into the client's grenade text, so
	/// ammo -= 1 never goes below zero.
	/// </summary>
	int ammo {
		get {
			return _ammo;
		}
		set {
			_ammo = Mathf.Clamp( value, 0, maxAmmo );

			if (gunventoryClient) {
				gunventoryClient.grenadeAmmoTxt.text = ( _ammo ).ToString();
			}

		}
	}


	mgSoldier soldier;
	bool isClient;
	GunventoryClient gunventoryClient;

	Animation throwerAnimation;


	[NonSerialized]
	public bool isGrenadeReloading;

	public bool canThrowGrenade {
		get {
			// Non-client copies always allow a throw. The reload flag, animation, ammo and
			// one-second cooldown since lastGrenadeThrowTime are only checked for the local
			// player.
			if (!isClient) { return true; }

			GunController gun = soldier.gun.curGunController;

			if ( isGrenadeReloading)	{
				return false;
			}

			if (!throwerAnimation.isPlaying
				&& gun.CanThrowGrenade()
				&& ammo>0 && Time.timeSinceLevelLoad>soldier.realWeaponSelector.lastGrenadeThrowTime+1
				) {
				return true;
			}

			return false;
		}
	}




	void Awake() {

		soldier = transform.GetComponentInParents<mgSoldier>();
		soldier.OnPlayerInserted.AddListener(init);

	}


	bool inited;
	public void init() {

		// The flag turns repeat calls into no-ops, so the revive listener is added only once.
		if (inited) { return; }
		inited=true;
	
		isClient = soldier.player.isClient;

		if (isClient) {
			gunventoryClient = soldier.gunventory as GunventoryClient;
		}

		ammo = maxAmmo;

		soldier.player.OnRevive.AddListener(playerRevived);

		throwerAnimation = throwerArmsObj.GetComponent<Animation>();

		soldier.grenadeThrower = this;
	}


	void playerRevived() {
		
		ammo = maxAmmo;
	}

	public void tryThrowGrenade() {
		preparingToThrow = false;

		if (canThrowGrenade) {
			StartCoroutine(startThrowGrenade());
		}
	}

	IEnumerator startThrowGrenade() {
	
		// Set before the first yield so another press can't start a second throw; only the client
		// branch clears it, after the animation ends.
		isGrenadeReloading = true;

		soldier.realWeaponSelector.lastGrenadeThrowTime = Time.timeSinceLevelLoad;

		myAudioSource.clip = throwSound;
		myAudioSource.pitch = 1 + 0.2f * UnityEngine.Random.value;
		myAudioSource.Play();


		StartCoroutine( GrenadeThrow() );



		if (isClient) {

			ammo -= 1;

			if (soldier.player.netPlayer) {
				soldier.player.netPlayer.clientShowThrowGrenade();
			}

			throwerAnimation.Play("throwAnim");

			soldier.gun.curGunController.SetMeleeMode(true);
			throwerArmsObj.SetActive(true);
			yield return new WaitForSeconds( throwerAnimation.clip.length );
			throwerArmsObj.SetActive(false);
			soldier.gun.curGunController.SetMeleeMode(false);

			isGrenadeReloading = false;


		}

	}

	IEnumerator GrenadeThrow() {

		yield return new WaitForSeconds(ejectdelay);

		Instantiate(grenadePrefab, throwerArmsObj.transform.position, throwerArmsObj.transform.rotation).GetComponent<GrenadeScript>().launch(soldier.gun,throwStrength);

	}


	void Update() {

		if (!isClient) { return; }

		if (!Game.s.isChatFocused && Input.GetKeyDown(KeyCode.G)) {

			if (!gunventoryClient.switchWeaponOnGrenadeThrow) {
				tryThrowGrenade();
			} else {

				if (!preparingToThrow && !isGrenadeReloading) {

					preparingToThrow = true;

					int fromGunID = gunventoryClient.currentGunID;

					// Treats the last gun slot as the grenade. Switching to it adds 0.9 seconds
					// before the throw, and startRevertGun is given the gun to return to.
					int grenadeGunID = gunventoryClient.gunContainer.guns.Length-1;

					float delay = 0;

					if (fromGunID!=grenadeGunID) {
						delay=0.9f;
						gunventoryClient.changeGun(grenadeGunID);
						gunventoryClient.startRevertGun(fromGunID);
					}

					Invoke("tryThrowGrenade", delay);
				


				}


			}



		}

	}


















}

}
