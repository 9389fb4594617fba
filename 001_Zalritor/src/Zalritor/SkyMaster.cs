using UnityEngine;

namespace Zalritor {
	public class SkyMaster : MonoBehaviour {

		// Sky HD
		public KeyCode toggleKeyHD;

		bool hasToggled = false;

		bool _isEnabledHD;
		bool isEnabledHD { get { return _isEnabledHD; } set { _isEnabledHD = value;}}

		public int forceDisableFramerate = 25;

		void Start () {
			isEnabledHD = true;
		}

		void Update () {
			if (!hasToggled && Game.s.cFrame > 600) {
				if (isEnabledHD) { // force disable after first 600 frames
					if (Framerate.s.fpsAvg < forceDisableFramerate) // disable if < 25fps
						isEnabledHD = false;
				} else {
					if (Framerate.s.fpsAvg > forceDisableFramerate+25) // enable if > 50fps
						isEnabledHD = true;
				}
			}

			if (!Game.s.isChatFocused && Input.GetKeyDown(toggleKeyHD)) {
				// is chat not typed into (else prevent typing issues)
				// is toggle key pressed

				hasToggled = true;

				isEnabledHD = !isEnabledHD;
			}
		}
	}
}
