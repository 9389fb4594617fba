using UnityEngine;

public class RotateObject : MonoBehaviour
{
    public Vector3 axisSpeed;
	// Update is called once per frame
	void Update () {
		transform.Rotate( axisSpeed * Time.deltaTime); 
	}
}
