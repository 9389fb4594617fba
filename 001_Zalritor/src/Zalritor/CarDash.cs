/*
 * Shows the client car's speed and turbo on the HUD. Start caches the UI children by path.
 * FixedUpdate waits until the client has a drivingCar, then keeps that car. Each step it writes
 * the floored speeds, slides the bubbles rect and its overlay by turboJuice, and fades the
 * overlay; highlightTurbo resets the overlay to full alpha.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
public class CarDash : MonoBehaviour {
	mgCar clientCar;
	bool inited;
	public Slider turboSlider;
	bool hasTurboSlider;
	Text curSpeedTxt;
	Text recordSpeedTxt;
	Text turboJuiceTxt;
	RectTransform turboBubblesRT;
	RectTransform turboBubblesOVRT;
	Image turboBubblesOV;
	Vector2 offsetMin;
	Vector2 offsetMax;
	public static CarDash s;

	void Start () {
		s = this;
		hasTurboSlider = turboSlider != null;
		curSpeedTxt = transform.Find("Speedometer").Find("CurSpeedTxt").GetComponent<Text>();
		recordSpeedTxt = transform.Find("Speedometer").Find("RecordSpeedTxt").GetComponent<Text>();
		if (hasTurboSlider) {
			turboJuiceTxt = transform.Find("TurboJuiceTxt").GetComponent<Text>();
		}
		turboBubblesRT = transform.Find("TurboBubbles").GetComponent<RectTransform>();
		turboBubblesOVRT = transform.Find("TurboBubblesOV").GetComponent<RectTransform>();
		turboBubblesOV = transform.Find("TurboBubblesOV").GetComponent<Image>();

		offsetMin = turboBubblesRT.offsetMin;
		offsetMax = turboBubblesRT.offsetMax;
	}

	void FixedUpdate () {
		if (!inited) {
			if (Game.s.client && Game.s.client.drivingCar) {
				clientCar = Game.s.client.drivingCar;
				inited = true;
			} else {
				return;
			}
		}
		curSpeedTxt.text = Mathf.FloorToInt(clientCar.curSpeed).ToString();
		recordSpeedTxt.text = Mathf.FloorToInt(clientCar.recordSpeed).ToString();
		// The shift is turboJuice*2-200: a value of 100 leaves the original offsets, 50 drops the
		// rect by 100, and 0 drops it by 200.
		turboBubblesRT.offsetMin = new Vector2(offsetMin.x, offsetMin.y + (clientCar.turboJuice*2-200));
		turboBubblesRT.offsetMax = new Vector2(offsetMax.x, offsetMax.y + (clientCar.turboJuice*2-200));
		turboBubblesOVRT.offsetMin = turboBubblesRT.offsetMin;
		turboBubblesOVRT.offsetMax = turboBubblesRT.offsetMax;
		float turboJuice = clientCar.turboJuice;
		if (hasTurboSlider) {
			// The slider takes 0..1, so the juice is divided by 100; the text shows it rounded.
			turboSlider.value = turboJuice/100;
				turboJuiceTxt.text = Mathf.RoundToInt(turboJuice).ToString();
		}
		// Alpha loses 1% per physics step and stops fading once it is under 0.01.
		if (turboBubblesOV.color.a > 0.01f) {
			turboBubblesOV.color = new Color(1, 1, 1, turboBubblesOV.color.a*0.99f);
		}
	}

	public void highlightTurbo() {
		turboBubblesOV.color = new Color(1, 1, 1, 1);
	}
}

}
