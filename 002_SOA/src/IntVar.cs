/*
 * Shared whole-number asset that resets to its initial value when enabled during play and raises
 * OnValueChanged only on a real change.
 */
using System;
using Synua.Core.SOA;
using UnityEngine;

namespace SOA
{
	[CreateAssetMenu(fileName = "SOA_IntVar", menuName = "SOA/IntVar")]
	public class IntVar : IntVarBase
	{
		[SerializeField]
		private bool resetOnEnable = true;
		
		[SerializeField] 
		private int initialValue = default;

		public override event Action<int> OnValueChanged;

		private void OnEnable()
		{
			if (Application.isPlaying && resetOnEnable)
			{
				Value = initialValue;
			}
		}

		private int value;
		public override int Value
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

		public void SetValue(int v)
		{
			Value = v;
		}
		
		/// <summary>
		/// Adds a signed delta through the setter, so a delta of 0 raises no event.
		/// </summary>
		public void ApplyChange(int delta)
		{
			Value += delta;
		}
	}
}
