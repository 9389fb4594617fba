/*
 * Copies the variable into the slider only when inspector values change, also outside play mode.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SOA
{
    // Links the UI.Slider to a FloatVar
	[ExecuteInEditMode]
	public class SliderSetter : MonoBehaviour
	{
		public Slider slider;
		public FloatVar var;
		
		private void OnValidate()
		{
			if (slider != null && var != null)
			{
				slider.value = var.Value;
			}
		}
	}
}
