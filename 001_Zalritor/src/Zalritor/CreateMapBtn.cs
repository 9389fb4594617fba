/*
 * Caches the attached Button and reads the text of its first child Text when the object starts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
	public class CreateMapBtn : MonoBehaviour {

		public Text lockedTxt;
		Button btn;

		void Start() {
			btn = GetComponent<Button> ();
			string levelName = GetComponentInChildren<Text> ().text;
		}
	}
}
