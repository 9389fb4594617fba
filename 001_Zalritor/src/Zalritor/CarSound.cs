/*
 * Plays a car's looping engine layers, skid, wind and water sounds, plus one-shot crash, jump,
 * turbo, splash and explosion clips. Sources are created lazily on the first startAudio, which the
 * car's player-inserted and revived events trigger. The engine-off event calls stopAudio, and a
 * flag makes both calls idempotent. Each physics step, FixedUpdate blends volumes and pitches from
 * the car's speed, and collisions pick a crash clip from impact strength.
 */
using UnityEngine;

namespace Zalritor
{
	public class CarSound : MonoBehaviour
	{
		public float speedFactorCoef = 1.0f;

		[Space(20)]
		public float crashSndVelSens = 0.1f;
		public float minEnginePitch = 0.5f;             // The pitch of the audio source at minimum engine revs.
		public float maxEnginePitch = 3f;               // The pitch of the audio source at maximum engine revs.
		public float enginePitchFactor = 0.5f;
		public float waterVol = 10.0f;
		public float engRegSpeedVolSpread = 0.01f;
		public float jumpVol = 0.5f;
		/// <summary>
		/// Current jump volume during a fade; reset to jumpVol on each jump and when the fade ends.
		/// </summary>
		float _jumpVol = 1.0f;
		public float skidVol = 1.0f;
		public float engineVol = 0.5f;
		public float windVolume = 0.2f;
		public float turboVol = 0.5f;
		string curGroundType = "";

		Game g;
		mgCar car;
		public AudioClip[] engineReg;
		public float[] engRegSpeed;
		AudioSource[] engineRegSrc;
		public AudioClip takeoffClip;
		public AudioClip windClip;
		public AudioClip waterClip;

		public AudioClip crashSnd1;
		public AudioClip crashSnd2;
		public AudioClip crashSnd3;
		public AudioClip crashSnd4;
		public AudioClip crashSnd5;
		public AudioClip crashSnd6;
		public AudioClip crashSnd7;
		public AudioClip crashSnd8;
		public AudioClip crashSnd9;

		public AudioClip jumpSound;
        public AudioClip skidSound_Street;
        public AudioClip skidSound_Dirt;
        public AudioClip skidSound_Snow;
		public AudioClip snd_Explode;
		public AudioClip snd_Turbo;
		public AudioClip snd_TurboOff;
		public AudioClip snd_Splash;

		AudioSource sndTurbo;
        AudioSource TankAudio;
		AudioSource windAudio;
		AudioSource waterAudio;
        AudioSource skidAudio;
		AudioSource sndJump;
		AudioSource carAudio;
		AudioSource carAudio2;
		AudioSource carAudio3;
		AudioSource runwayAudio;
		float curSpeedFactor;
		int prevCrashFrame;
		bool inited;
		bool audioPlaying;

		void Awake()
		{
			// Starts disabled; the listeners below start and stop audio from the car's events.
			enabled = false;
			car = GetComponent<mgCar>();
			car.OnPlayerInserted.AddListener(startAudio);
			car.OnEngineTurnedOff.AddListener(stopAudio);
			car.OnRevived.AddListener(startAudio);
		}

