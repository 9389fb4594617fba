/*
 * Garage scene UI built on SplashUI, with its own static s that hides the base one. exitToLobby
 * stops this object's coroutines, records the click and loads the Lobby scene.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Zalritor {
public class GarageUI : SplashUI {

	public static new GarageUI s;
	[Header("GarageUI")]
	public GameObject upgradesPanel;

	void Awake() {
		s = this;
	}

	public void exitToLobby() {
		StopAllCoroutines ();
        PlayerActionTracking.s.AddAction(PlayerActionTracking.ActionType.ClickedReturnToLobbyFromGarage);
		SceneManager.LoadScene ("Lobby"); // return to splashUI
	}

}
}
