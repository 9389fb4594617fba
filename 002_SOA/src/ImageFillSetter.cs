/*
 * Each frame sets an image's fill amount from where a value sits between two bounds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOA
{
    // Sets an image's fill based on a FloatVar, given a given min and max range. Clamps the FloatVar's value to 0 and 1.
	public class ImageFillSetter : MonoBehaviour {
		[Tooltip("Value to use as the current ")]
		public FloatRef Variable;
		[Tooltip("Min value that Variable to have no fill on Image.")]
		public FloatRef Min;
		[Tooltip("Max value that Variable can be to fill Image.")]
		public FloatRef Max;
		
		[Tooltip("Image to set the fill amount on.")]
		public Image Image;

		
		void Update () {
			// Min 0, Max 100 and Variable 25 give a fill of 0.25; the references convert to float
			// implicitly.
			Image.fillAmount = Mathf.Clamp01(Mathf.InverseLerp(Min, Max, Variable));
		}
	}
}