		void init()
		{
			if (inited)
			{
				return;
			}

			inited = true;
			g = Game.s;
			// In the garage the component removes itself and creates no sources.
			if (g.isInGarage)
			{
				Destroy(this);
				return;
			}

			sndTurbo = gameObject.AddComponent<AudioSource>();
			skidAudio = gameObject.AddComponent<AudioSource>();
			runwayAudio = gameObject.AddComponent<AudioSource>();
			// One looping source per engine clip, silent until FixedUpdate sets a volume from the
			// speed match.
			engineRegSrc = new AudioSource[engineReg.Length];

			var i = 0;
			foreach (AudioClip clip in engineReg)
			{
				var source = gameObject.AddComponent<AudioSource>();
				source.loop = true;
				source.clip = clip;
				source.volume = 0.0f;
				engineRegSrc[i] = source;
				i++;
			}

			// Wind and water sources exist only if the car's player is the client when init first
			// runs; otherwise they stay null and every use below is skipped.
			if (car.player && car.player.isClient)
			{
				if (windClip)
				{
					windAudio = gameObject.AddComponent<AudioSource>();
					windAudio.loop = true;
					windAudio.clip = windClip;
					windAudio.volume = 0.0f;
				}

				if (waterClip)
				{
					waterAudio = gameObject.AddComponent<AudioSource>();
					waterAudio.loop = true;
					waterAudio.clip = waterClip;
					waterAudio.volume = 0.0f;
				}
			}

			sndJump = gameObject.AddComponent<AudioSource>();
			carAudio = gameObject.AddComponent<AudioSource>();
			carAudio2 = gameObject.AddComponent<AudioSource>();
			carAudio3 = gameObject.AddComponent<AudioSource>();

			// Makes every source on the object fully 3D, including any that existed before init.
			foreach (AudioSource a in gameObject.GetComponents<AudioSource>())
			{
				a.spatialBlend = 1f;
			}
		}

		void OnDisable()
		{
			stopAudio();
		}

		void OnEnable()
		{
			startAudio();
		}

		public void stopAudio()
		{
			if (!audioPlaying)
			{
				return;
			}

			audioPlaying = false;
			stopTurbo();
			skidAudio.Stop();
			foreach (AudioSource engSrc in engineRegSrc)
			{
				engSrc.Stop();
			}
			if (waterAudio)
			{
				waterAudio.Stop();
			}
			if (windAudio)
			{
				windAudio.Stop();
			}
		}

		public void startAudio()
		{
			if (audioPlaying)
			{
				return;
			}

			if (!inited)
			{
				init();
			}
			// In the garage init removed the component and made no sources.
			if (!carAudio)
			{
				return;
			}

			audioPlaying = true;
			// Skid always begins on the Mud clip at zero volume; Skid raises it and FixedUpdate
			// decays it.
			setSkidAudio("Mud");
			skidAudio.volume = 0.0f;
			skidAudio.Play();
			skidAudio.loop = true;

			foreach (AudioSource engSrc in engineRegSrc)
			{
				engSrc.Play();
				engSrc.loop = true;
			}
			if (waterAudio)
			{
				waterAudio.Play();
				waterAudio.loop = true;
			}
			if (windAudio)
			{
				windAudio.Play();
				windAudio.loop = true;
			}
		}

		public void playRunwaySnd(AudioClip clip)
		{
			print("playRunwaySnd!");
			runwayAudio.PlayOneShot(clip, 0.5f);
		}

		void setSkidAudio(string groundType)
		{
			curGroundType = groundType;
            // Matching is case-sensitive; an unknown ground type leaves the previous clip in
            // place, and Mud reuses the dirt clip.
            switch (groundType)
            {
                case "street":
                    skidAudio.clip = skidSound_Street;
                    break;
                case "dirt":
                    skidAudio.clip = skidSound_Dirt;
                    break;
                case "Mud":
                    skidAudio.clip = skidSound_Dirt;
                    break;
                case "snow":
                    skidAudio.clip = skidSound_Snow;
                    break;
            }

		}

        public void explode()
        {
            if (snd_Explode != null) {
				// Before init there is no carAudio, so the clip plays from a temporary source at
				// the car's position.
				if (!inited)
				{
					AudioSource.PlayClipAtPoint(snd_Explode, transform.position);
				}
				else
				{
					carAudio.Stop();
					carAudio.PlayOneShot(snd_Explode, g.sfxVol);
				}
			}
        }

		public void splash()
		{
			if (snd_Splash != null)
			{
				carAudio.Stop();
				carAudio.PlayOneShot(snd_Splash, g.sfxVol);
			}
		}

		public void takeOff()
		{
			if (takeoffClip)
			{
				sndTurbo.spatialBlend = 0.2f;
				sndTurbo.PlayOneShot(takeoffClip, turboVol);
			}
		}

