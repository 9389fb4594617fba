/*
 * Shared flag asset that restores its initial value when enabled during play and raises
 * OnValueChanged only when the stored value actually changes.
 */
using System;
using Synua.Core.SOA;
using UnityEngine;

namespace SOA
{
	[CreateAssetMenu(fileName = "SOA_BoolVar", menuName = "SOA/BoolVar")]
	public class BoolVar : BoolVarBase 
	{
		[SerializeField]
		private bool resetOnEnable = true;
		[SerializeField] 
		private bool initialValue = default;

		public override event Action<bool> OnValueChanged;

		private void OnEnable()
		{
			if (Application.isPlaying &&  resetOnEnable)
			{
				Value = initialValue;
			}
		}

		private bool value;
		public override bool Value
		{
			get
			{
				return value;
			}
			set
			{
				if (this.value == value)
				{
					return;
				}
				this.value = value;
				OnValueChanged?.Invoke(this.value);
			}
		}

		public void SetValue(bool v)
		{
			Value = v;
		}
		
		/// <summary>
		/// Goes through the Value setter, so listeners always hear each flip.
		/// </summary>
		public void Toggle() => Value = !Value;
	}
}
