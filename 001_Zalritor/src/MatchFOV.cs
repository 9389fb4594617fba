/*
 * Copies the main camera's field of view onto this camera every frame.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class MatchFOV : MonoBehaviour
{
	Camera cam;
	Camera mainCam;

	void Start()
	{
		cam = GetComponent<Camera>();
		mainCam = Camera.main;
	}

	void Update()
	{
		cam.fieldOfView = mainCam.fieldOfView;
	}
}
