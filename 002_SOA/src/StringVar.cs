/*
 * Shared text asset that resets to its initial text when enabled during play and notifies
 * listeners when its content changes.
 */
using System;
using Synua.Core.SOA;
using UnityEngine;

namespace SOA
{
	[CreateAssetMenu(fileName = "SOA_StringVar", menuName = "SOA/StringVar")]
	public class StringVar : StringVarBase {
		[SerializeField]
		private bool resetOnEnable = true;
		[SerializeField] 
		private string initialValue = "";

		public override event Action<string> OnValueChanged;

		private void OnEnable()
		{
			if (Application.isPlaying && resetOnEnable)
			{
				Value = initialValue;
			}
		}
		
		private string value = "";
		public override string Value
		{
			get
			{
				return value;
			}
			set
			{
				// String equality compares content, so assigning identical text raises no event.
				if (this.value == value)
				{
					return;
				}
				this.value = value;
				OnValueChanged?.Invoke(this.value);
			}
		}
	}
}
