/*
 * Pulses an Image's brightness around its starting colour every frame.
 */
using UnityEngine;
using UnityEngine.UI;

//For Network Component indicators

[RequireComponent(typeof(Image))]
public class PulseImageColor : MonoBehaviour
{
	float freq = 4;

	private Image img;
	private float t;
	private Color origClr;

	void Start()
	{
		img = GetComponent<Image>();
		origClr = img.color;
	}

	void Update()
	{
		t += Time.deltaTime;
		// The multiplier swings between 1.05 and 1.45, so the colour only brightens. Alpha is
		// scaled too.
		float bright = 1 + Mathf.Clamp01(0.25f + Mathf.Sin(t * freq) * 0.2f);
		img.color = origClr*bright;
	}
}
