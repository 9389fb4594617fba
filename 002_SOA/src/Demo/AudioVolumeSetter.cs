/*
 * Writes the variable's level to a mixer parameter in decibels every frame.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using SOA;
namespace SOA.Demo {

	// Sets the volume of an AudioMixer from the value of a FloatVar assuming the variable is between 0 and 1.
	public class AudioVolumeSetter : MonoBehaviour
	{
		public AudioMixer Mixer;
		[FormerlySerializedAs("Variable")]
		public FloatVar var;
		public string ParameterName = "";
		void Update()
		{
			// 1 gives 0 dB and 0.5 about -6 dB; zero or negative values, which have no logarithm,
			// become -80.
			float decibels = (var.Value > 0 ? 20f * Mathf.Log10(var.Value) : -80);
			Mixer.SetFloat(ParameterName, decibels);
		}
	}
}
