/*
 * Starts the attached particle system once, in Start.
 */
using UnityEngine;

public class PlayParticles : MonoBehaviour
{
	void Start()
	{
		GetComponent<ParticleSystem>().Play();
	}
}
