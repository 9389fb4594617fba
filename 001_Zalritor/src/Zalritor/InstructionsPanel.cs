/*
 * Keeps the instructions panel up until the countdown starts or the player presses W, S, LeftShift
 * or the left mouse button. It then shrinks the panel from full size and deactivates it.
 */
using UnityEngine;

namespace Zalritor {
	public class InstructionsPanel : MonoBehaviour {

		float scaleOut = 0;
		RectTransform rectTF;

		void Start() {
			rectTF = GetComponent<RectTransform> ();
		}

		void Update() {
			if (scaleOut == 0) {
				if (Game.s.gameState == GameState.Countdown ||
					Input.GetKeyDown (KeyCode.W) ||
					Input.GetKeyDown (KeyCode.S) ||
					Input.GetKeyDown (KeyCode.LeftShift) ||
				    Input.GetMouseButtonDown (0)) {
					// Any nonzero value switches Update into the shrinking branch, so the trigger
					// checks stop from then on.
					scaleOut = 1; // let's scale this panel out..
				}
			} else {
				// Losing 2 per second from 1 takes about half a second. A frame that would reach
				// zero or below deactivates the panel instead of setting its scale.
				scaleOut -= Time.deltaTime * 2f;
				if (scaleOut > 0) {
					rectTF.localScale = new Vector3(scaleOut, scaleOut, scaleOut);
				} else {
					gameObject.SetActive (false);
				}
			}
		}

	}

}
