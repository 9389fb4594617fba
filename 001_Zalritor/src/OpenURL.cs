/*
 * Opens the URL field through Application.OpenURL whenever open is called.
 */
using UnityEngine;

public class OpenURL : MonoBehaviour
{
	public string URL = "";

	public void open() {
		Application.OpenURL(URL);
	}
}
