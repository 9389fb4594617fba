/*
 * Runs one match scene as a singleton, reachable as Game.s once Awake has run: Awake reads
 * settings from GameData, sets gravity, water level, play and arena mode and a list of 16:9
 * resolutions, and caches scene objects. Round flow goes through the setGameState coroutine, which
 * stores the new state, raises OnGameStateChanged, waits until a local client Player exists, and
 * then sets the cursor, UI panels, music and browser events for that state. startFirstRound,
 * endRound, beginNextRound, flagCaptured, addTeamGoal and startGameState all enter that coroutine.
 * Team kills, flags and goals are kept here, and updateTeamStats pushes them to the UI and, on the
 * Photon master client, into room properties. When results are shown, the client's XP is settled
 * once, then saved to PlayerPrefs in single player or sent as an HMAC-signed form post.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using CodeStage.AntiCheat.Detectors;
using Zalritor.Core.Net;
using Zalritor;
using SOA;

namespace Zalritor {
	public class Game : MonoBehaviour {
		public static string gameVersion;
		public static string displayVersion;

//////////////////////
// Global Constants
//
// 1 Speed
// 2 Gun Damage
// 3 Gun Recharge
// 4 Shield
// 5 Shield Recharge
// 6 Turbo
// 7 Turbo Recharge
//

	public static int totalUpgrades=7;
	/// <summary>
	/// Upgrade slots are zero-based here, one below the numbering in the list above, so kSpeed is 0
	/// and kTurboRecharge is 6, matching totalUpgrades of 7.
	/// </summary>
	public static int kSpeed=0;
	public static int kGunDamage=1;
	public static int kGunRecharge=2;
	public static int kShield=3;
	public static int kShieldRecharge=4;
	public static int kTurbo=5;
	public static int kTurboRecharge=6;


	/// <summary>
	/// Phase ids compared against chosenPhase, which defaults to 1 (finish first); setGameState
	/// checks only kPhaseFreeRoam, to hide the clock and rank text while racing.
	/// </summary>
	public static int kPhaseFinishFirst=1;
	public static int kPhaseKillAll=2;
	public static int kPhaseKillBoss=3;
	public static int kPhaseFreeRoam=4;

///////////////////////////
// Singleton
	public static Game s;
// modes

	public static bool isWebBuild = false; // WebApp runs faster and allows chat

		/// <summary>
		/// Starts as an empty delegate, so setGameState can invoke it with no null check even when
		/// nothing has subscribed.
		/// </summary>
		public static Action<GameState> OnGameStateChanged = delegate {};

		
		[NonSerialized] public UnityEvent OnTeamStatsChanged = new UnityEvent();

	/// <summary>
	/// Concrete UnityEvent subclass with a Player argument, raised by addOtherPlayer and
	/// removeOtherPlayer.
	/// </summary>
	public class OtherPlayerEvent : UnityEvent<Player>{}
		[NonSerialized] public OtherPlayerEvent OnOtherPlayerAdded = new OtherPlayerEvent();
		[NonSerialized] public OtherPlayerEvent OnOtherPlayerRemoved = new OtherPlayerEvent();


		public bool allowMusicInEditor=true;



		/// <summary>
		/// Set from startInEditorTestMapMode by startTestPlayer; while true, setGameState skips
		/// every BrowserEventManager notification.
		/// </summary>
		public static bool inEditorTestMapMode=false;
		[NonSerialized] public GameObject editorTestPlayerObj;
		public bool startInEditorTestMapMode=false;

		public static bool isSinglePlayer=false;
		public static string returnToLobbyState="";
		public static float xpCoef=1f; // zCheater xp multiplier 1 2 3 4
		public static bool chatEnabled=true;

		public static bool carPickupEnabled=false;


		/// <summary>
		/// Derived in Awake from the loaded scene's build index minus offsetLevelNum.
		/// </summary>
		public static int curMapLevelNum=0; // the current map level num.  Only incremented when one reaches the final level.

		public static string login="";

			[SerializeField] private SOA.BoolVar isChatFocusedVar;
			[NonSerialized] private bool _isChatFocusedLegacy = false;

		/// <summary>
		/// When a shared SOA BoolVar is assigned in the inspector, reads and writes go through it,
		/// so other objects bound to the same asset see the value; with none assigned, a private
		/// field holds it. Update ignores Escape and M while this is true.
		/// </summary>
		public bool isChatFocused { get {
			if (isChatFocusedVar != null) return isChatFocusedVar.Value;
			return _isChatFocusedLegacy;
		} set {
			if (isChatFocusedVar != null) isChatFocusedVar.SetValue(value);
			else _isChatFocusedLegacy = value;
		} }

	[NonSerialized] public Camera cam;
	public bool flagCapturesDropBothFlags = true;

	public bool hasSculptableTerrain=false;
	public float superTurboCoef=1.2f;
	public float carHandlingCoef=1f;
	public float slowerOffroadCoef=.995f;
	public bool carsCanGrabFlag=true;
	public Resolution[] screenResolutions;

	public Transform assignWaterY;
	public float assignGravity=-20;

	public bool resetCarOnRoadOnly=true;

	[NonSerialized] public GameManager gameManager;

	[NonSerialized] public GameObject winningBase;

	public static int curRank=0;
	public static int totalRacers=6;
	public static bool netOff=false;
	[NonSerialized] public bool isInGarage,isInLobby;

	public static bool upgradesEnabled=true;

	[NonSerialized] public Vector2 screenCenter;

	public bool isSlowerOffroad=false;
	public bool jetsCanGrabFlag=false;

	public float assignMaxDistToTrack;
	public static float maxDistToTrack=250;

	public static float xpEarnedForKillingFlagHolderCoef=2;
	public static bool curChoiceLocked=false;
	public static bool hasPressedJump=false;
	[NonSerialized] public static int rankCount=0;


		[SerializeField] private FloatVar waterYVar;
		[NonSerialized] private float _waterYLegacy = -999999;
		
		/// <summary>
		/// Same pattern as isChatFocused, backed by a FloatVar or a private fallback. Awake always
		/// overwrites it: with the water marker's height, the planet's water radius, or -100000
		/// when there is no active water marker.
		/// </summary>
		public float waterY { get {
			if (waterYVar != null) return waterYVar.Value;
			return _waterYLegacy;
		} set {
			if (waterYVar != null) waterYVar.SetValue(value);
			else _waterYLegacy = value;
		} }
		
	public float bulletWaterDepth=1;

	[NonSerialized] public bool worldHasWater=false; // this is set in the 'awake()' function when it looks for 'assignWaterY'

	[SerializeField] private IntVar cFrameVar;
	[NonSerialized] private int _cFrameLegacy = 0;
	
	/// <summary>
	/// Frame counter, advanced by Update only in play levels, stored in a shared IntVar when one is
	/// assigned.
	/// </summary>
	public int cFrame { get {
		if (cFrameVar != null) return cFrameVar.Value;
		return _cFrameLegacy;
	} set {
		if (cFrameVar != null) cFrameVar.SetValue(value);
		else _cFrameLegacy = value;
	} }

	/// <summary>
	/// Counts physics steps in FixedUpdate, separately from cFrame, which counts rendered frames.
	/// </summary>
	[NonSerialized] public int cFrameFixed = 0;

	/// <summary>
	/// Recomputed on each read from the two base positions, so it follows bases that are moved at
	/// runtime.
	/// </summary>
	public float distBetweenBases { get {
		return Vector3.Distance (Base.blue.pos, Base.red.pos);
	}}

	public Texture2D cursorHover;
	public static int chosenCarNum=0;

	public bool hasClient { get; set; }
	private Player _client;
	/// <summary>
	/// The setter keeps hasClient in step with the reference; setGameState spins on hasClient
	/// before it touches client.
	/// </summary>
	public Player client {
		get => _client;
		set {
			_client = value;
			hasClient = _client != null;
		}
	}

	[NonSerialized] public List<Player> otherPlayers;

	public FinishBox finishBox;

	public static int curPlayerLevel = 0;
	public static float playerOptimizeDist=0;

	public static PlayMode playMode;
	public PlayMode assignPlayMode;
	public static ArenaMode arenaMode;
	public ArenaMode assignArenaMode;

	public static int qualityLevel=5;
	[NonSerialized] public GameState gameState;
	public static int chosenPhase=1;
	public bool isPlayLevel=false;
	public bool dbFinish=false;
	public bool inAuthoring=false;
	public bool generateMarkers=false;
	[NonSerialized] public int trackNum=0;
	[NonSerialized] public int unlockLevel=0;
	public static int offsetLevelNum=2;
	public static int mainMenuNum=1;

		[SerializeField] private SOA.IntVar teamRedKillsVar;
		[NonSerialized] private int _teamRedKillsLegacy = 0;

		/// <summary>
		/// Red team kill count, backed by a shared IntVar when one is assigned, so UI bound to that
		/// asset updates without a call here.
		/// </summary>
		public int teamRedKills { get {
			if (teamRedKillsVar != null) return teamRedKillsVar.Value;
			return _teamRedKillsLegacy;
		} set {
			if (teamRedKillsVar != null) teamRedKillsVar.SetValue(value);
			else _teamRedKillsLegacy = value;
		} }

	[NonSerialized] public int teamRedFlags = 0;

		[SerializeField] private SOA.IntVar teamBlueKillsVar;
		[NonSerialized] private int _teamBlueKillsLegacy = 0;

		/// <summary>
		/// Blue counterpart of teamRedKills; beginNextRound resets both to zero.
		/// </summary>
		public int teamBlueKills { get {
			if (teamBlueKillsVar != null) return teamBlueKillsVar.Value;
			return _teamBlueKillsLegacy;
		} set {
			if (teamBlueKillsVar != null) teamBlueKillsVar.SetValue(value);
			else _teamBlueKillsLegacy = value;
		} }

	[NonSerialized] public int teamBlueFlags = 0;

	[NonSerialized] public int teamRedGoals = 0;
	[NonSerialized] public int teamBlueGoals = 0;

	[NonSerialized] public bool paused;

	public string lastInformMsg="";

	[NonSerialized] public int countdownToNextRound=0;

	[NonSerialized] private GameObject screen_bg;
	[NonSerialized] private GameObject screen_Continue;
	private GameObject screen_finish;
	private GameObject screen_finish_completed;
	public GameObject screen_inst;

	[NonSerialized] public GameObject turboMeter;

	// text in the scene
	[NonSerialized] public TextMesh infoTxt;
	[NonSerialized] public TextMesh infoTxtBottom;
	[NonSerialized] public TextMesh txt_rank;

	[NonSerialized] public double lapTime, startTime, startTimeRaceCountdown, elapsedTime;
	[NonSerialized] public double curTimeLeft, prevTimeLeft, beganTimeLeft;

	[NonSerialized] public Camera weaponCam;

	public Paths paths;

	[NonSerialized] public Transform infantryCam; //not used
	[NonSerialized] public Transform ragCam;	//not used

	[NonSerialized] public CarCam carCam;

	[NonSerialized] public mgPlanet planet;
	[NonSerialized] public bool hasPlanet;

	[NonSerialized] public GameAudio gaudio;

		[SerializeField] private SOA.BoolVar pauseMenuVisibleVar;
		[NonSerialized] private bool _pauseMenuVisibleLegacy = false;
		
		/// <summary>
		/// Backed by a shared BoolVar when one is assigned, otherwise by a private field, like the
		/// other wrapped values.
		/// </summary>
		public bool pauseMenuVisible { get {
			if (pauseMenuVisibleVar != null) return pauseMenuVisibleVar.Value;
			return _pauseMenuVisibleLegacy;
		} set {
			if (pauseMenuVisibleVar != null) pauseMenuVisibleVar.SetValue(value);
			else _pauseMenuVisibleLegacy = value;
		} }

	public bool cursorIsDefault=true;

	public bool fullscreenBtnEnabled=false;

	/// <summary>
	/// Holds an index into screenResolutions plus one, so 0 can mean no 16:9 mode was chosen or
	/// available; for example, 3 selects screenResolutions[2].
	/// </summary>
	[NonSerialized] public int playerPreferredScreenResolutionIndexPlusOne=0;

	AudioSource src_music,src_ambient;

	public float musicVol=1;
	public float sfxVol=1;
	public AudioClip snd_music;
	public AudioClip snd_ambient;
	public bool loopMusic=true;

	[NonSerialized] public bool gameActive=false;

	public AudioClip[] sndHitBlasts,sndHitBlastMix;
	private int curAudioSrc;

	[NonSerialized] public string winningTeam="";

	[NonSerialized] public bool savingData;

	/// <summary>
	/// s is assigned first so that code run later in this Awake, and other objects' Start methods,
	/// can reach the singleton.
	/// </summary>
	void Awake () {		
		s=this;

		cam=Camera.main;
		new ClientData();

		// get version details from the GameData file
		gameVersion=GameData.s.settings.photonVersion;
		displayVersion=GameData.s.settings.displayVersion;

		// Calls SpeedHackDetector.StopDetection when each match scene wakes.
		SpeedHackDetector.StopDetection();

		isInGarage=SceneManager.GetActiveScene().name == "Garage";
		isInLobby=SceneManager.GetActiveScene().name == "Lobby";

		if (CanvasGame.s) {
			CanvasGame.s.gameObject.SetActive (true);
		}

		// grab all pointers to all GameObjects and scripts that we will need during our game session, 
		gaudio=GetComponent<GameAudio>();
		planet=FindObjectOfType<mgPlanet>();
		hasPlanet=planet!=null;

		// A water marker counts only if it is assigned and its GameObject is active; the height
		// comes from its local Y scale on planet maps, where it also becomes planet.waterRadius,
		// and from its world Y position otherwise.
		if (assignWaterY != null && assignWaterY.gameObject.activeSelf) {
			worldHasWater=true;
			if(hasPlanet){
				waterY=assignWaterY.localScale.y;
				planet.waterRadius=waterY;
			}else{
				waterY=assignWaterY.position.y;
			}
		}else{
			waterY=-100000;
		}

		if (cam.transform.Find ("infoTxt")) {
			infoTxt = cam.transform.Find ("infoTxt").GetComponent<TextMesh> ();
		}

		if (cam.transform.Find ("infoTxtBottom")) {
			infoTxtBottom = cam.transform.Find ("infoTxtBottom").GetComponent<TextMesh> ();
		}

		gameManager=GetComponent<GameManager>();

		otherPlayers = new List<Player>();

		// assignGravity is negative, so the default of -20 pulls objects down at 20 units per
		// second squared.
		Physics.gravity=Vector3.up*assignGravity;

		playMode=assignPlayMode;
		arenaMode=assignArenaMode;

		if(snd_music){
			// Music plays in builds always, and in the editor only when allowMusicInEditor is set;
			// the AudioSource is added at runtime and kept for later replays in setGameState.
			if(!Application.isEditor || allowMusicInEditor){
				src_music=gameObject.AddComponent<AudioSource>();
				src_music.GetComponent<AudioSource>().clip=snd_music;
				src_music.GetComponent<AudioSource>().volume=musicVol;
				src_music.loop=loopMusic;
				src_music.GetComponent<AudioSource>().Play();
			}
		}


		// set the offset based on if the garage is used or not (besides 2 main menus, there should be either 0,1 offsets
		// the offset is used to determine which level # in playerPrefs, and which level should be loaded/saved for player unlock status.
		// For example, levelNum 2 (actual unity Buildsettings.scene #) is basically our first level, but the user's first level in playerPrefs is actually 0 or just "TestTrack Vertical" or "MG"

		offsetLevelNum = GameData.s.settings.hasGarage ? 2 : 1; // if we have garage then we must cut 2 related scenes, otherwise just 1

		// For example, with a garage the offset is 2, so build scene 2 becomes map level 0 and
		// scene 4 becomes map level 2.
		curMapLevelNum = Application.loadedLevel - offsetLevelNum; // we cut the offset only (not the level of the multiplayer lobbies, so they can be at a different location in the scene list

		initScreenResolutions();  // this has to happen before canvasGame start()

	}

	// Use this for initialization
	void Start () {
		// Non-play scenes such as menus get the default cursor back here.
		if(!isPlayLevel){ //update if possible
			s.setCursor(true);
		}
	}


	/// <summary>
	/// Sets the static flags for an offline, single-player editor test, attaches a Player to the
	/// editor test object with the single-player team name lowercased and the chosen car, then
	/// starts the game through GameManager.
	/// </summary>
	public void startTestPlayer(){
		GameObject spawnPos=new GameObject("spawnPos_");
		spawnPos.transform.position = editorTestPlayerObj.transform.position;

		netOff=true;
		isSinglePlayer=true;
		inEditorTestMapMode=startInEditorTestMapMode; 
		client=editorTestPlayerObj.AddComponent<Player>();
		client.init(true,0,0,gameManager.singlePlayerTeam.ToString().ToLower(),chosenCarNum,false);
		gameManager.startGame();
	}

	/// <summary>
	/// Keeps only modes whose width divided by height is within 0.001 of 16:9; 1280x720 gives
	/// 1.7778 and passes, 1366x768 gives 1.77865 and also passes, and 1024x768 gives 1.333 and is
	/// dropped.
	/// </summary>
	private void initScreenResolutions () {
		List<Resolution> newResList=new List<Resolution>();
		foreach(Resolution screenRes in Screen.resolutions){
			if(Mathf.Abs( (float)screenRes.width/(float)screenRes.height - 1.777777f)<.001f){
				newResList.Add( screenRes );
			}
		}
		screenResolutions=newResList.ToArray();

		int savedResolutionIndexPlusOne=PlayerPrefs.GetInt(Zalritor.Core.Keys.PlayerPrefsKeys.ScreenResIndex(GameData.s.settings.title));
		// A stored 0 means no saved choice, so the length of the filtered list is stored, which
		// selects its last entry; an empty list stores 0, which
		// applyPlayerPreferredScreenResolutionToFullScreen treats as keeping the display's own
		// mode.
		if(savedResolutionIndexPlusOne==0){
			//this is the first time, choose highest resolution possible
			setPlayerPreferredScreenResolutionIndex( screenResolutions.Length );
		}else{
			// Clamping handles a value saved on a display with more 16:9 modes; for example, a
			// saved 7 with four modes here becomes 4.
			playerPreferredScreenResolutionIndexPlusOne=Mathf.Clamp( savedResolutionIndexPlusOne, 0, screenResolutions.Length ); // saved on a larger display
		}
	}

	/// <summary>
	/// Stores the choice in memory and in PlayerPrefs under a key built from the game title, so
	/// different titles keep separate choices.
	/// </summary>
	public void setPlayerPreferredScreenResolutionIndex (int resIndexPlusOne) {
		playerPreferredScreenResolutionIndexPlusOne=resIndexPlusOne;
		PlayerPrefs.SetInt( Zalritor.Core.Keys.PlayerPrefsKeys.ScreenResIndex(GameData.s.settings.title), resIndexPlusOne);
	}

	public void applyPlayerPreferredScreenResolutionToFullScreen () {
		if(playerPreferredScreenResolutionIndexPlusOne==0){ // no 16:9 resolution: fullscreen as the display is
			Screen.fullScreen=true;
			return;
		}
		// Subtracts one to turn the stored plus-one value back into an array index, then switches
		// to that width and height in full screen.
		Screen.SetResolution( s.screenResolutions[ playerPreferredScreenResolutionIndexPlusOne-1 ].width , s.screenResolutions[ playerPreferredScreenResolutionIndexPlusOne-1 ].height , true );
	}

	/// <summary>
	/// Splits on '\n' and strips '\r' from each line, so files with Windows line endings give the
	/// same lines; a trailing newline leaves one empty string at the end.
	/// </summary>
	List<string> getListForTxt(TextAsset txtAsset){
		List<string> newList = new List<string>(txtAsset.text.Split('\n'));

		for(int i=0;i<newList.Count;i++){
			newList[i] = newList[i].Replace("\r", "");
		}
		return newList;
	}

	/// <summary>
	/// Shows text on the camera's infoTxt and clears it after dur seconds through Invoke, which
	/// calls clearInfoTxt by name.
	/// </summary>
	public void showInfoTxt(string txt,float dur){
		infoTxt.text=txt;
		Invoke("clearInfoTxt",dur);
	}

	public void clearInfoTxt(){
		infoTxt.text="";
	}

	public void updateQualityLevel(int newLevel){
		qualityLevel=newLevel;
	}

	/// <summary>
	/// Level is the square root of XP divided by calcLevelDivider, rounded down; with a divider of
	/// 2, 100 XP gives sqrt 10, then 5, so level 5, and zero or negative XP gives 0.
	/// </summary>
	public static int calcLevel(int _xp){
		if(_xp<=0){ 
			return 0; 
		}
		return Mathf.FloorToInt( Mathf.Sqrt( _xp ) / GameData.s.settings.calcLevelDivider );
	}

	/// <summary>
	/// Uses phpLogin.xp, the logged-in account's XP, not the XP of the current round.
	/// </summary>
	public static int calcXPNeededForNextLevel(){
		return calcXPNeededForLevel( calcLevel(phpLogin.xp)+1 );
	}

	/// <summary>
	/// Inverse of calcLevel: with a divider of 2, level 6 needs (6*2)^2 = 144 XP, and
	/// calcLevel(144) returns 6 again.
	/// </summary>
	public static int calcXPNeededForLevel(int _level){
		return Mathf.FloorToInt( Mathf.Pow(_level*GameData.s.settings.calcLevelDivider,2) );
	}

	/// <summary>
	/// Saves the car choice to PlayerPrefs under CarChoiceNum and refreshes the online stats
	/// preview through phpLogin.
	/// </summary>
	public void setChosenCarNum (int curChosenNum) {
		chosenCarNum=curChosenNum;
		PlayerPrefs.SetInt( "CarChoiceNum", chosenCarNum );

		// update online preview of premade stats
		phpLogin.updateXPstats();
	}

	/// <summary>
	/// Cost is coef * (2^(level+1) - 1), so each level costs about twice the one before: with a
	/// coef of 100, levels 0, 1 and 2 cost 100, 300 and 700.
	/// </summary>
	public static int costForUpgrade(int upgradeLevel){
		return (GameData.s.settings.costForUpgradeCoef*Mathf.FloorToInt(Mathf.Pow(2,upgradeLevel+1)))-GameData.s.settings.costForUpgradeCoef;
	}


	/// <summary>
	/// Shows one floating message at a time: it returns at once once the race has finished or when
	/// the same text is already showing, and destroys every earlier message tagged informTxt before
	/// cloning a new one. The clr argument is not read.
	/// </summary>
	public IEnumerator inform(string txt,float dur, Color clr, bool informBottom)
	{	
		if(gameState==GameState.FinishRace) 
			yield break;

		if (lastInformMsg == txt) {
			yield break;
		}
		lastInformMsg=txt;

		float informOffsetY=.3f;

		foreach (GameObject oldInformTxt in GameObject.FindGameObjectsWithTag("informTxt")) {
			Destroy(oldInformTxt);
		}

		TextMesh informTxt;
		if (informBottom) {
			// The message clones the top or bottom text template, is moved 0.3 local units lower,
			// is parented beside infoTxt, and is shown at half scale.
			informTxt=Instantiate(infoTxtBottom, infoTxtBottom.transform.position, infoTxtBottom.transform.rotation);
		} else {
			informTxt=Instantiate(infoTxt, infoTxt.transform.position, infoTxt.transform.rotation);
		}
		informTxt.gameObject.layer=LayerMask.NameToLayer("UI");
		Vector3 newLocalPos=informTxt.transform.localPosition;
		newLocalPos.y-=informOffsetY;
		informTxt.transform.localPosition=newLocalPos;
		informTxt.transform.parent = infoTxt.transform.parent;
		informTxt.gameObject.SetActive(true);
		informTxt.transform.localScale=new Vector3(.5f,.5f,.5f);
		informTxt.text=txt;
		informTxt.tag="informTxt";

		float timeElapsed=0;
		// The hold counter adds five times the frame's deltaTime on each pass, with passes about
		// 0.1 s apart, so dur is measured in these scaled steps rather than in seconds of wall
		// time.
		while (true) {
			timeElapsed+=Time.deltaTime*5f;
			if(timeElapsed>dur || gameState==GameState.FinishRace)
				break;
			yield return new WaitForSeconds(.1f);
		}

		// Each 0.02 s step multiplies alpha and scale by 0.9 until the scale vector's length is
		// 0.1 or less; starting from 0.5 on each axis (length 0.866) that takes 21 steps, about
		// 0.42 s.
		while (true) {
			if(gameState==GameState.FinishRace) 
				break;
			if(informTxt==null)
				yield break;
			if( informTxt.GetComponent<Renderer>().material.color.a > 0 ) {
				Color newColor = informTxt.GetComponent<Renderer>().material.color;
				newColor.a*=.9f;
				informTxt.GetComponent<Renderer>().material.color =newColor;
			}
			if (informTxt.transform.localScale.magnitude>.1f) {
				informTxt.transform.localScale *= .9f;
				yield return new WaitForSeconds(.02f);
			} else {
				break;
			}
		}
		if(informTxt){
			Destroy(informTxt.gameObject);
		}

		// Clearing the last text lets the same message be shown again after this one has faded.
		lastInformMsg="";
	}

	public void inform(string txt,float dur)
	{	
		StartCoroutine( inform( txt, dur, Color.white, false ) );
	}

	public void inform(string txt)
	{	
		StartCoroutine( inform( txt, 2f, Color.white, false ) );
	}

	public void informBottom(string txt, float dur=2f)
	{	
		StartCoroutine( inform( txt, dur, Color.white, true ) );
	}

	public void informDmg(float dmg,Vector3 pos,Vector3 vel){
		StartCoroutine( informDmgThread(dmg,pos,vel) );
	}

	/// <summary>
	/// Floating damage number for the local client; it needs hasClient, and it reads carCam to get
	/// the distance from the car.
	/// </summary>
	public IEnumerator informDmgThread (float dmg,Vector3 pos,Vector3 vel)
	{	
		if(!hasClient) yield break;

		// The text is the absolute value of the damage times dmgDisplayCoef, rounded, so healing
		// and damage show the same way.
		string txt=Mathf.Abs( Mathf.RoundToInt( dmg*GameData.s.settings.dmgDisplayCoef ) )+"";
		TextMesh informTxt = Instantiate( GameData.s.settings.dmgTxtPrefab ).GetComponent<TextMesh>();
		informTxt.gameObject.layer=LayerMask.NameToLayer("UI");
		if(vel!=Vector3.zero){
			informTxt.gameObject.AddComponent<InheritVelocity>().init(vel,.98f);
		}
		informTxt.transform.position=pos+(Vector3.up*2);
		informTxt.transform.rotation=cam.transform.rotation;
		informTxt.gameObject.SetActive(true);

		// Text colour depends on the local client's team: orange when the client is blue, light
		// blue otherwise.
		if(client.teamName=="blue"){
			informTxt.GetComponent<Renderer>().material.color =new Color(1,.7f,.3f,.8f);
		}else{
			informTxt.GetComponent<Renderer>().material.color =new Color(.5f,.9f,1,.8f);
		}

		float sc=GameData.s.settings.dmgInfoTxtScale;
		float dist=Vector3.Distance(carCam.carTF.position,informTxt.transform.position);
		// Size grows with distance from the car so far numbers stay readable; then, unless dmg is
		// the -999999 teammate value, it grows with damage too. For example, with a setting scale
		// of 1, a distance of 50 and 10 damage: 0.2 + 0.5 = 0.7, times 1 + (10 + 100) * 0.001 =
		// 1.11, giving 0.777.
		float distScale=sc*.2f + dist*.01f;


		if(dmg==-999999){
			txt="(TeamMate)";
		}else{
			distScale*=1f+(Mathf.Abs(dmg) + Mathf.Abs( Mathf.Pow(dmg,2) )) *.001f ;
		}
		sc=distScale*GameData.s.settings.dmgInfoTxtScale;
		informTxt.transform.localScale=new Vector3(sc,sc,sc);
		informTxt.text=txt;

		informTxt.transform.Translate(0,sc,0);

		float timeOfDmg=Time.time;
		float timeElapsed=0;
		float dur=1f;
		// Each frame the text rises by (1 - elapsed) * sc * 0.03, so it drifts up quickly at first
		// and stops as one second is reached, when it is destroyed.
		while (true) {
			timeElapsed=Time.time-timeOfDmg;

			Vector3 newPos=informTxt.transform.localPosition;
			newPos.y+=(dur-timeElapsed)*sc*.03f;
			informTxt.transform.localPosition=newPos;


			if(timeElapsed>dur){
				Destroy(informTxt.gameObject);
				break;
			}
			yield return null;
		}

	}


	/// <summary>
	/// Announces the scorer by nickname, or by team name when no striker is given, sets winningTeam
	/// to the lowercased enum name, counts the goal, pushes stats, enters GoalWon, and has the ball
	/// start its delayed goal-round reset.
	/// </summary>
	public void addTeamGoal(TeamName winningTeamNameEnum,Player playerStriker=null)
	{	
		string informTxt="";
		if(playerStriker){
			informTxt=playerStriker.nickname+" Scored!";
		}else{
			informTxt=winningTeamNameEnum.ToString()+" Scored!";
		}
		inform( informTxt ,2);
		winningTeam=winningTeamNameEnum.ToString().ToLower();
		if(winningTeamNameEnum==TeamName.Blue){
			teamBlueGoals++;
		}else if(winningTeamNameEnum==TeamName.Red){
			teamRedGoals++;
		}

		updateTeamStats();
		startGameState(GameState.GoalWon);
		SoccarBall.s.startInvokeResetGoalRound();

	}

	/// <summary>
	/// Teams other than Blue and Red change no counter, but stats are still pushed.
	/// </summary>
	public void addTeamKill(TeamName teamNameEnum)
	{	
		if(teamNameEnum==TeamName.Blue){
			s.teamBlueKills++;
		}else if(teamNameEnum==TeamName.Red){
			s.teamRedKills++;
		}
		updateTeamStats();
	}

	/// <summary>
	/// Refreshes the canvas; the Photon master client alone writes all counters into the room's
	/// property table and then sends that table with SetCustomProperties, and goal counts are
	/// written only in soccar games. OnTeamStatsChanged fires in both single player and
	/// multiplayer.
	/// </summary>
	public void updateTeamStats(){
		if(CanvasGame.s){
			CanvasGame.s.updateStats();
		}
		if(isMultiplayer && PhotonNetwork.isMasterClient){
			PhotonNetwork.room.CustomProperties["blueKills"]=teamBlueKills;
			PhotonNetwork.room.CustomProperties["redKills"]=teamRedKills;
			if(GameData.s.settings.isSoccarGame){
				PhotonNetwork.room.CustomProperties["blueGoals"]=teamBlueGoals;
				PhotonNetwork.room.CustomProperties["redGoals"]=teamRedGoals;
			}
			PhotonNetwork.room.CustomProperties["blueFlags"]=teamBlueFlags;
			PhotonNetwork.room.CustomProperties["redFlags"]=teamRedFlags;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
		}
		OnTeamStatsChanged.Invoke();

	}

	/// <summary>
	/// Each call starts a new setGameState coroutine, so one started earlier may still be waiting
	/// inside when the state changes again.
	/// </summary>
	public void startGameState(GameState newState){
		StartCoroutine( setGameState( newState ) );
	}

	/// <summary>
	/// Credits the capture to the player, then drops only the carried flag or every flag, depending
	/// on flagCapturesDropBothFlags, before entering FlagCaptured, which drops all flags again.
	/// </summary>
	public void flagCaptured(PlayerEntity winPlayerEntity){
		print ("flagCaptured by: "+winPlayerEntity.player.nickname);
		winPlayerEntity.player.flagsWon++;
		if(winPlayerEntity!=null && winPlayerEntity.flagAttached!=null){
			if( !flagCapturesDropBothFlags ){
				winPlayerEntity.flagAttached.drop( "Flag Captured by: "+winPlayerEntity.player.nickname );
			}else{
				FlagManager.s.dropAllFlags( "Flag Captured By: "+winPlayerEntity.player.nickname );
				print ("flagCaptured:dropAllFlags()");
			}
		}
		StartCoroutine( setGameState( GameState.FlagCaptured ));
	}

	/// <summary>
	/// Plays one random blast clip at full volume layered with one random mix clip at a quarter of
	/// the volume; other sound types play nothing.
	/// </summary>
	public void playRandomSoundtype(SoundType type,AudioSource audioSrc){
		if(type==SoundType.HitBlast){
			audioSrc.PlayOneShot( sndHitBlasts[UnityEngine.Random.Range(0,sndHitBlasts.Length)] );
			audioSrc.PlayOneShot( sndHitBlastMix[UnityEngine.Random.Range(0,sndHitBlastMix.Length)],.25f );
		}
	}

	/// <summary>
	/// The state and its event change at once, and gameActive is cleared for every state until
	/// Battle or Racing sets it again. The client-dependent part waits, one frame at a time, until
	/// a client Player exists.
	/// </summary>
	public IEnumerator setGameState(GameState newGameState) {
		gameState = newGameState;
		OnGameStateChanged(newGameState);

		paused=false;
		gameActive=false;//set this to true at "battle" mode

		print ("<<<<<<<<<<<<<<<<<<<<<< NEW GameState: "+gameState+" >>>>>>>>>>>>>>>>>>>>>>>");

		// Resets every other human player's activity time to now whenever the state changes.
		for(int i=0; i<getOtherHumanPlayers().Count; i++) {
			getOtherHumanPlayers()[i].timeOfLastActivity=Time.time;
		}

		while(!hasClient){ // wait for client reference
			yield return null;
		}
		client.timeOfLastActivity=Time.time;

		// In multiplayer the client's network player publishes the new state as a room property.
		if(!isSinglePlayer){
			client.netPlayer.updateGameStateRoomProp(newGameState);
		}

		switch (gameState)
		{
		case GameState.Countdown:
			setCursor(true);
			break;

		case GameState.Battle:
			gameActive=true;//true when countdown reaches battle

			s.setCursor(false);
			showChildren(screen_bg,false);
			CanvasGame.s.panelMoreGames.SetActive( false );
			// make sure and display all team, health panels
			if(GameData.s.settings.startBattleSnd){
				cam.transform.GetComponent<AudioSource>().PlayOneShot(GameData.s.settings.startBattleSnd);
			}
			if(CanvasGame.s) {
				CanvasGame.s.showHealthBar(true);
				CanvasGame.s.showPanelTeamInfo(true);
			}

			if(src_music && !src_music.isPlaying){
				src_music.volume=musicVol;
				src_music.loop=loopMusic;
				src_music.Play();
			}

			// Browser notifications of mode, map and gameplay start are skipped in editor test-map
			// mode; the map name is empty when no map was chosen.
			if(!inEditorTestMapMode) {
				BrowserEventManager.Instance.OnGameContextChanged.Raise(new GameContextPayload {
					mode = arenaMode.ToString(),
					map = GameData.s.choices.chosenMap != null ? GameData.s.choices.chosenMap.name : string.Empty
				});
				BrowserEventManager.Instance.OnGameplayStarted.Raise();
			}

			Zalritor.QA.GameEventRaiser.s?.RaiseRoundStarted();


			break;

		case GameState.Racing:
			if(!inEditorTestMapMode) {
				BrowserEventManager.Instance.OnGameContextChanged.Raise(new GameContextPayload {
					mode = arenaMode.ToString(),
					map = GameData.s.choices.chosenMap != null ? GameData.s.choices.chosenMap.name : string.Empty
				});
				BrowserEventManager.Instance.OnGameplayStarted.Raise();
			}

			rankCount=0; //reset this count so it can increment as rank is won
			gameActive=true;//true when countdown reaches battle

			s.setCursor(false);

			CanvasGame.s.panelMoreGames.SetActive( false );

			// Free roam clears the clock and hides rank text; other phases show rank, hide the
			// background screen, honour the arrow setting and start the music if it is not already
			// playing.
			if(chosenPhase==kPhaseFreeRoam){
				CanvasGame.s.txtClock.text="";
				if(txt_rank){ showChildren(txt_rank.gameObject,false); }
			}else{
				if(txt_rank){ showChildren(txt_rank.gameObject,true); }
				showChildren(screen_bg,false);
				if(carCam.arrowPointer){
					carCam.arrowPointer.SetActive(GameData.s.settings.arrowPointerEnabled);
				}

				CanvasGame.s.showHealthBar(true);
				CanvasGame.s.showPanelTeamInfo(false);

				if(src_music && !src_music.isPlaying){
					src_music.volume=musicVol;
					src_music.loop=loopMusic;
					src_music.Play();
				}
			}

			break;

		case GameState.FlagCaptured:
			// Shows the first-person body during the 1.5 s pause after a capture, then hides it
			// again.
			if(client.soldier && client.soldier.inFirstPersonMode){
				client.soldier.bodyMesh.SetActive(true);
			}
			FlagManager.s.dropAllFlags("Reset Flag Round: Flag Captured Mode Concluded, so Both Flags Drop!");
			updateTeamStats();
			yield return new WaitForSeconds(1.5f);

			if(client.soldier && client.soldier.inFirstPersonMode){
				client.soldier.bodyMesh.SetActive(false);
			}
			
			// Returns to Battle only if nothing else changed the state during the 1.5 s wait, so a
			// round that ended meanwhile is not restarted.
			if(gameState == GameState.FlagCaptured){
				StartCoroutine( setGameState(GameState.Battle) );
			}else{
				print("After the flagCaptured freezeMode, we are now in:"+gameState+" mode, so we abort calling nextRound()");
			}
			break;

		case GameState.Results:

			// Freezes the client's current entity so it stops while results are shown.
			if(client && client.curEntity){
				client.curEntity.startFreezeMode();
			}
			
			s.setCursor(true);
			
			showChildren(screen_bg,true);
			CanvasGame.s.showPanelTeamInfo(false);
			if( GameData.s.settings.allowMoreGamesPanel )
				CanvasGame.s.panelMoreGames.SetActive( true );

			CanvasGame.s.showHealthBar(true);
			
			string informKillsMsg="";
			if(arenaMode==ArenaMode.CaptureTheFlag){
				FlagManager.s.dropAllFlags("GameState.Results Started");
			}
			// The winner is decided by flags first, then goals, then kills; for example, red with
			// 2 flags beats blue with 0 flags even if blue has more kills. All equal means a tie
			// and an empty winningTeam.
			if(teamRedFlags>teamBlueFlags){
				winningTeam="red";
				informKillsMsg="Team RED Wins! (x2 XP)";
			}else if(teamBlueFlags>teamRedFlags){
				winningTeam="blue";
				informKillsMsg="Team BLUE Wins! (x2 XP)";
			}else if(teamBlueGoals>teamRedGoals){
				winningTeam="blue";
				informKillsMsg="Team BLUE Wins! (x2 XP)";
			}else if(teamRedGoals>teamBlueGoals){
				winningTeam="red";
				informKillsMsg="Team RED Wins! (x2 XP)";
			}else if(teamBlueKills>teamRedKills){
				winningTeam="blue";
				informKillsMsg="BLUE Won most Kills! (x2 XP)";
			}else if(teamRedKills>teamBlueKills){
				winningTeam="red";
				informKillsMsg="RED Won most Kills! (x2 XP)";
			}else{
				winningTeam="";
				informKillsMsg="It's a TIE!";
			}

			if(winningTeam.Length>0){
				// Looks up the winner's base by name, BaseTeam-red or BaseTeam-blue, and fires the
				// fireworks FinishBox under it.
				winningBase=GameObject.Find("BaseTeam-"+winningTeam);
			}else{
				winningBase=null;
			}

			if(winningBase){
				winningBase.transform.Find("Fireworks").GetComponent<FinishBox>().activate();
			}


			if(!inEditorTestMapMode) {
				if(client != null && winningTeam.Length > 0 && client.teamName == winningTeam) {
					BrowserEventManager.Instance.OnHappytime.Raise();
				}
				BrowserEventManager.Instance.OnGameplayStopped.Raise();
			}

			// XP is saved before the player list is sorted and results are shown; saveClientXP
			// ignores any call after the first for this client.
			saveClientXP();
			gameManager.sortThePlayerList();
			
			gameManager.doShowResults(informKillsMsg);

			Zalritor.QA.GameEventRaiser.s?.RaiseResultsShown();
			Zalritor.QA.GameEventRaiser.s?.RaiseRoundEnded();

			break;

		case GameState.FinishRace:

			s.setCursor(true);

			if(carCam.arrowPointer){
				carCam.arrowPointer.SetActive(false);
			}

			// Freezes the client and records its finishing rank on the car before showing results.
			client.curEntity.startFreezeMode();
			client.drivingCar.netcar.rankWon();
			CanvasGame.s.showHealthBar(false);

			if(GameData.s.settings.allowMoreGamesPanel)
				CanvasGame.s.panelMoreGames.SetActive(true);

			gameManager.doShowResults("");
			if (!inEditorTestMapMode) {
				BrowserEventManager.Instance.OnGameplayStopped.Raise();
			}

			break;

		case GameState.GoalWon:
			break;
		}

	}

	/// <summary>
	/// Returns early when there is no client or this client already saved; otherwise race mode
	/// first adds rank points, and a client on the winning team gets a bonus equal to the XP earned
	/// this round, the doubling the results message announces.
	/// </summary>
	public void saveClientXP(){
		print ("saveClientXP: " + client);
		if(client==null){
			print ("WARNING: g.player was never created, probably because room was NULL (empty or full)");
			return; // player not created
		}
		if(client.savedClientXP){ // saveClientXP already got called, so ABORT!
			print ("ERROR:  saveClientXP must only be called once!  ABORT!!");
			return;
		}
		if(playMode == PlayMode.Race){
			client.addXPearned(gameManager.getMyRankPointsEarned(client.drivingCar.rankWon));
			print ("-- RACE MODE -->>> saveClientXP  client.xpEarned:" + client.getXPearned());

		}
		int bonusXPforWinning=0;
		if(winningTeam.Length>0 && client.teamName==winningTeam){
			bonusXPforWinning=client.getXPearned();
		}

		updateAndSaveClientXP ( client.curXP + bonusXPforWinning );
	}

	private SavedXPCallback savedXPCallback;

	public delegate void SavedXPCallback();

	/// <summary>
	/// Keeps the callback in a field so savePlayerData can call it after the web request ends; when
	/// the save finishes without starting a request, savingData is already false and the callback
	/// runs here at once.
	/// </summary>
	public void updateAndSaveClientXP( int newXP, SavedXPCallback savedXPCallback=null){
		this.savedXPCallback = savedXPCallback;

		// Marking savedClientXP here as well means any caller of this method counts as the
		// client's one save.
		phpLogin.curXP=newXP;

		if(client){
			client.savedClientXP=true;
		}

		phpLogin.updateXPstats();

		startSavePlayerData();
		if(!savingData && this.savedXPCallback!=null){ // the save ended without a request
			this.savedXPCallback();
		}
	}

	/// <summary>
	/// Single player stores XP in PlayerPrefs under xp; in multiplayer a guest cannot save, and a
	/// web request starts only when curXP is above initXP, the value last saved.
	/// </summary>
	public void startSavePlayerData(){
		print ("startSavePlayerData() .. phpLogin.isGuest="+phpLogin.isGuest);
		savingData=true;
		if(isSinglePlayer){
			print ("isSinglePlayer: curXP="+phpLogin.curXP);
			PlayerPrefs.SetInt("xp", phpLogin.curXP);
			savingData=false;
		}else{
			if(phpLogin.isGuest){
				print ("WARNING: phpLogin Failed to login with IP, so unable to save data!");
				informBottom("You must Login to save XP!");
				savingData=false;
			}else{
				print ("phpLogin.curXP="+phpLogin.curXP+"   phpLogin.initXP="+phpLogin.initXP);
				if( phpLogin.curXP>phpLogin.initXP ){

					StartCoroutine( savePlayerData() );

				}else{
					informBottom("...Please Wait...");
					print ("No XP Earned");
					savingData=false;
				}
			}


		}
	}



	private IEnumerator savePlayerData(){

		if (phpLogin.isGuest) {
			yield break;
		}

		print ("savingData!");
		savingData = true;
		if(isPlayLevel) informBottom("..Saving Data..");

		string kills = "";
		string flags = "";

		WWWForm form = new WWWForm();

		// Without a session scoreKey no signature can be made, so the save stops before any
		// request and the user is asked to log in again.
		if (string.IsNullOrEmpty(phpLogin.scoreKey)) {
			print("WARNING: no session scoreKey — server will reject. Forcing re-login.");
			if (isPlayLevel) informBottom("Score submit failed — please re-login.");
			savingData = false;
			yield break;
		}

		// Prefers the IP-based login name when there is one, otherwise the name entered in the
		// form.
		string loginForSave = phpLogin.loggedWithIP.Length > 0
			? phpLogin.loggedWithIP
			: phpLogin.formLogin;

		// A new nonce, the current Unix time, the login, XP, kills and flags are joined into one
		// canonical string, and its HMAC-SHA256 under scoreKey, as hex, is sent as sig alongside
		// the same values.
		string nonce = ScoreEnvelope.NewNonce();
		int ts = ScoreEnvelope.UnixTimestampNow();
		string canonical = ScoreEnvelope.CanonicalString(loginForSave, phpLogin.curXP, nonce, ts, kills, flags);
		string sig = ScoreEnvelope.HmacSha256Hex(phpLogin.scoreKey, canonical);

		form.AddField("login",    loginForSave);
		form.AddField("nickname", phpLogin.formNickname);
		form.AddField("xp",       phpLogin.curXP);
		form.AddField("nonce",    nonce);
		form.AddField("ts",       ts);
		form.AddField("sig",      sig);
		form.AddField("kills",    kills);
		form.AddField("flags",    flags);

		UnityEngine.Networking.UnityWebRequest www = UnityEngine.Networking.UnityWebRequest.Post(phpLogin.URL_playerUpdate, form);
		yield return www.SendWebRequest();

		// Anything other than a response body of exactly success is a failure, and the body picks
		// the message.
		if (mgExtensions.hasError(www) || !string.Equals(mgExtensions.text(www), "success")) {
			string code = mgExtensions.text(www) ?? "";
			switch (code) {
				case "dberror-sig-1":
					if (isPlayLevel) informBottom("Score submit failed — please re-login.");
					// On this code the stored key and its expiry are cleared, so the next save
					// stops at the scoreKey check until a new key is obtained.
					phpLogin.scoreKey = "";
					phpLogin.scoreKeyExp = 0;
					break;
				case "dberror-sig-2":
					if (isPlayLevel) informBottom("Clock-skew detected. Please sync your system clock.");
					break;
				case "dberror-sig-3":
				case "dberror-sig-4":
					if (isPlayLevel) informBottom("Score submit rejected.");
					break;
				default:
					if (isPlayLevel) informBottom("** ERROR: Save Failed! **");
					break;
			}
			print("savePlayerData DB ERROR:" + www.error + ":" + code);
		} else {
			// everything is ok!
			phpLogin.initXP = phpLogin.curXP;
			// Raising initXP to the saved value means a later save happens only after more XP has
			// been earned.
			if (isPlayLevel) informBottom("...Please Wait...");

			// ---- Analytics: score submitted ----
			BrowserEventManager.Instance.OnScoreSubmitted.Raise(phpLogin.curXP);
		}

		// The flag is cleared and the callback stored by updateAndSaveClientXP is run on both the
		// success and the error paths.
		savingData = false;
		if (savedXPCallback != null) {
			savedXPCallback();
		}
		print("DONE!  savingData="+savingData);
	}

	/// <summary>
	/// Sets round timing, with editorTimePerRound in the editor and totalTimePerRound in builds,
	/// and sets the arrow pointer: hidden, then shown when enabled and either not limited to the
	/// first level or the player's level is below 1.
	/// </summary>
	public void startFirstRound(){
		startTime=Time.time;
		beganTimeLeft = Application.isEditor ? GameData.s.settings.editorTimePerRound : GameData.s.settings.totalTimePerRound;

		if(carCam && carCam.arrowPointer){
			carCam.arrowPointer.SetActive(false);
			if(GameData.s.settings.arrowPointerEnabled){
				if(!GameData.s.settings.showArrowOnlyFirstLevel || phpLogin.curLevel<1){
					carCam.arrowPointer.SetActive(true);
				}
			}
		}

		// Returns when a battle is already running so a second Battle state is not entered; the
		// timers above have already been set by then.
		if(gameState == GameState.Battle){
			print ("WARNING: startBattle() called while battle is current mode!  ABORTing");
			return;
		}
		
		if(GameData.s.settings.isSoccarGame){
			SoccarBall.s.resetGoalRound();
		}
		StartCoroutine( setGameState( GameState.Battle ));
	}

	/// <summary>
	/// Returns when results are already showing, so the Results branch, with its XP save and result
	/// screen, does not run again.
	/// </summary>
	public void endRound(){
		if(gameState == GameState.Results){
			print("WARNING:resetRound() called while round is already current mode!  ABORTing");
			return;
		}
		StartCoroutine( setGameState(GameState.Results) );

	}

	/// <summary>
	/// Clears the winner and starts the client's next round; Defend mode just restarts the clock
	/// and keeps every team counter.
	/// </summary>
	public void beginNextRound(){
		print("NEXT ROUND!!! beginNextRound() ");

		winningTeam="";

		if (hasClient) {
			client.curEntity.beginNextRound ();
		}

		if(playMode==PlayMode.Defend){
			print("Defend game: beginNextRound!");
			gameManager.startClock();
			return;
		}

		if(arenaMode==ArenaMode.CaptureTheFlag){
			FlagManager.s.dropAllFlags("New Round Started");
			if(arenaMode==ArenaMode.TeamDeathMatch){
				CanvasGame.s.showPanelTeamInfo(true);
			}
		}
		gameManager.sortedPlayerList=null;
		teamBlueKills=0;
		teamRedKills=0;
		teamBlueFlags=0;
		teamRedFlags=0;
		teamBlueGoals=0;
		teamRedGoals=0;
		// Zeros are written into the local copy of the room's property table; updateTeamStats then
		// sends the table only from the master client.
		if(isMultiplayer){
			PhotonNetwork.room.CustomProperties["blueKills"]=0;
			PhotonNetwork.room.CustomProperties["redKills"]=0;
			if(GameData.s.settings.isSoccarGame){
				PhotonNetwork.room.CustomProperties["blueGoals"]=0;
				PhotonNetwork.room.CustomProperties["redGoals"]=0;
			}
			PhotonNetwork.room.CustomProperties["blueFlags"]=0;
			PhotonNetwork.room.CustomProperties["redFlags"]=0;
		}
		updateTeamStats();
		gameManager.resetAllPlayerBattleProps();

		if(carCam){
			carCam.beginNextRound();
		}

		gameManager.startClock();

	}

	/// <summary>
	/// Formats seconds as mm:ss, or mm:ss:hh with hundredths of a second; for example, 125.678
	/// seconds gives 2 minutes, 5 seconds and 67 hundredths, so 02:05:67.
	/// </summary>
	public static string getClockTxt(float secs,bool showMillisecs) {
		
		int milliseconds=0;
		if(showMillisecs){
			milliseconds=Mathf.FloorToInt( secs*100 ) % 100;
		}
		int totalSeconds=Mathf.FloorToInt( secs );
		int minutes=totalSeconds / 60;
		int seconds=totalSeconds % 60;
		
		string strMinutes = Mathf.FloorToInt( minutes ) +"";
		string strSeconds = Mathf.FloorToInt( seconds ) +"";
		
		if(strMinutes.Length<2) strMinutes="0"+strMinutes;
		if(strSeconds.Length<2) strSeconds="0"+strSeconds;
		
		if(!showMillisecs){
			return strMinutes +":"+ strSeconds;
		}else{
			string strMilliseconds = Mathf.FloorToInt( milliseconds ) +"";
			if(strMilliseconds.Length<2) strMilliseconds="0"+strMilliseconds;
			return strMinutes +":"+ strSeconds +":"+strMilliseconds;
		}
		
	}
///////////////////////
// Getters
	public static bool isMultiplayer { get {
		return !isSinglePlayer;
	}}

	/// <summary>
	/// Checks the client first, then human players only, so a bot never matches a Photon id; it
	/// logs a message and returns null when nothing matches.
	/// </summary>
	public Player getPlayerWithPhotonID(int _photonID){
		if(client!=null && _photonID==client.photonID){
			return client;
		}
		foreach(Player thisPlayer in otherPlayers){
			if(!thisPlayer.isBot && thisPlayer.photonID==_photonID) return thisPlayer;
		}
		print ("Could not find other player with photonID: "+_photonID);
		return null;
	}

	public Player getPlayerWithActorID(int _actorID){
		if(client!=null && _actorID==client.actorID){
			return client;
		}
		foreach(Player thisPlayer in otherPlayers){
			if(!thisPlayer.isBot && thisPlayer.actorID==_actorID) return thisPlayer;
		}
		return null;
	}

	/// <summary>
	/// Starts from a new copy of otherPlayers, so adding the client or editing the result leaves
	/// otherPlayers itself unchanged.
	/// </summary>
	public List<Player> getAllPlayers(){
		List<Player> mergedList = getOtherPlayersAndBots();
		if(client) mergedList.Add(client);
		return mergedList;
	}

	public List<Player> getOtherPlayersAndBots(){
		return otherPlayers.AsEnumerable().ToList();
	}

	/// <summary>
	/// Excludes bots and any entry flagged as the client, returning a new list on each call.
	/// </summary>
	public List<Player> getOtherHumanPlayers(){
		List<Player> result = new List<Player>();
		foreach (var thisPlayer in otherPlayers) {
			if (!thisPlayer.isClient&&!thisPlayer.isBot) {
				result.Add(thisPlayer);
			}
		}
		return result;
	}

//////////////////////
// Setters

	public void addOtherPlayer(Player addPlayer){
		// Null and duplicate players are ignored, so OnOtherPlayerAdded fires once per player
		// actually added.
		if(addPlayer==null) return;
		if(otherPlayers.Contains(addPlayer)) return;
		otherPlayers.Add(addPlayer);
		OnOtherPlayerAdded.Invoke(addPlayer);
	}

	public void removeOtherPlayer(Player removePlayer){
		if(removePlayer==null) return;
		// OnOtherPlayerRemoved is raised whether or not the player was in the list.
		otherPlayers.Remove(removePlayer);
		OnOtherPlayerRemoved.Invoke(removePlayer);
	}

	public void showChildren(Transform t, bool show){
		if(t && t.gameObject)
			showChildren(t.gameObject,show);
	}

	/// <summary>
	/// Toggles the renderer and collider on the object itself, and renderers only on its children
	/// and grandchildren; deeper levels are left as they are.
	/// </summary>
	public void showChildren(GameObject obj, bool show){
		if(obj==null) return;
		if(obj.GetComponent<Renderer>()) obj.GetComponent<Renderer>().enabled=show;
		if(obj.GetComponent<Collider>()) obj.GetComponent<Collider>().enabled=show;
		for(int i=0; i<obj.transform.childCount; i++) {
			Transform c = obj.transform.GetChild(i);
			c.GetComponent<Renderer>().enabled=show;
			for(int j=0; j<c.transform.childCount; j++) {
				c.transform.GetChild(j).GetComponent<Renderer>().enabled=show;
			}
		}
	}

	/// <summary>
	/// Compares team names against every other player, bots included; the client is not in
	/// otherPlayers and so is never returned.
	/// </summary>
	public Player[] getTeamEnemies(Player _player){
		List<Player> teamEnemies = new List<Player>();
		foreach (Player thisPlayer in otherPlayers) {
			if(thisPlayer.teamName != _player.teamName){
				teamEnemies.Add(thisPlayer);
			}
		}
		return teamEnemies.ToArray();
	}

	/// <summary>
	/// Finds the flag object named flag- plus the team name and returns the entity that owns it.
	/// </summary>
	public PlayerEntity getTeamFlagger (string teamName){
		return GameObject.Find("flag-"+teamName).GetComponent<Flag>().ownerPentity;
	}

	/// <summary>
	/// Saves the volume to PlayerPrefs and applies it to the music source once one exists.
	/// </summary>
	public void setMusicVol(float newVol){
		musicVol=newVol;
		PlayerPrefs.SetFloat("musicVol",musicVol);
		if(src_music) src_music.GetComponent<AudioSource>().volume=musicVol;
	}

	public void setSfxVol(float newVol){
		sfxVol=newVol;
		PlayerPrefs.SetFloat("sfxVol",sfxVol);
		if(src_ambient) src_ambient.GetComponent<AudioSource>().volume=sfxVol;
	}

	public static Vector3 getRndVector( float sc ){
		return new Vector3(UnityEngine.Random.Range(-sc,sc),UnityEngine.Random.Range(-sc,sc),UnityEngine.Random.Range(-sc,sc));
	}

	/// <summary>
	/// yCoef scales only the vertical range; with sc of 10 and yCoef of 0.2, x and z fall in
	/// -10..10 and y in -2..2.
	/// </summary>
	public static Vector3 getRndVector( float sc , float yCoef ){
		return new Vector3(UnityEngine.Random.Range(-sc,sc),UnityEngine.Random.Range(-sc*yCoef,sc*yCoef),UnityEngine.Random.Range(-sc,sc));
	}

	/// <summary>
	/// Creates a new empty GameObject at the source's world position and rotation; the caller owns
	/// it and has to destroy it.
	/// </summary>
	public static Transform dupTrans( Transform origTF ){
		Transform newTF=new GameObject("dupTrans").transform;
		newTF.position=origTF.position;
		newTF.rotation=origTF.rotation;
		return newTF;
	}

	/// <summary>
	/// Searches the collider's object and its parents for a PlayerEntity; with onlyIfClient set,
	/// only the local player is returned.
	/// </summary>
	public Player tryGetPlayer(Collider col, bool onlyIfClient=false){
		PlayerEntity pentity = col.transform.GetComponentInParent<PlayerEntity>();
		if(pentity){
			if(pentity.player)
				if(pentity.player.isClient || !onlyIfClient) return pentity.player;
		}
		return null;
	}

	public Player tryGetPlayer(Collision col,bool onlyIfClient=false){
		PlayerEntity pentity = col.transform.GetComponentInParent<PlayerEntity>();
		if(pentity){
			if(pentity.player)
				if(pentity.player.isClient || !onlyIfClient) return pentity.player;
		}
		return null;
	}

	void FixedUpdate(){
		cFrameFixed++;
	}

	/// <summary>
	/// Runs only in play levels; the screen centre is recomputed each frame so it follows window
	/// resizes.
	/// </summary>
	void Update(){
		if(!isPlayLevel){
			return;
		}
		cFrame++;
		screenCenter=new Vector2(Screen.width/2f, Screen.height/2f);
		// Keys are ignored while chat has focus, so typing Escape or M in chat triggers nothing;
		// SendMessage with DontRequireReceiver raises no error if the canvas has no userPressedEsc
		// handler.
		if(!s.isChatFocused){
			if(Input.GetKeyDown(KeyCode.Escape) && CanvasGame.s){
				CanvasGame.s.SendMessage("userPressedEsc",SendMessageOptions.DontRequireReceiver);
			}

			// TEST
			if(isPlayLevel && Input.GetKeyDown(KeyCode.M)){
				// M switches the global listener volume between 0 and 1, muting every sound in the
				// game.
				if(AudioListener.volume==0){
					AudioListener.volume=1;
					s.inform("Audio On");
				}else{
					AudioListener.volume=0;
					s.inform("Audio Off");
				}
			}
			

		}


	}


	/// <summary>
	/// A hover cursor is set only when the singleton exists; leaving hover returns the system
	/// cursor.
	/// </summary>
	public static void setCursorHover(bool isHovering){
		if (isHovering){
			if(s){
				Cursor.SetCursor(s.cursorHover,Vector2.zero,CursorMode.Auto);
				return;
			}
		}else{
			Cursor.SetCursor(null,Vector2.zero,CursorMode.Auto);
		}
	}

	public void setCursor(bool toDefault){
		cursorIsDefault=toDefault;

		// The plain system cursor is used when there is no preferred reticle, or when a client is
		// on foot without a soldier.
		if( (s != null && GameData.s.preferredReticle == null) || (hasClient && !client.isInCar && !client.soldier) ){
			Cursor.visible = toDefault;
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			Cursor.lockState = CursorLockMode.None;
		}else if(!toDefault){
			if(s){ // on driving mode
				// An on-foot soldier gets a locked cursor; driving confines it to the window in
				// builds, leaves it free in the editor, and shows the reticle with its hotspot at
				// the centre, such as (32,32) for a 64-pixel texture.
				if( s.client && s.client.soldier && !s.client.isInCar){ //soldier mode
					Cursor.lockState = CursorLockMode.Locked;
				}else{ // driving mode
					if(Application.isEditor){
						Cursor.lockState = CursorLockMode.None;	
					}else{
						Cursor.lockState = CursorLockMode.Confined;	
					}
					Texture2D reticleTex = GameData.s.preferredReticle.texture;
					Cursor.SetCursor ( reticleTex, Vector2.one*reticleTex.width/2, CursorMode.Auto );
				}
			}
		}else{
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
			Cursor.lockState = CursorLockMode.None;
		}

		if( CanvasGame.s && CanvasGame.s.centeredReticle ){
			CanvasGame.s.centeredReticle.SetActive( Cursor.lockState == CursorLockMode.Locked ); 
		}

		// Visibility is decided here from the lock state, after any branch above has set it: a
		// locked cursor is hidden, otherwise it is shown.
		Cursor.visible = !( Cursor.lockState == CursorLockMode.Locked );

		if(InputManager.s){
			// A visible cursor makes InputManager treat input as keyboard, and a hidden one as
			// gamepad.
			InputManager.s.curDevice = ( Cursor.visible ? InputManager.Device.Keyboard : InputManager.Device.Gamepad );
		}

	}


}

}
