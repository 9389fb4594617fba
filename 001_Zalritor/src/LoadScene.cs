/*
 * Swaps in a loading object and loads a named scene half a second later through Invoke. The static
 * s holds the instance whose Start ran last.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour
{
	public GameObject loadingObj;
	public GameObject hideObj;
	
	public static LoadScene s;

	string fullSceneName;
	void Start()
	{
		s = this;
	}

	//nullable int
	public void loadSceneName( string baseSceneName = "Lobby", int? id = null)
	{
		// For example, id 2 with the default base loads "Lobby2".
		fullSceneName = id == null ? baseSceneName : baseSceneName + id;
		
		if (hideObj) {
			hideObj.SetActive(false);
		}
		loadingObj.SetActive(true);
		Invoke( "doDelayedLoadScene", 0.5f );
	}
	
	void doDelayedLoadScene()
	{
		SceneManager.LoadScene( fullSceneName );
	}
}