		public void startTurbo()
		{
			if (sndTurbo)
			{
				sndTurbo.Stop();
				sndTurbo.PlayOneShot(snd_Turbo, turboVol * g.sfxVol);
			}
		}

		public void stopTurbo()
		{
			if (sndTurbo)
			{
				// The off sound plays only while a turbo sound is running, so repeated stops stay
				// silent.
				if (sndTurbo.isPlaying)
				{
					sndTurbo.Stop();
					sndTurbo.PlayOneShot(snd_TurboOff, turboVol * g.sfxVol);
				}
			}
		}

		public void jump()
		{
			fadeJumpVol = false;
			_jumpVol = jumpVol;
			sndJump.clip = jumpSound;
			sndJump.volume = _jumpVol;
			sndJump.Play();
		}

		public void stopJump()
		{
			fadeJumpVol = true;
		}

		bool fadeJumpVol;

		void FixedUpdate()
		{
			if (!carAudio)
			{
				return;
			}
			float vel = Mathf.Abs(car.relativeVelocity.z);
			curSpeedFactor = car.curSpeedFactor * speedFactorCoef;

			if (fadeJumpVol)
			{
				// Shrinks 3% per physics step; from a jumpVol of 0.5 it falls below 0.05 after 76
				// steps, then stops and resets.
				_jumpVol *= 0.97f;
				if (_jumpVol < 0.05f)
				{
					fadeJumpVol = false;
					sndJump.Stop();
					_jumpVol = jumpVol;
				}
				else
				{
					sndJump.volume = _jumpVol;
				}
			}

			if (windAudio != null)
			{
				if (g.hasPlanet)
				{
					if (car.player.isClient)
					{
						// With a planet only the client's car updates wind; the target is speed
						// times planet friction times 8, and a lerp of 0.5 closes half the gap
						// each step.
						windAudio.volume = Mathf.Lerp(windAudio.volume, (car.curVelMag * g.planet.playerFrict) * 8f, 0.5f);
					}
				}
				else
				{
					windAudio.volume = Mathf.Lerp(windAudio.volume, curSpeedFactor * windVolume * 5f, 0.5f);
				}
			}
			if (waterAudio != null)
			{
				if (car.cOnWater > 0)
				{
					waterAudio.volume = Mathf.Lerp(waterAudio.volume, curSpeedFactor * waterVol, 0.5f);
				}
				else
				{
					// A lerp factor of 1 silences the water sound at once when off water.
					waterAudio.volume = Mathf.Lerp(waterAudio.volume, 0.0f, 1.0f);
				}
			}
			if (skidAudio) {
				// Decays by 10% a step, so the skid sound fades unless Skid keeps topping it up.
				skidAudio.volume *= 0.9f;
			}

			//pitch ramp
			float targetPitch = minEnginePitch + (curSpeedFactor * enginePitchFactor);
			// Example: curSpeedFactor 2 with enginePitchFactor 0.5 gives 0.5 + 1 = 1.5, inside the
			// default range 0.5 to 3.
			targetPitch = Mathf.Clamp(targetPitch, minEnginePitch, maxEnginePitch);
			setPitch(targetPitch);

			if (engRegSpeed.Length > 0)
			{
				int c = 0;
				foreach (AudioSource engSrc in engineRegSrc)
				{
					// Each layer is loudest when forward speed equals its engRegSpeed entry: speed
					// 40 against a layer at 20 with spread 0.01 gives 0.8, times engineVol 0.5 is
					// 0.4. engRegSpeed needs an entry for every engine clip.
					float speedDiff = 1f - Mathf.Abs(vel - engRegSpeed[c]) * engRegSpeedVolSpread;
					engineRegSrc[c].volume = speedDiff * engineVol;
					c++;
				}
			}

			if (windAudio)
			{
				windAudio.pitch = 0.5f + (curSpeedFactor * 2.0f);
			}

			if (waterAudio)
			{
				waterAudio.pitch = 0.5f + (curSpeedFactor * 2.0f);
			}
		}

