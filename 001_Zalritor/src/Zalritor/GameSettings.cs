/*
 * A ScriptableObject asset, made from the asset menu, that holds the tunable values the game reads
 * through GameData.s.settings. It groups titles and folders, round timing, respawn distances,
 * vehicle unlock tables, upgrade coefficients, damage, audio and nametag options, and the map
 * list. Most members are plain serialized fields. The two members with logic read the current map
 * info or the global settings instance.
 */
using UnityEngine;

namespace Zalritor {
[CreateAssetMenu(fileName = "GameSettings", menuName = "GameSettings", order = 1)]
public class GameSettings : ScriptableObject {

	public string title;
	public string prevGameTitle;

	public string phpFolder = "php";
	public string prevGamePhpFolder = "php";

	public bool allowMoreGamesPanel = true;
		public string sponsor = "studio.example";
		public string host = "https://studio.example";
		public string[] allowedDomains = new string[]{"studio.example"};

		public string editorDelistRoomOnJoin = "";

	[Space(10)]
		public Publisher targetPublisher;

		public bool hasGarage = true;

		public double totalTimePerRound = 480;
		public double editorTimePerRound = 480;

		public bool arrowPointerEnabled = true;

		public float selfDestroyInterval = 10;
		public float selfDestroyDur = 7;

	[Space(20)]
		public string displayTitle;

		[Header("Editor")]
			public int forceBucksLevel = 0;

		[Header("Photon")]
			public string photonVersion = "Game-"+100;
			public string displayVersion = "100";
			public string pcVersion = "100";

			public int maxPlayersPerRoom = 10;


			public float worldScaleCoef = 1;
		[Header("Gameplay")]
			public bool invertBackwardsSteering = false;

			public float distBetweenBasesFlagWinBonusCoef = 0.0005f;

			public bool showArrowOnlyFirstLevel;


		[Header("Maps")]
			public MapInfo[] maps;



		[Header("PlayerEntities")]

			public GameObject dmgTxtPrefab;

		[Header("PlayerEntities")]
			public Color colorTeamRed = new Color( 1, 0.3f, 0.3f, 1);
			public Color colorTeamBlue = new Color( 0.3f, 0.3f, 1, 1);

			[Space(10)]

			public bool selfDestroyEnabled = false;

			[Space(10)]
			public float jetHeightLimit = 0;


			public GameObject[] carPrefabs;

			[Space(10)]
			public float carMinRespawnDist = 100;

			public float soldierMinRespawnDist = 20;
			public float soldierRespawnArea = 500;




			public float teleportPosThreshold = 500;



		[Header("Vehicles")]
			public int demoUnlockVehicleLevelLimit = 25;

			public int[] reqLevelCars = new int[1];
			public int[] reqRankCars = new int[1];

			/// <summary>
			/// The collection initializer makes a one-element array holding 1, unlike the two
			/// zero-filled arrays above.
			/// </summary>
			public int[] carLevelOrder = new int[1] { 1 };



		[Header("Guns")]
			public GunController[] soldierGuns;

			public LayerMask bulletLayerMask;
			public LayerMask lineOfSightMask;

			public bool multiplyBulletDmgByFPS = false;


		[Header("Leveling")]

			public float earnXPcoef = 1;
			public float calcLevelDivider = 50;

			public int startCash = 100;
			public int costForUpgradeCoef = 10;

			public int bucksPerLevel = 5;

			public int xpEarnedForGoal = 250;

		[Header("Upgrades")]
			public int maxUpgradeLevelPerStat = 8;

			public float speedUpgradeInfluence = 0.02f;
			public float rechargeGunUpgradeInfluence = 0.15f;
			public float damageUpgradeInfluence = 0.10f;
			public float armorUpgradeInfluence = 0.025f;
			public float armorRechargeUpgradeInfluence = 0.25f;

			public float turboInfluence = 1;
			public float turboRechargeInfluence = 0.2f;

			[Range(0f, 1f)]
			public float multiplyBulletDmgByFPSCoef = 0.25f;

		[Header("Timing")]

			public int waitBetweenRounds = 10;

			public float respawnDelay = 4;
			public float spawnProtectionSecs = 5;

			public float totalTimeRaceCountdown = 30;





		public float audioMaxDist = 25;

			public GameObject playerInfoTagPrefab;

				public bool hideBotNames = false;
			[Header("Nametags")]
				public bool useCanvasHealthPanels = true;
				public bool alwaysShowNicknames = false;

			public int nicknameMaxChars = 16;
			public bool alwaysShowBotNames = true;


		/// <summary>
		/// True when the global flag is set or the active scene's map info forces it; this needs
		/// GameData.s, and unknown scenes use maps[0].
		/// </summary>
		public bool alwaysShowNicknamesForMap {
			get {

				return alwaysShowNicknames|| GameData.s.curMapInfo.overrideForceAlwaysShowNicknames;
			}

		}



		[Header("CTF")]
			public float flagWinBonusCoef = 250;

		[Header("Damage")]

			public float minDmgIntervalAllowedFromSamePlayer = 0.001f;

			public float dmgDistPow = 5;

			public float dmgInfoTxtScale = 1;
			public float dmgDisplayCoef = 15;


		[Header("Jet Distance Scale Warping")]

			public float scaleWithDistCoef = 1;
			public float scaleWithDistMax = 1;


			public float clientSelfDmgBlastScale = 0.3f;

			public float globalCollisionDmgCoef = 0.5f;

			public float velDifColDmg = 0.5f;





		[Range(0,1)]
		public float warpPosToCam;

		/// <summary>
		/// Scale grows by 0.0001 per unit of distance times the coefficients, and is clamped
		/// between 1 and the max. With defaults, 5000 units gives 1.5, which is clamped to 1.
		/// Raising scaleWithDistMax to 2 lets it reach 1.5. The coefficients come from
		/// GameData.s.settings, not from this instance.
		/// </summary>
		public float getWarpedScale(float distToCam,float overrideScaleWithDistCoef=1,float overrideScaleWithDistCoefMax=1) {
			float dist = distToCam * 0.0001f * GameData.s.settings.scaleWithDistCoef * overrideScaleWithDistCoef;
			return Mathf.Clamp(1 + dist, 1, GameData.s.settings.scaleWithDistMax*overrideScaleWithDistCoefMax );
		}

		[Header("Soccar")]
			public bool isSoccarGame = false;





		[Header("Audio")]
			public AudioClip startBattleSnd;






		[Header("UniCraft")]
		public string uniShapeLayer ="UniShape";



}

}
