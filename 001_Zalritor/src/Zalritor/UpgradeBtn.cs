/*
 * Upgrade Button that, on click, passes itself and its parent's sibling index to
 * UpgradesUI.s.change. change reads the button's name to choose plus or minus. OnSelect does
 * nothing, so it never enters the selected visual state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Zalritor {
	public class UpgradeBtn : Button {

		void Start() {
			onClick.AddListener (delegate {
				UpgradesUI.s.change(this, transform.parent.GetSiblingIndex());
			});
		}

		public override void OnSelect(BaseEventData eventData) {
			// do nothing
		}

	}

}
