/*
 * Scales a jet exhaust's particles and lens flare with the car's speed, polling every 0.1 s from
 * Start or, for a jet still vacant then, from when a player is inserted. The flare and halo show
 * only on the local player's car, and only while its player is alive.
 */
using UnityEngine;

namespace Zalritor
{
	public class JetEffect : MonoBehaviour
	{
		public float size = 1.0f;
		bool isEnabled = true;

		LensFlare _lensFlare;
		Behaviour _halo;
		ParticleSystem _particles;
		bool isPlayer;
		mgCar car;
		Game g;

		void Start()
		{
			g = FindObjectOfType<Game>();
			car = transform.root.GetComponent<mgCar>();
			_lensFlare = GetComponent<LensFlare>();
			_particles = GetComponent<ParticleSystem>();
			_halo = GetComponent("Halo") as Behaviour;
			car.OnPlayerInserted.AddListener(startUpdates);
			if (car.player)
			{
				startUpdates();
			}
		}

		void startUpdates()
		{
			isPlayer = car.player == g.client;
			if (!isPlayer)
			{
				_lensFlare.enabled = false;
			}
			CancelInvoke("slowUpdate");
			InvokeRepeating("slowUpdate", 0.1f, 0.1f);
		}

		void setEnabled(bool enable)
		{
			isEnabled = enable;
			if (isPlayer)
			{
				_lensFlare.enabled = enable;
				if (_halo != null)
				{
					_halo.enabled = enable;
				}
			}
		}

		void slowUpdate()
		{
			if (!car.player) return; // left vacant
			if (car.player.isAlive && !isEnabled)
			{
				setEnabled(true);
			}
			else if (!car.player.isAlive && isEnabled)
			{
				setEnabled(false);
			}
			if (!isEnabled)
			{
				return;
			}

			// Speed 60 gives curVel 30: emission 30, start size 0.9 under a size of 1, start speed
			// 30, and flare brightness 0.03.
			float curVel = car.curVelMag * 0.5f;

			_particles.emissionRate = Mathf.Clamp(curVel, 0f, 100f);
			_particles.startSize = Mathf.Clamp(curVel * 0.03f, 0f, size);
			_particles.startSpeed = Mathf.Clamp(curVel, 0f, 40f * size);
			_lensFlare.brightness = curVel * 0.001f;
		}
	}
}
