/*
 * Destroys its GameObject LifeTime seconds after Start, three by default; the Update method is
 * empty.
 */
using UnityEngine;

public class DeadTime : MonoBehaviour
{
	//------------------------------------------------------------------------------
	// Public Variables
	//------------------------------------------------------------------------------
	
	public float LifeTime = 3;

	void Start()
	{
		Destroy(gameObject, LifeTime);
	}

	void Update()
	{
	}
	
}
