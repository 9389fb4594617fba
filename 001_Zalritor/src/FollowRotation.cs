/*
 * Copies another transform's local rotation onto this one every frame.
 */
using UnityEngine;

public class FollowRotation : MonoBehaviour
{
	public Transform followTF;
	Transform tf;

	void Start()
	{
		tf = transform;
	}

	void Update()
	{
		tf.localRotation = followTF.localRotation;
	}
}
