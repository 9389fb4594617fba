using UnityEngine;

public class lockToOrigRot : MonoBehaviour
{
	Transform tf;
	Quaternion origRot;

	void Awake()
	{
		tf = transform;
		origRot = tf.rotation;
	}
	
	// Update is called once per frame
	void Update()
	{
		tf.rotation = origRot;
	}
}
