/*
 * Swaps one material slot of this mesh to the goal look when SoccarBall reports a goal, and
 * restores it when the next round starts. It subscribes in Start, only if SoccarBall.s exists
 * then, and unsubscribes in OnDisable.
 */
using UnityEngine;

namespace Zalritor {
	public class GoalMaterialChange : MonoBehaviour {

		public int matIndex;
		public Material goalMat;

		Material origMat;

		MeshRenderer renderer;

		void Start () {
			renderer = GetComponent <MeshRenderer> ();
			// A separate copy of the slot's starting material, so that later copying into the slot
			// leaves this snapshot unchanged.
			origMat = new Material(renderer.materials[matIndex]);

			if (SoccarBall.s) {
				SoccarBall.s.onGoal += changeMat;
				SoccarBall.s.onNextRound += revertMat;
			}
		}

		void OnDisable () {
			if (SoccarBall.s) {
				SoccarBall.s.onGoal -= changeMat;
				SoccarBall.s.onNextRound -= revertMat;
			}
		}

		void changeMat () {
			renderer.materials[matIndex].CopyPropertiesFromMaterial (goalMat);
		}

		void revertMat () {
			renderer.materials[matIndex].CopyPropertiesFromMaterial (origMat);
		}
	}
}
