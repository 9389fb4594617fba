/*
 * Defines fixed layer numbers and ray masks, each mask built by clearing chosen bits from all
 * layers, so a cast against it hits every layer except those cleared.
 */
using UnityEngine;

namespace ChobiAssets.PTM
{
	public class Layer_Settings_CS
	{
		const int maxLayersNum = 14;
		public const int Wheels_Layer = 10;
		public const int Reinforce_Layer = 1;
		public const int Body_Layer = 23;
		public const int Bullet_Layer = 9;
		public const int Armor_Collider_Layer = 23;
		public const int Extra_Collider_Layer = 13;

		/// <summary>
		/// Clears bits 1, 2, 9 and 13: ~(2 | 4 | 512 | 8192) = ~8710, so every other layer stays
		/// hittable.
		/// </summary>
		public const int Layer_Mask = ~((1 << Reinforce_Layer) | (1 << 2) | (1 << Bullet_Layer) | (1 << Extra_Collider_Layer));
		public const int Aiming_Layer_Mask = ~((1 << Reinforce_Layer) | (1 << 2) | (1 << Bullet_Layer) | (1 << Wheels_Layer) | (1 << Extra_Collider_Layer));
		public const int Anti_Slipping_Layer_Mask = ~((1 << Reinforce_Layer) | (1 << 2) | (1 << Extra_Collider_Layer) | (1 << Body_Layer));
		public const int Detect_Body_Layer_Mask = 1 << Body_Layer;

		public static void Layers_Collision_Settings()
		{
		}
	}
}
