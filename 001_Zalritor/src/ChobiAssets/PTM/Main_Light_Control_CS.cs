/*
 * On Awake, exposes this component through a static handle and fills Main_Light from its own Light
 * if it is unset.
 */
using UnityEngine;

namespace ChobiAssets.PTM
{
	[RequireComponent(typeof(Light))]

	public class Main_Light_Control_CS : MonoBehaviour 
	{
		public static Main_Light_Control_CS Instance;
		public Light Main_Light;

		void Awake()
		{
			if (Main_Light == null)
			{
				Main_Light = GetComponent<Light>();
			}
			Instance = this;
		}
	}
}
