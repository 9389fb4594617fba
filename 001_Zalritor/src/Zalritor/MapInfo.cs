/*
 * Map settings asset, created from the editor's "Map" menu. It holds the map's scene name, net
 * version and per-map gameplay tuning values.
 */
using UnityEngine;

namespace Zalritor {
	[CreateAssetMenu(fileName = "Map", menuName = "Map")]
	public class MapInfo : ScriptableObject {
		public string name;
		public int netVersion = 1;
		public bool webGLEnabled = true;
		[Space(20)]
		public float flagXPRewardCoef=1;
		public bool newRoundSpawnNearBase=true;//false = spawn at any base
		public bool hasTreesOption;
		[Header ("Vehicles")]
		public bool skidmarksEnabled=true;
		[Space(10)]
		public float globalThrottleCoef=1;
		public float globalGroundTurboCoef=1;
		public float globalAirTurboCoef=1;
		public float globalTankAirTurboFrict=1;
		public float globalJumpForce=1;
		public float respawnInBaseMinDist;
		public bool overrideForceAlwaysShowNicknames;
		public bool allowCamDistOptimization;
		public float overrideCamFOV;
		
		/// <summary>
		/// Ignores roomHasMinLevelReq and returns netVersion, so rooms with and without a level
		/// floor are compared against the same version.
		/// </summary>
		public int GetNetVersion(bool roomHasMinLevelReq) {
			return netVersion;
		}
	}
}