		float Sinerp(float start, float end, float value)
		{
			// Maps value through a quarter sine, so the result moves fast at the start and slows
			// near the end.
			return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
		}

		public void Skid(float vol)
		{
			if (!car.player.isClient)
			{
				return;
			}
			if (!skidAudio) return;

			vol *= skidVol;
			// Scaled values under 0.1 are ignored, leaving the per-step decay in charge.
			if (vol < 0.1) return;

			skidAudio.volume = Mathf.Clamp01(vol);
		}

		void crash(double impact)
		{
			if (!carAudio)
			{
				return;
			}
			// At most one crash clip per game frame, however many contacts arrive.
			if (prevCrashFrame == Game.s.cFrame)
			{
				return;
			}
			// The low bands overlap, so 0.245 fires both crashSnd1 and crashSnd2; below 0.22
			// nothing plays. Clips rotate over three sources so they can overlap.
			if (impact >= 0.22 && impact < 0.25)
			{
				carAudio.PlayOneShot(crashSnd1, 1);
			}
			if (impact >= 0.24 && impact < 0.27)
			{
				carAudio2.PlayOneShot(crashSnd2, 1);
			}
			if (impact >= 0.26 && impact < 0.31)
			{
				carAudio3.PlayOneShot(crashSnd3, 1);
			}
			if (impact >= 0.3 && impact < 0.4)
			{
				carAudio.PlayOneShot(crashSnd4, 1);
			}
			if (impact >= 0.4 && impact < 0.5)
			{
				carAudio2.PlayOneShot(crashSnd5, 1);
			}
			if (impact >= 0.5 && impact < 0.6)
			{
				carAudio3.PlayOneShot(crashSnd6, 1);
			}
			if (impact >= 0.6 && impact < 0.7)
			{
				carAudio.PlayOneShot(crashSnd7, 1);
			}
			if (impact >= 0.7 && impact < 0.8)
			{
				carAudio2.PlayOneShot(crashSnd8, 1);
			}
			if (impact >= 0.8)
			{
				carAudio3.PlayOneShot(crashSnd9, 1);
			}

			prevCrashFrame = Game.s.cFrame;
		}

		void OnCollisionEnter(Collision col)
		{
			if (!car)
			{
				return;
			}
			if (car.optimized)
			{
				return;
			}

			// Impact strength is speed times crashSndVelSens, clamped to 0..1, then scaled by how
			// head-on the hit is. Speed 5 with sens 0.1 gives 0.5, and a hit 60° off the normal
			// halves it to 0.25, which falls only in the crashSnd2 band.
			float impact = Mathf.Clamp01(col.relativeVelocity.magnitude * crashSndVelSens);

			if (col.contacts.Length > 0)
			{
				impact *= Mathf.Clamp01(Mathf.Abs(Vector3.Dot(col.relativeVelocity.normalized, col.contacts[0].normal)));

				if (car.fx_spark != null)
				{
					GameObject spark;
					if (col.transform.root.tag == "Grass")
					{
						spark = Instantiate(car.fx_grass, col.contacts[0].point, Quaternion.identity);
					}
					else
					{
						spark = Instantiate(car.fx_spark, col.contacts[0].point, Quaternion.identity);
					}
					// Turns the effect to face along the contact normal; it is destroyed after two
					// seconds.
					spark.transform.LookAt(spark.transform.position + col.contacts[0].normal);
					Destroy(spark, 2.0f);
				}
				crash(impact);
			}
		}

		void setPitch(float pitch)
		{
			// Non-positive pitch is logged and ignored; before init there are no engine sources to
			// set.
			if (pitch <= 0f)
			{
				Debug.LogError("OOPS: pitch=" + pitch);
				return;
			}
			if (engineRegSrc == null)
			{
				return;
			}
			foreach (AudioSource engSrc in engineRegSrc)
			{
				engSrc.pitch = pitch;
			}
		}
	}
}
