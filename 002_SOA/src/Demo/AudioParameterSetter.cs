/*
 * Every frame, maps a float variable's position between two bounds onto a curve and writes the
 * result to an exposed mixer parameter.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using SOA;
namespace SOA.Demo {

	// Accesses an AudioMixer, and sets a given exposed parameter using a curve given two values (Min and Max) and the value of the FloatVar.
	// Makes the audio mixer an extension of the values in the game.
	public class AudioParameterSetter : MonoBehaviour
	{
		[Tooltip("Mixer to set the parameter in.")]
		public AudioMixer Mixer;
		[Tooltip("Variable to send to the mixer parameter.")]
		[FormerlySerializedAs("Variable")]
		public FloatVar var;
		[Tooltip("Minimum value of the Variable that is mapped to the curve.")]
		public FloatRef Min;
		[Tooltip("Maximum value of the Variable that is mapped to the curve.")]
		public FloatRef Max;
		[Tooltip("Curve to evaluate in order to look up a final value to send as the parameter.\nT=0 is when Variable == Min\nT=1 is when Variable == Max")]
		public AnimationCurve Curve;
		[Tooltip("Name of the parameter to set in the mixer.")]
		public string ParameterName = "";

		void Update()
		{
			// Position of the variable between Min and Max as 0 to 1; for example Min 0, Max 10
			// and a value of 5 give 0.5, so the curve is read halfway along and that result goes
			// to the mixer.
			float inRange = Mathf.InverseLerp(Min.Value, Max.Value, var.Value);
			float end = Curve.Evaluate(Mathf.Clamp01(inRange));
			Mixer.SetFloat(ParameterName, end);
		}
	}
}
