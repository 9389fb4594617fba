/*
 * Plays the start-light sequence and places the flag girl model for a race countdown. cCount is
 * static and reset in Awake. startCountdown steps it from 1 to 4, one step every countTime
 * seconds: 1 lights red with the ignition and count sounds, 2 lights yellow with a count sound, 3
 * lights green with the go and gunshot sounds, and 4 only waits. After the last step, the
 * stoplight and the flag girl are destroyed, so with countTime 2 the sequence lasts 8 seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Zalritor
{
	public class Stoplight : MonoBehaviour{
		public bool isActive;
		public bool isFlagGirlActive;
		public float countTime = 2;

		public Light redLight;
		public Light yellowLight;
		public Light greenLight;

		public GameObject FlagGirl;
		public GameObject FlagGirlBody;
		public GameObject FlagStick;

		public static int cCount;

		public AudioClip snd_ignition;
		public AudioClip snd_Count;
		public AudioClip snd_Go;
		public AudioClip snd_Gunshot;
		AudioSource snd;

		Game g;
		void Awake () {
			g = Game.s;
			cCount = 0;

			// hide flag girl
			if (FlagGirlBody) {
				FlagGirlBody.SetActive(false);
				FlagStick.SetActive(false);
			}

			// Lights sequence -  1 Red - (1) -  2 Yellow - (1) - Green - big sound

		}

		public void startFlagGirl() {
			isFlagGirlActive = true;

			if (FlagGirl != null) {
				// Moves the scene object named FlagGirl to 9 units ahead of and 4 units left of
				// the client car, keeping its current height.
				Transform tempFlagGirl = GameObject.Find("FlagGirl").transform;

				float fgHeight = tempFlagGirl.position.y; // keep height
				tempFlagGirl.position = g.client.tf.position + g.client.tf.forward*9 - g.client.tf.right*4;
				tempFlagGirl.position = new Vector3(tempFlagGirl.position.x, fgHeight, tempFlagGirl.position.z);

				// Set Active
				FlagGirlBody.SetActive(true);
				FlagStick.SetActive(true);

				FlagGirl.GetComponent<Animation>().Play();
			}
		}

		public IEnumerator startCountdown() {
			print ("stoplight:startCountdown!");
			isActive = true;

			Light[] lightsArray = new Light[3]{redLight, yellowLight, greenLight};
			foreach (Light light in lightsArray)
				light.gameObject.SetActive(false);

			snd = gameObject.AddComponent<AudioSource>();
			snd.dopplerLevel = 0;

			while (cCount++ < 4) {
				if (cCount == 1) snd.PlayOneShot(snd_ignition, g.sfxVol);
				if (cCount < 3) snd.PlayOneShot(snd_Count, g.sfxVol);
				else if (cCount == 3) {
					snd.PlayOneShot(snd_Go, g.sfxVol);
					snd.PlayOneShot(snd_Gunshot, g.sfxVol);
				}

				if (cCount < 4) {
					lightsArray[cCount-1].gameObject.SetActive(true);
					if (cCount > 1)
						lightsArray[cCount-2].gameObject.SetActive(false);
				}
				yield return new WaitForSeconds(countTime);
			}

			die();
		}

		void die() {
			// Destroy flaggirl model
			if (FlagGirl)
				Destroy (FlagGirl.gameObject,1);

			Destroy (gameObject);
		}

		void FixedUpdate() {
			if (!isActive)
				return;

			// While active, the light moves down 0.1 units per physics step until its local y is
			// at or below 0. From the green step on, it instead moves 0.1 units per step along its
			// local -z.
			if (cCount >= 3) {
				transform.Translate(0, 0, -0.1f);
			}
			else if (transform.localPosition.y > 0)
			{
				transform.Translate(0, -0.1f, 0);
			}
		}
	}
}
