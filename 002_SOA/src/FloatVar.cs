/*
 * Shared float asset that resets to its initial value when enabled during play; every write,
 * including SetValue and Add, goes through Value and may raise OnValueChanged.
 */
using System;
using Synua.Core.SOA;
using UnityEngine;

namespace SOA
{
	[CreateAssetMenu(fileName = "SOA_FloatVar", menuName = "SOA/FloatVar")]
	public class FloatVar : FloatVarBase
	{
		[SerializeField]
		private bool resetOnEnable = true;
		[SerializeField]
		private float initialValue = 0f;
		
		public override event Action<float> OnValueChanged;
		
		private void OnEnable()
		{
			if (Application.isPlaying &&  resetOnEnable)
			{
				Value = initialValue;
			}
		}

		private float value = 0f;
		public override float Value
		{
			get
			{
				return value;
			}
			set
			{
				// Changes under 0.0001 are ignored with no event: moving 1 to 1.00005 keeps 1, so
				// repeated tiny Add calls never accumulate.
				if (Math.Abs(this.value - value) < 0.0001f)
				{
					return;
				}
				this.value = value;
				OnValueChanged?.Invoke(this.value);
			}
		}

		public void SetValue(float value)
		{
			Value = value;
		}

		public void SetValue(FloatVar value)
		{
			Value = value.Value;
		}

		public void Add(float amount)
		{
			Value += amount;
		}

		public void Add(FloatVar amount) => Value += amount.Value;
	}
}
