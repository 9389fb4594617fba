/*
 * Runs a networked match scene on top of Photon PUN. On start it either sets up a single-player or
 * editor-test session or starts a coroutine that creates or joins the chosen room; once in the
 * room it picks a team and spawns the local player. Player and room custom properties (team, XP,
 * kills, flags, time left, game state, flag owners) are the shared state: the master client writes
 * the round clock into the room every second and the other clients read it. Disconnects, lost
 * focus and inactivity all lead into LeaveRoom, and a round's end passes through sortThePlayerList
 * and showResults into the next round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;
using Photon;
using UnityEngine.Events;
using Zalritor.QA;


namespace Zalritor {
	/// <summary>
	/// A single instance is reached through the static s, which Awake sets. Subclasses can override
	/// the virtual start, spawn and results steps and the empty hooks.
	/// </summary>
	public class GameManager:PunBehaviour {
		/// <summary>
		/// Read fresh from the active scene on each access. connectToRoom stores it as the room's
		/// levelName and uses it to look up the map's net version, and doStart will not connect
		/// while it reads "Lobby".
		/// </summary>
		public string sceneName {
			get { return SceneManager.GetActiveScene().name; }
		}

		public bool isRecording = false;
		public Transform spawnsParent;
		public Terrain spawnTerrain;
		public GameObject[] mapManagers;
		public TeamName singlePlayerTeam = TeamName.Red;
		public GameObject playerPrefab;
		public bool assignEntityChoiceByTeamChoice = false;
		/// <summary>
		/// Invoked at the end of startGame, which returns early for any play mode other than Arena,
		/// so listeners fire only in Arena.
		/// </summary>
		public UnityEvent OnGameStarted = new();

		[Space(10)][SerializeField] AudioClip sndCountGetReady = null;
		[SerializeField] float sndCountGetReadyVol = 0.2f;
		/// <summary>
		/// With the value "Kill", informXPEarned shows the bare "+Nxp" text; any other type is
		/// prefixed to it.
		/// </summary>
		string curInformType="Kill";
		internal Game g;
		public static GameManager s;
		
		
		
		
		/// <summary>
		/// Set by LeaveRoom and not cleared in this class. It blocks repeated LeaveRoom calls and
		/// makes a late OnJoinedRoom leave again instead of starting the game.
		/// </summary>
		[NonSerialized]public bool leavingRoom=false;
		[NonSerialized]public mgCar car;
		[NonSerialized]public BotManager botManager;
		internal GameObject photon;
		/// <summary>
		/// The local player's Photon property table, built by startClient with string values.
		/// setMyCustomProp and resetMyBattleProps write into it and resend the whole table, so they
		/// rely on startClient having run first.
		/// </summary>
		internal ExitGames.Client.Photon.Hashtable myProps;
		/// <summary>
		/// In seconds. After this much idle time the local client gets a 10-second warning
		/// countdown, and other human players are kicked at this value plus 10.
		/// </summary>
		internal float inactivityLogout = 180f;  // 3 minutes
		/// <summary>
		/// Recomputed each second by slowPhotonUpdate and compared with prevLogoutCountdown, so
		/// each countdown number is shown only once.
		/// </summary>
		internal float logoutCountdown = 10f;
		public int curInformXP=0;
		internal float prevLogoutCountdown=0f;
		public static Color clr_brightRed = new Color(1f, 0.4f, 0.4f);
		public static Color clr_brightBlue = new Color(0.4f, 0.4f, 1f);
		internal double prevRankTime = 999999;
		internal Player[] sortedPlayerList;
		/// <summary>
		/// Static, so the copy made in sortThePlayerList outlives a scene reload.
		/// </summary>
		public static string winningTeam ="";
		/// <summary>
		/// Read from room properties in startGame. While both values stay 0, the bases keep their
		/// scene positions.
		/// </summary>
		internal int basePosNum_red;
		internal int basePosNum_blue;
		/// <summary>
		/// One table per entry of sortedPlayerList, in the same order. All values are strings
		/// except isClient, which is a bool; showResults casts them back on that assumption.
		/// </summary>
		internal ExitGames.Client.Photon.Hashtable[] sortedPlayerListResults;
		[NonSerialized]public int totalEnemiesKilled=0;
		internal int totalBots=5;
		
		
		
		
		[SerializeField]public Camera cam;

		
		/// <summary>
		/// startCountdown ends a round only after this is true, so a non-master that reads zero
		/// time before the master has published a positive value does not end the round.
		/// </summary>
		[NonSerialized]public bool masterClientIsReady=false;

		/// <summary>
		/// Photon sendRate and sendRateOnSerialize count sends per second, so both RPC traffic and
		/// observed-object serialization go out 5 times a second. LeaveRoom sets
		/// SendMonoMessageTargets to null, which is why the set is recreated here when missing
		/// before this object registers for PUN's callbacks.
		/// </summary>
		protected virtual void Awake() {
			s = this;
			cam = Camera.main;

			PhotonNetwork.sendRate = 5;
			PhotonNetwork.sendRateOnSerialize = 5;

			doAwake();

			if(PhotonNetwork.SendMonoMessageTargets==null) {
				PhotonNetwork.SendMonoMessageTargets = new HashSet<GameObject>();
			}
			PhotonNetwork.SendMonoMessageTargets.Add(gameObject);
		}
		/// <summary>
		/// Caches the Game singleton used throughout as g. On play levels it pauses all audio
		/// through the global AudioListener.
		/// </summary>
		protected void doAwake() {
			g = Game.s;
			if(g.isPlayLevel) {
				AudioListener.pause=true;
			}
		}

		void Start() {
			doStart();
		}

		/// <summary>
		/// An active editor test player spawns at once on singlePlayerTeam. A bot manager in dbMode
		/// stops all further setup. Offline or single-player play levels that have a client either
		/// start bots and a round (editor test map), assign the team (Arena or Defend), or do
		/// nothing more, and none of them connect. Every other case except the Lobby scene goes on
		/// to connectToRoom.
		/// </summary>
		public virtual void doStart() {
			print("GameManager.doStart()");
			if(Game.s.editorTestPlayerObj && Game.s.editorTestPlayerObj.gameObject.GetActive()) {
				Game.s.startTestPlayer();
				startClient(singlePlayerTeam.ToString());
			}
			if(mapManagers.Length!=0) {
				// chosenMapID is 1-based: ID 2 instantiates mapManagers[1]. An ID of 0 would index
				// -1 and throw.
				Instantiate(mapManagers[ClientData.chosenMapID-1]);
			}
			botManager = BotManager.s;
			if(botManager && botManager.dbMode) {
				return;
			}
			// When the play level has no client yet, this block is skipped and setup goes on to
			// connect even when offline.
			if(g.isPlayLevel && g.client) {
				if(Game.netOff || Game.isSinglePlayer) {
					if(Game.playMode==PlayMode.Arena || Game.playMode==PlayMode.Defend) {
						if(Game.inEditorTestMapMode) {
							if(botManager) botManager.startSpawnBots();
							g.startFirstRound();
							return;
						}
						g.client.assignTeam(singlePlayerTeam, true);
					}
					return;
				}
			}
			if(sceneName=="Lobby") {
				print("We are still in lobby!  Aborting!");
				return;
			}
			SuperChat.s.startRemoveLobbyPlayer();
			StartCoroutine(connectToRoom());
		}


		bool enteredRoom=false;
		public bool isShuttingDown = false;
		void OnApplicationQuit() {
			isShuttingDown = true;
		}
		void OnEnable() {
			isShuttingDown = false;
		}


		public virtual void updateCarInfo(mgCar _car) {
		}

		public void playerKilledEnemy(Player enemyKilled) {
			totalEnemiesKilled++;
		}

		/// <summary>
		/// The first player in the room (count 0 or 1) chooses a team in the UI, with startClient
		/// as the callback. Later joiners are placed on the weaker team automatically once the
		/// room's game state is set.
		/// </summary>
		void startChooseTeam() {
			Game.s.setCursor(true);
			print("PhotonNetwork.room.PlayerCount=" + PhotonNetwork.room.PlayerCount.ToString());

			if (PhotonNetwork.room.PlayerCount <= 1) {
				CanvasGame.s.showChooseTeam(startClient);
			} else {
				StartCoroutine(startClientWhenRoomStateReady());
			}
		}

		/// Wait until the Photon room custom properties record curGameState != None before
		/// calling startClient, so we don't spawn the player into an empty world. Does NOT
		/// touch local GameState or save/stats logic. Bounded so startClient still runs
		/// (which handles the None case) if the state doesn't update promptly.
		IEnumerator startClientWhenRoomStateReady() {
			// Counted in unscaled time, so the 8-second bound still runs out when Time.timeScale
			// is 0.
			float waited = 0f;
			while (waited < 8f) {
				// If the room is left during the wait, the coroutine ends without spawning anyone.
				if(PhotonNetwork.room == null) {
					yield break;
				}
				object curState = PhotonNetwork.room.CustomProperties["curGameState"];
				// connectToRoom writes the state as an int. A missing or non-int value keeps the
				// loop waiting.
				if(curState is int && (int)curState != (int)GameState.None) {
					// Blue is used only when GetWeakerTeam scores the teams even. The name is
					// lowercased to match the "red"/"blue" comparisons used elsewhere.
					startClient(GetWeakerTeam(TeamName.Blue).ToString().ToLower());
					yield break;
				}
				waited += Time.unscaledDeltaTime;
				yield return null;
			}
			print("startClientWhenRoomStateReady: curGameState stayed None after " + (8f).ToString() + "s — proceeding so startClient can handle it.");
			startClient(GetWeakerTeam(TeamName.Blue).ToString().ToLower());
		}

		/// <summary>
		/// Returns early if a client already exists. Otherwise it publishes the player's
		/// properties, instantiates the networked prefab in multiplayer, assigns the team, places
		/// the entity, starts the car camera, and then syncs the round clock. The master sets the
		/// clock; joiners read it along with the scores and the game state.
		/// </summary>
		public virtual void startClient(string chooseTeamName) {
			if(g.hasClient) {
				print("startClient() IGNORED — local client already spawned (re-entry guard). team=" + chooseTeamName);
				return;
			}
			// && binds tighter than ||, so the car number is overridden when
			// assignEntityChoiceByTeamChoice is set, or when there is no garage and no car has
			// been chosen yet. "blue" maps to car 1 and any other team to car 2.
			if(assignEntityChoiceByTeamChoice || !GameData.s.settings.hasGarage && Game.chosenCarNum==0) {
				Game.chosenCarNum = chooseTeamName.ToLower()=="blue" ? 1 : 2;
			}
			chooseTeamName = chooseTeamName.ToLower();
			print("startClient()  chooseTeamName=" + chooseTeamName);

			// A new table replaces any earlier one. Every value is a string, which is why readers
			// such as GetWeakerTeam parse "xp" with Int32.Parse.
			myProps = new ExitGames.Client.Photon.Hashtable();
			myProps.Add("teamName", chooseTeamName);
			myProps.Add("xpEarned", "0");
			myProps.Add("killsWon", "0");
			if (GameData.s.settings.isSoccarGame) {
				myProps.Add("goalsWon", "0");
			}
			myProps.Add("flagsWon", "0");
			myProps.Add("xp", phpLogin.curXP.ToString());
			// An empty formLogin falls back to loggedWithIP. A null result is stored as an empty
			// string below.
			string login = phpLogin.formLogin.Length > 0 ? phpLogin.formLogin : phpLogin.loggedWithIP;
			myProps.Add("login", login ?? "");
			myProps.Add("nickname", phpLogin.formNickname ?? "");
			myProps.Add("upgrades", phpLogin.getUpgradesTxt());
			myProps.Add("drivingCarID", "0");
			myProps.Add("chosenCarNum", Game.chosenCarNum.ToString());
			myProps.Add("isBot", "0");
			// avatarConfig is added only when a preference name is defined.
			if(MTAvatar.prefName.Length > 0) {
				myProps.Add("avatarConfig", PlayerPrefs.GetString(MTAvatar.prefName));
			}

			if(Game.isMultiplayer) {
				PhotonNetwork.player.SetCustomProperties(myProps);
				// The start point is 20 units behind and 20 above the camera. With the camera at
				// the origin facing +Z with +Y up, the prefab appears at (0, 20, -20) before
				// initPos places the entity.
				Vector3 spawnPos = cam.transform.position - cam.transform.forward * 20f + cam.transform.up * 20f;
				PhotonNetwork.Instantiate(playerPrefab.name, spawnPos, cam.transform.rotation, 0, null);
			}

			if(CanvasGame.s) CanvasGame.s.init(null);
			g.client.assignTeam(chooseTeamName, true);

			car = g.client.drivingCar;
			// Jets are placed by their aircraft carrier instead of a spawn transform.
			if(car && car.pentityType==PentityType.Jet) {
				car.jetParams.aircraftCarrier.init(car);
			} else {
				// The spawn point copies the entity's own transform in single player and its home
				// base's spawn point in multiplayer. Race passes null.
				Transform spawnTF = new GameObject("spawnTF").transform;
				if(Game.playMode==PlayMode.Race) {
					spawnTF = null; // the race lines cars up at the start (PlayerEntity.initPos)
				} else if(Game.isSinglePlayer) {
					mgExtensions.match(spawnTF, g.client.curEntity.tf);
				} else {
					mgExtensions.match(spawnTF, g.client.curEntity.homeBase.spawnTF);
				}
				g.client.curEntity.initPos(spawnTF);
			}
			g.client.curEntity.stopFreezeMode();

			if(g.client.isInCar) {
				CanvasGame.s.carDash.SetActive(g.client.isInCar);
				PlayerEntity entity = g.client.curEntity;
				if(!entity.carCam || !entity.carCam.inited) {
					entity.carCam = entity.tf.GetComponent<CarCam>();
					entity.carCam.init();
					entity.carCam.startCam();
				}
			}

			// Run again now that the client has a team, so entities already in the scene get their
			// enemy flags relative to it.
			assignEnemiesOfLocalPlayer();
			g.startTime = Time.time;

			// Single player and Race stop here; everything below reads PhotonNetwork.room.
			if(Game.isSinglePlayer || Game.playMode==PlayMode.Race) { // the race keeps its own countdown (GameManagerRace)
				return;
			}

			ExitGames.Client.Photon.Hashtable roomProps = PhotonNetwork.room.CustomProperties;
			// The master picks the round length (the editor setting when running in the editor),
			// publishes it as curTimeLeft and starts the clock itself.
			if(PhotonNetwork.isMasterClient) {
				g.curTimeLeft = Application.isEditor ? GameData.s.settings.editorTimePerRound : GameData.s.settings.totalTimePerRound;
				g.beganTimeLeft = Application.isEditor ? GameData.s.settings.editorTimePerRound : GameData.s.settings.totalTimePerRound;
				roomProps["curTimeLeft"] = g.curTimeLeft;
				print("UPDATE Time Room Prop");
				PhotonNetwork.room.SetCustomProperties(roomProps);
				startClock();
			} else {
				// Joiners continue from the room's remaining time, or from the default round
				// length if none is stored. The double cast depends on the master writing doubles,
				// as connectToRoom (0d) and startCountdown do.
				if(roomProps["curTimeLeft"]!=null) {
					g.beganTimeLeft = (double)roomProps["curTimeLeft"];
				} else {
					g.beganTimeLeft = Application.isEditor ? GameData.s.settings.editorTimePerRound : GameData.s.settings.totalTimePerRound;
				}
				g.curTimeLeft = g.beganTimeLeft;

				// These casts depend on the host having created the score keys as ints in
				// connectToRoom. Goal keys exist only in soccar games, so they are read only then.
				g.teamBlueKills = (int)roomProps["blueKills"];
				g.teamRedKills = (int)roomProps["redKills"];
				if (GameData.s.settings.isSoccarGame) {
					g.teamBlueGoals = (int)roomProps["blueGoals"];
					g.teamRedGoals = (int)roomProps["redGoals"];
				}
				g.teamBlueFlags = (int)roomProps["blueFlags"];
				g.teamRedFlags = (int)roomProps["redFlags"];
				g.updateTeamStats();

				GameState roomState = (GameState)roomProps["curGameState"];
				print("JOING MODE: room CustomProperties: GameState: " + roomState.ToString());
				// Battle starts the local clock, None leaves the room, and any other state is
				// applied through g.setGameState. If the game is then already in Results, the
				// results list is built.
				if(roomState==GameState.Battle) {
					startClock();
				} else {
					print("curRoomMode=" + roomState.ToString());
					if(roomState==GameState.None) {
						print("WARNING ROOM MODE IS NOTHING!");
						LeaveRoom();
					} else {
						StartCoroutine(g.setGameState(roomState));
						if(g.gameState==GameState.Results) {
							sortThePlayerList();
						}
					}
				}
			}

			print("PhotonNetwork.room.PlayerCount=" + PhotonNetwork.room.PlayerCount.ToString());
			// A player alone in the room gets bots to play against.
			if(botManager && PhotonNetwork.room.PlayerCount<=1) {
				print("startClient() > PhotonNetwork.room.PlayerCount<=1 so spawnBots()");
				botManager.startSpawnBots();
			}
		}

		/// <summary>
		/// A positive score means red is ahead. Example: red has two other players at level 10
		/// (20), blue one at level 30, red kills 3 and blue 5. That gives -10/50 + 1*2 + 0 + (-2)/2
		/// = 0.8, so Blue is returned as weaker. A score of exactly 0 returns defaultTeam. The
		/// local player is not counted, since only otherPlayers are summed.
		/// </summary>
		public TeamName GetWeakerTeam(TeamName defaultTeam) {
			TeamName weakTeam = defaultTeam;
			Hashtable curRoomProps = PhotonNetwork.room.CustomProperties;

			int redFlags, blueFlags, redKills, blueKills;


			object value;
			value = curRoomProps["redFlags"];
			// Missing or non-int room values count as 0, so a fresh room is scored on its players
			// alone.
			if (value is int) redFlags = (int)value; else redFlags = 0;

			value = curRoomProps["blueFlags"];
			if (value is int) blueFlags = (int)value; else blueFlags = 0;

			value = curRoomProps["redKills"];
			if (value is int) redKills = (int)value; else redKills = 0;

			value = curRoomProps["blueKills"];
			if (value is int) blueKills = (int)value; else blueKills = 0;

			int redPlayers = 0, bluePlayers = 0;
			float redExperience = 0, blueExperience = 0;
			foreach (PhotonPlayer p in PhotonNetwork.otherPlayers) {
				// Players with no teamName, or a team other than "red" or "blue", count for
				// neither side.
				string playerTeam = (string)p.CustomProperties["teamName"];
				int playerLevel = 0;
				if (p.CustomProperties["xp"] != null) {
					playerLevel = Game.calcLevel(Int32.Parse((string)p.CustomProperties["xp"]));
				}

				if (playerTeam == "red") {
					redPlayers += 1;
					redExperience += playerLevel;
				} else if (playerTeam == "blue") {
					bluePlayers += 1;
					blueExperience += playerLevel;
				}
			}

			float diffExperience = redExperience - blueExperience;
			int diffPlayers = redPlayers - bluePlayers;
			int diffFlags = redFlags - blueFlags;
			int diffKills = redKills - blueKills;
			// Weights: 50 levels of difference equal one point, each extra player or flag is worth
			// 2, and each kill 0.5. Division is in floats throughout.
			float diffScore = diffExperience / 50 + (diffPlayers) * 2 + (diffFlags) * 2 + diffKills / 2f;

			if (diffScore != 0) weakTeam = diffScore < 0 ? TeamName.Red : TeamName.Blue;

			return weakTeam;
		}

		public override void OnConnectedToMaster() {
			Debug.Log("OnConnectedToMaster() was called by PUN. Now this client is connected and could join a room.");
			GameEventRaiser.s?.RaiseConnectedToMaster();
		}

		public override void OnJoinedLobby() {
			Debug.Log("OnJoinedLobby(). This client is connected and does get a room-list, which gets stored as PhotonNetwork.GetRoomList().");
		}

		public override void OnCreatedRoom() {
			enteredRoom = true;
			print("OnCreatedRoom() : " + PhotonNetwork.room);
		}

		/// <summary>
		/// Also called directly by connectToRoom when a room exists but this callback has not
		/// arrived; setting enteredRoom is what ends that wait loop.
		/// </summary>
		public override void OnJoinedRoom() {
			enteredRoom = true;
			print("OnJoinedRoom() : " + PhotonNetwork.room);

			// These early returns happen before attemptingRoomConnection is cleared.
			if(!this.enabled) {
				print(this + " is not enabled!");
				return;
			}
			if(Game.isSinglePlayer) {
				print("WARNING: OnJoinedRoom() > Game.isSinglePlayer="+Game.isSinglePlayer);
				return;
			}

			if(leavingRoom) {
				print("WARNING: OnJoinedRoom() : already leaving!");
				LeaveRoom();
				return;
			}

			if(Application.isEditor) print(PhotonNetwork.room.CustomProperties); 
			attemptingRoomConnection = false;
			if(g.isPlayLevel) {
				startGame();

				// Race skips team choice.
				if(Game.playMode!=PlayMode.Race) {
					startChooseTeam();
				}
				
			} else {
				print("WARNING: is NOT PlayLevel .. so Leaving Room to try again...!");
				LeaveRoom();
			}

			GameEventRaiser.s?.RaiseJoinedRoom();

			// Push the joined room's state to the browser event bus for invites.
			Room pRoom = PhotonNetwork.room;
			// isJoinable needs an open room that is not full; 7 of 8 players is joinable, 8 of 8
			// is not.
			if(pRoom != null) {
				BrowserEventManager.Instance.OnRoomJoinedForInvite.Raise(new RoomJoinedPayload {
					roomName = pRoom.name,
					isJoinable = pRoom.IsOpen && pRoom.playerCount < pRoom.maxPlayers,
				});
			}
		}

		/// <summary>
		/// Clearing enteredRoom makes the next connectToRoom wait for a fresh join callback.
		/// </summary>
		public override void OnLeftRoom() {
			enteredRoom = false;
			GameEventRaiser.s?.RaiseLeftRoom();
			BrowserEventManager.Instance.OnRoomLeftForInvite.Raise();
		}

		/// <summary>
		/// Each loss of focus stops any running watcher before starting a new one, so only one runs
		/// at a time.
		/// </summary>
		void OnApplicationFocus(bool hasFocus) {
			appHasFocus = hasFocus;

			print("OnApplicationFocus: hasFocus = " + hasFocus);
			if(!appHasFocus) {
				if (handleLostAppFocusCoroutine != null)
				{
					StopCoroutine(handleLostAppFocusCoroutine);
				}
				handleLostAppFocusCoroutine = StartCoroutine(handleLostAppFocus());
			}
		}
		Coroutine handleLostAppFocusCoroutine;
		/// <summary>
		/// Measures in Photon server time. After 120 seconds unfocused the player leaves the room,
		/// except for two hard-coded logins. Regaining focus ends the loop without leaving.
		/// </summary>
		IEnumerator handleLostAppFocus() {
			serverTimeOfLostFocus = PhotonNetwork.time;
			float lostFocusTimeout = 120f;

			while (!appHasFocus)
			{
				double secondsSinceLostAppFocus = PhotonNetwork.time - serverTimeOfLostFocus;
				if (secondsSinceLostAppFocus > lostFocusTimeout)
				{
					if(phpLogin.formLogin=="adminuser" || phpLogin.formLogin=="adminuser2") {
						print("Normally Kick for Lost Focus, ABORTing because Admin");
					} else {
						LeaveRoom();
					}
					yield break;
				}

				yield return null;
			}
		}

		private double serverTimeOfLostFocus;
		private bool appHasFocus = true;




		/// <summary>
		/// Runs only on the master. It rebuilds the comma-separated "nickname  [level]," list and
		/// the login list from every player's properties; for example, nickname P1 whose xp gives
		/// level 4 adds "P1  [4],". Both keys are lobby-visible, as listed in connectToRoom.
		/// </summary>
		[PunRPC]
		public void roomNicknames_updateForLobby() {
			if(PhotonNetwork.isMasterClient) {
				string roomNicknames = "";
				string roomLogins = "";
				for(int i=0;i<PhotonNetwork.playerList.Count();i++) {
					PhotonPlayer plyr = PhotonNetwork.playerList[i];
					if(plyr.CustomProperties["nickname"]!=null) {
						int level=0;
						if(plyr.CustomProperties["xp"]!=null) {
							 level =  Game.calcLevel(Int32.Parse((string)plyr.CustomProperties["xp"]));
						}
						roomNicknames += plyr.CustomProperties["nickname"]+"  ["+level.ToString()+"],";
					}
					if(plyr.CustomProperties["login"]!=null)    roomLogins += plyr.CustomProperties["login"]+",";
				}

				// Writes into the locally cached room table and then sends the whole table.
				PhotonNetwork.room.CustomProperties["roomNicknames"] = roomNicknames;
				PhotonNetwork.room.CustomProperties["roomLogins"] = roomLogins;
				print("UPDATE Nicknames for Lobby");
				PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
			}
		}

		string prev_flagOwner_blue = "";
		string prev_flagOwner_red = "";
		/// <summary>
		/// Only logs flag-owner changes. A key absent from props reads as an empty string, which
		/// means no owner (flag at base). Owners are compared as photon ID strings with the values
		/// kept from the previous call.
		/// </summary>
		public override void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable props) {
			if (props == null) return;

			string flagOwner_blue_pID = props["flagOwner_blue"]?.ToString() ?? "";
			string flagOwner_red_pID = props["flagOwner_red"]?.ToString() ?? "";

			// When neither owner string has changed, nothing is logged and the stored previous
			// values stay as they are.
			if(flagOwner_red_pID == prev_flagOwner_red && flagOwner_blue_pID == prev_flagOwner_blue) return;  // No change, so skip the rest of this method

			string flagOwner_blue_displayName = FlagManager.s.flagBlue.ownerPentity?.player.nickname;
			string flagOwner_red_displayName = FlagManager.s.flagRed.ownerPentity?.player.nickname;

			db.log("Flag Owners' RoomProps Updated!");
			if (flagOwner_blue_pID.Length > 0) {
				Player flagOwner_blue_Player = Game.s.getPlayerWithPhotonID(Int32.Parse(flagOwner_blue_pID));

				string blue_prevOwner_displayName = "BASE";
				if(prev_flagOwner_blue.Length > 0) blue_prevOwner_displayName = prev_flagOwner_blue;  // If the flag is not at the base, use the previously recorded owner name
				// Compares the new owner ID with the previous ID, or "BASE" when there was none.
				// The result only chooses which log line to write.
				if(flagOwner_blue_pID != blue_prevOwner_displayName) db.log("Blue Flag moving from " + blue_prevOwner_displayName + " to: " + flagOwner_blue_Player?.nickname+".  According to me the current owner was: "+flagOwner_blue_displayName);
				else db.log("Blue Flag owner " + blue_prevOwner_displayName + " has NOT changed from: " + flagOwner_blue_Player?.nickname + ".  According to me the current owner is: " + flagOwner_blue_displayName);
			}

			if (flagOwner_red_pID.Length > 0) {
				Player flagOwner_red_Player = Game.s.getPlayerWithPhotonID(Int32.Parse(flagOwner_red_pID));

				string red_prevOwner_displayName = "BASE";
				if (prev_flagOwner_red.Length > 0) red_prevOwner_displayName = prev_flagOwner_red;  // If the flag is not at the base, use the previously recorded owner name
				if(flagOwner_red_pID != red_prevOwner_displayName) db.log("Red Flag moving from " + red_prevOwner_displayName + " to: " + flagOwner_red_Player?.nickname + ".  According to me the current owner was: "+flagOwner_red_displayName);
				else db.log("Red Flag owner " + red_prevOwner_displayName + " has NOT changed from: " + flagOwner_red_Player?.nickname + ".  According to me the current owner is: " + flagOwner_red_displayName);
			}

			if(flagOwner_red_pID.Length == 0 && flagOwner_blue_pID.Length == 0) db.log("Neither Flag has an Owner Now!");

			// Stored so the next call can detect a change.
			prev_flagOwner_blue = flagOwner_blue_pID;
			prev_flagOwner_red = flagOwner_red_pID;
		}

		public void botKill(Player bot, Player playerKilled) {
		}

		/// <summary>
		/// Kill XP shows "+50xp"; other types are prefixed, as in "Flag +50xp". The text is cleared
		/// 3.5 seconds later through Invoke, which finds clearXPmsg by name.
		/// </summary>
		public void informXPEarned(int xp,string informType) {
			curInformXP=xp;
			curInformType=informType;
			string txt = "+" + curInformXP.ToString()+"xp";
			if(curInformType!="Kill") {
				txt = curInformType+" " + txt;
			}
			CanvasGame.s.tXPmsg.text = txt;
			CanvasGame.s.tXPmsg.enabled = true;
			Invoke("clearXPmsg",3.5f);
		}
		void clearXPmsg() {
			CanvasGame.s.tXPmsg.text = "";
			CanvasGame.s.tXPmsg.enabled = false;
		}

		public virtual int getMyRankPointsEarned(int rankWon) {
			return 0;
		}

		/// <summary>
		/// Sorts by earned XP in descending order. For x=100 and y=300 the result is 200, so x is
		/// placed after y. Ties return 0, and Array.Sort does not keep the original order of tied
		/// players.
		/// </summary>
		public class PlayerCompare: Comparer<Player> {
			public override int Compare(Player playerX, Player playerY) {
				int x = playerX.getXPearned();
				int y = playerY.getXPearned();

				if ((y - x) == 0) {
					int result = y - x;
					if (result == 0)
						return 0;
					else return result;
				} else return y - x;

			}
		}

		/// <summary>
		/// Remote players' battle properties are read first so their counts are current, then
		/// players are sorted and one result row is built for each. Earned XP is doubled for the
		/// winning team before xpCoef is applied: 40 earned on the winning side with xpCoef 1.5
		/// gives 80 × 1.5 = "+120". The stored total is the player's unadjusted curXP.
		/// </summary>
		public virtual void sortThePlayerList() {
			readAllPlayerBattleProps();
			sortedPlayerList = g.getAllPlayers().ToArray();
			winningTeam=g.winningTeam;
			Array.Sort(sortedPlayerList, new PlayerCompare());

			sortedPlayerListResults=new ExitGames.Client.Photon.Hashtable[sortedPlayerList.Length];
			int i=0;
			foreach(Player p in sortedPlayerList) {
				if(sortedPlayerListResults[i]==null) {
					int totalXP=p.curXP;
					int earnedXP=p.getXPearned();
					if(p.teamName==g.winningTeam) {
						earnedXP*=2;  // DOUBLE XP for WINNING TEAM!!
					}
					string nickname = p.nickname;
					string flagsWon = p.flagsWon.ToString();
					string killsWon = p.killsWon.ToString();
					string goalsWon = p.goalsWon.ToString();
					string xp = "+"+Mathf.FloorToInt(earnedXP*Game.xpCoef).ToString();
					string total = totalXP.ToString();
					string level = Game.calcLevel(totalXP).ToString();
					
					sortedPlayerListResults[i]=new ExitGames.Client.Photon.Hashtable();
					sortedPlayerListResults[i]["name"]=nickname;
					sortedPlayerListResults[i]["flags"]=flagsWon;
					sortedPlayerListResults[i]["kills"]=killsWon;
					sortedPlayerListResults[i]["goals"]=goalsWon;
					sortedPlayerListResults[i]["xp"]=xp;
					sortedPlayerListResults[i]["total"]=total;
					sortedPlayerListResults[i]["level"]=level;
					sortedPlayerListResults[i]["teamName"]=p.teamName;
					// Uses Unity's object-to-bool check, so a destroyed player is recorded as
					// false.
					sortedPlayerListResults[i]["isClient"]=p && p.isClient;
				}
				i++;
			}
		}



		/// <summary>
		/// Runs once, and only while enabled. It saves the client's XP, destroys the local player,
		/// asks the master (when this client is not the master) to refresh the lobby nickname list,
		/// and leaves the Photon room. It then clears the PUN callback targets, stops any
		/// StreamBundle, and either reloads this scene (team switch) or loads the lobby.
		/// </summary>
		public void LeaveRoom(bool doSwitchTeam = false) {
			print("gameManager.LeaveRoom()");
			if(!this.enabled) {
				return;
			}
			if(this.leavingRoom) {
				return;
			}
			leavingRoom = true;
			print("leavingRoom="+leavingRoom);

			if (g.hasClient) g.saveClientXP();

			if (PhotonNetwork.room != null) {
				if (g.client) {
					g.client.selfDestruct("Departed!"); // Removes self from photon network & scene
				}
				if (PhotonNetwork.isMasterClient == false) this.photonView.RPC("roomNicknames_updateForLobby", PhotonTargets.MasterClient);
				
				PhotonNetwork.LeaveRoom();
			}

			PhotonNetwork.SendMonoMessageTargets = null;
			print("RESETING SendMonoMessageTargets to NULL");

			if(GameObject.Find("StreamBundle")) GameObject.Find("StreamBundle").GetComponent<StreamBundle>().kill();

			if (doSwitchTeam)
				StartCoroutine(switchTeam());
			else
				StartCoroutine(gotoLobby());
		}

		/// <summary>
		/// Waits for the XP save and for the room exit to finish, then reloads the current scene by
		/// build index so a new GameManager starts over.
		/// </summary>
		IEnumerator switchTeam() {
			print("savingData...");
			while(g.savingData) yield return null;
			print("leaving room..");
			while(PhotonNetwork.inRoom) yield return null;

			print("Switch Team!");
			SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
		}
		/// <summary>
		/// Waits only for the save; it does not wait for the room exit.
		/// </summary>
		IEnumerator gotoLobby() {
			print("savingData...");
			while(g.savingData) yield return null;
			print("Loading Lobby..");
			SceneManager.LoadScene("Lobby");
		}

		/// <summary>
		/// Clears the targets here as well, since LeaveRoom returns before doing so when already
		/// leaving or disabled.
		/// </summary>
		public override void OnDisconnectedFromPhoton() {
			print("OnDisconnectedFromPhoton");
			LeaveRoom();
			PhotonNetwork.SendMonoMessageTargets = null;
			print("RESETING SendMonoMessageTargets to NULL");
			GameEventRaiser.s?.RaiseDisconnected();
		}

		/// <summary>
		/// The stored cause is kept by slowPhotonUpdate, which writes its own text only when the
		/// cause is empty.
		/// </summary>
		public override void OnFailedToConnectToPhoton(DisconnectCause cause) {
			phpLogin.disconnectCause = "FailedToConnect: " + cause;
			print("OnFailedToConnectToPhoton: " + cause);
		}

		public override void OnConnectionFail(DisconnectCause cause) {
			phpLogin.disconnectCause = "ConnectionFail: " + cause;
			print("OnConnectionFail: " + cause);
		}

		/// <summary>
		/// The timeout is measured from the start of connectToRoom, not from each attempt.
		/// </summary>
		internal float attemptingRoomConnectionTimeout = 20;
		internal bool attemptingRoomConnection = false;
		internal float attemptingRoomConnectionSecs=0;
		/// <summary>
		/// The host builds RoomOptions once. Then, once a second, the loop reconnects, creates the
		/// room or joins it until a room is set, and afterwards waits for the created or joined
		/// callback. After 20 seconds without a room it shows "Unable to connect" and leaves.
		/// </summary>
		internal IEnumerator connectToRoom() {
			attemptingRoomConnection = true;
			float startTime = Time.time;
			RoomOptions roomOptions = null;
			if(GameData.s.choices.isHost) {
				int maxPlayersPerRoom = GameData.s.settings.maxPlayersPerRoom;
				string roomNicknames="";
				string roomLogins="";

				ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
				roomProps.Add("roomNicknames", roomNicknames);
				roomProps.Add("roomLogins", roomLogins);
				roomProps.Add("levelName",sceneName);

				// Pick a roomId the lobby browser doesn't already show.
				HashSet<int> usedDisplayIds = new HashSet<int>();
				foreach (RoomInfo existing in PhotonNetwork.GetRoomList()) {
					int? coerced = Zalritor.Net.RoomIdGenerator.CoerceDisplayId(existing.CustomProperties["displayId"]);
					if (coerced.HasValue) usedDisplayIds.Add(coerced.Value);
				}
				roomProps.Add("displayId", Zalritor.Net.RoomIdGenerator.PickDisplayId(usedDisplayIds));

				roomProps.Add("minLevel", GameData.s.choices.chosenRoomMinLevel);
				roomProps.Add("maxLevel", GameData.s.choices.chosenRoomMaxLevel);

				if(GameData.s.choices.chosePrivateRoom) {
					print("MainMenu.chosenRoomIsPrivate!!!");
					roomProps.Add("netVersion", 999999);  // Change the version to prevent joining this room unless logged into game.
				} else {
					// The net version depends on whether the room has a minimum level above 0.
					int netVersion = GameData.s.getMapInfo(sceneName).GetNetVersion(GameData.s.choices.chosenRoomMinLevel > 0);
					roomProps.Add("netVersion", netVersion);
				}

				// Score keys start as ints, which startClient and GetWeakerTeam cast back.
				roomProps.Add("blueKills", 0);
				roomProps.Add("redKills", 0);
				if (GameData.s.settings.isSoccarGame) {
					roomProps.Add("blueGoals", 0);
					roomProps.Add("redGoals", 0);
				}
				roomProps.Add("blueFlags", 0);
				roomProps.Add("redFlags", 0);
				roomProps.Add("flagOwner_red", "");
				roomProps.Add("flagOwner_blue", "");
				// Stored as a double so the later (double) casts in startClient and startCountdown
				// succeed.
				roomProps.Add("curTimeLeft", 0d);
				// Starts as None; startClientWhenRoomStateReady makes joiners wait until this
				// changes.
				roomProps.Add("curGameState", (int) GameState.None);
				roomProps.Add("createdByLevel", phpLogin.curLevel);
				roomProps.Add("flagCapturesDropBothFlags", g.flagCapturesDropBothFlags);

				// ADD baseposnum for red/blue base objects below key, "baseposnum" can be 1,2, or 3.
				int basePosNum=0;
				GameObject basePos = GameObject.Find("basePos");
				if(basePos==null) basePos = GameObject.Find("BasePos");
				if(basePos) {
					// Six children make 3 groupings. Random.Range with ints excludes the maximum,
					// so the pick is 1 to 3. With no basePos object, basePosNum is 0 and Range(1,
					// 1) returns 1.
					basePosNum = basePos.transform.childCount/2;  // double count since 1 red & 1 blue per grouping .. Note transform.childCount includes all inactive children as well.
				}
				int randomBasePosNum = UnityEngine.Random.Range(1, basePosNum+1);
				// Both teams get the same position number.
				roomProps.Add("basePosNum_red", randomBasePosNum);
				roomProps.Add("basePosNum_blue", randomBasePosNum);


				int flagPosNum_red = FlagManager.s.GetFlagPosNum(TeamName.Red);
				print("Create Room FlagPosNum Red: "+ flagPosNum_red);
				int flagPosNum_blue = FlagManager.s.GetFlagPosNum(TeamName.Blue);
				print("Create Room FlagPosNum Blue: "+ flagPosNum_blue);
				roomProps.Add("flagPosNum_red", flagPosNum_red);
				roomProps.Add("flagPosNum_blue", flagPosNum_blue);


				if (GameData.s.settings.isSoccarGame) {						// SOCCAR
					roomProps.Add("SoccarBallToucher", 0);
				}

				// KEEP UPDATED THIS LIST IS WHAT IS SHARED ONTO THE LOBBY...
				List<string> roomPropertiesForLobby = new List<string>();
				roomPropertiesForLobby.Add("levelName");					// Map Level Name
				roomPropertiesForLobby.Add("displayId");					// Short per-lobby-map identifier shown to players
				roomPropertiesForLobby.Add("roomNicknames");				// People in Room.
				roomPropertiesForLobby.Add("roomLogins");					// Could not use for DONATE URL for a host because contain additional logons...?
				roomPropertiesForLobby.Add("minLevel");						// The new minimum level for this room. - Private Games Method.
				roomPropertiesForLobby.Add("maxLevel");						// The new maximum level for this room. - Private Games Method.
				roomPropertiesForLobby.Add("netVersion");					// If game data changes cars or maps; you would fx versionNumberCheck
				roomPropertiesForLobby.Add("curGameState");					// Shows "Start" or "Running" or "Finished"
				roomPropertiesForLobby.Add("createdByLevel");				// The new minimum level for this room. - Random Games Method.
				roomPropertiesForLobby.Add("timeOfDay");					// Which lighting setup was chosen?
				string[] roomPropsInLobby = roomPropertiesForLobby.ToArray ();

				roomOptions = new RoomOptions();
				roomOptions.CustomRoomProperties = roomProps;
				roomOptions.CustomRoomPropertiesForLobby = roomPropsInLobby;
				// The cast to byte means maxPlayersPerRoom must be between 0 and 255.
				roomOptions.MaxPlayers = (byte) maxPlayersPerRoom;
			}

			while (PhotonNetwork.room == null) {
				attemptingRoomConnectionSecs = Time.time - startTime;
				// Shows the detailed connection state except for states containing "lobby".
				if(!PhotonNetwork.connectionStateDetailed.ToString().ToLower().Contains("lobby")) {
					CanvasGame.s.tInfoCenter.text = PhotonNetwork.connectionStateDetailed.ToString();
				}

				if (attemptingRoomConnectionSecs > attemptingRoomConnectionTimeout) {
					CanvasGame.s.tInfoCenter.text = "Unable to connect";
					LeaveRoom();
					yield break;
				}

				// Reconnects every second until connected, appending a notice to the center text
				// each time.
				if(!PhotonNetwork.connected) {
					print("Not Connected...");
					PhotonNetwork.ConnectUsingSettings(Game.gameVersion);
					CanvasGame.s.tInfoCenter.text+="Reconnecting to Photon...";
				} else if (PhotonNetwork.room == null) {
					if (GameData.s.choices.isHost) {
						// A true result means the create request was sent, not that the room
						// exists yet. The loop breaks so the enteredRoom wait below takes over.
						bool roomCreated = PhotonNetwork.CreateRoom(GameData.s.chosenRoomName, roomOptions, TypedLobby.Default);
						print("CreateRoom result=" + roomCreated);
						if (roomCreated) {
							break;
						}
					} else {
						while (!PhotonNetwork.connectedAndReady) yield return null;
						PhotonNetwork.JoinRoom(GameData.s.chosenRoomName);
					}
				}
				yield return new WaitForSeconds(1);
			}

			while (!enteredRoom) {
				string waitingFor = GameData.s.choices.isHost ? "OnCreatedRoom" : "OnJoinedRoom";
				print("Waiting for " + waitingFor);
				print("Connection State:" + PhotonNetwork.connectionStateDetailed + "  Time:" + (Time.time - startTime));
				// If the room is set and the connection is up but no callback has arrived,
				// OnJoinedRoom is called directly. For the host this also runs the join flow.
				if (PhotonNetwork.room != null && PhotonNetwork.connectionState == ConnectionState.Connected) {
					print("Forcing OnJoinedRoom()..");
					OnJoinedRoom();
				} else {
					yield return new WaitForSeconds(1);
				}
			}
			CanvasGame.s.tInfoCenter.text = "";
		}

		public void startCountdownToNextCarRound() {
			StartCoroutine(countdownToNextCarRound());
		}

		/// <summary>
		/// Waits for a local client, freezes its car, moves the camera to it, and shows a 3-2-1
		/// countdown with a sound. It then enters Battle if not already there and unfreezes the
		/// client and every bot. countingToNextRound stays true for the whole countdown.
		/// </summary>
		System.Collections.IEnumerator countdownToNextCarRound() {
			print("countdownToNextCarRound");
			countingToNextRound = true;

			while(!g.hasClient) {
				yield return new WaitForSeconds(1);
			}
			g.client.drivingCar.startFreezeMode();
			g.carCam.moveCamToCar();

			int cCountdown=3;
			Audio.Play (sndCountGetReady, sndCountGetReadyVol);
			while(cCountdown>0) { 
				CanvasGame.s.tInfoCenter.text=cCountdown.ToString();
				yield return new WaitForSeconds(1);
				cCountdown--;
			}
			countingToNextRound = false;
			CanvasGame.s.tInfoCenter.text="";
			if(g.gameState!=GameState.Battle) {
				g.startGameState(GameState.Battle);
			}
			
			g.client.drivingCar.stopFreezeMode();

			foreach(Player b in BotManager.s.bots) {
				b.drivingCar.stopFreezeMode();
			}
		}


		/// <summary>
		/// Ignored when disabled or in single player. Otherwise it updates myProps and resends the
		/// whole table.
		/// </summary>
		public void setMyCustomProp(string propName, string propValue) {
			if(!this.enabled) {
				return;
			}
			if(Game.isSinglePlayer) {
				return;
			}
			myProps[propName] = propValue;
			PhotonNetwork.player.SetCustomProperties(myProps);
		}

		/// <summary>
		/// Only remote players are read; the local client already holds its own counts.
		/// </summary>
		public void readAllPlayerBattleProps() {
			foreach(Player ply in g.getAllPlayers()) {
				if(!ply.isClient) {
					if(ply.netPlayer) {
						ply.netPlayer.readBattleResultProps();
					}
				}
			}
		}
		public void resetAllPlayerBattleProps() {
			foreach(Player ply in g.getAllPlayers()) {
				resetMyBattleProps (ply);
			}
		}
		/// <summary>
		/// Zeroes one player's round counters. For the local client it also resets savedClientXP
		/// and publishes zeroed counters, so other clients reading battle props see the reset.
		/// </summary>
		void resetMyBattleProps(Player player) {
			player.resetXPearned();
			player.killsWon=0;
			player.flagsWon=0;
			player.goalsWon=0;
			if(player.isClient) {
				player.savedClientXP=false;
				myProps["xpEarned"]="0";
				myProps["killsWon"]="0";
				if (GameData.s.settings.isSoccarGame) {
					myProps["goalsWon"]="0";
				}
				myProps["flagsWon"]="0";
				PhotonNetwork.player.SetCustomProperties(myProps);
				print("*** resetMyProps ***");
			}
		}

		/// <summary>
		/// Sends nothing when the room already holds the same int. A missing or non-int value is
		/// always overwritten and sent.
		/// </summary>
		public void setMyRoomProp(string propName, int propValue) {
			if(PhotonNetwork.room==null) {
				return;
			}

			object value = PhotonNetwork.room.CustomProperties[propName];
			if (value is int) {
				int curValue = (int)value;
				if(curValue==propValue) {
					return;
				}
			}
			PhotonNetwork.room.CustomProperties[propName] = propValue;
			PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
		}

		public void doShowResults(string resultsMsg) {
			StartCoroutine(showResults(resultsMsg));
		}
		
		/// <summary>
		/// Tints the message by winning team and adds one row per result, ranked from 1. It then
		/// counts down waitBetweenRounds, resets the winning base's fireworks, clears the rows and
		/// starts the next round. Totals are shown in thousands: total 12345 with xpCoef 1 gives
		/// 12.345, rounded to "12k".
		/// </summary>
		public System.Collections.IEnumerator showResults(string resultsMsg) {
			if(sortedPlayerListResults==null) {
				yield return null;
			}
			ResultsScreen.s.mainPanel.SetActive(true);
			if(string.Equals(g.winningTeam,"red")) {
				ResultsScreen.s.resultsMsgTxt.color = clr_brightRed;
			} else if(string.Equals(g.winningTeam,"blue")) {
				ResultsScreen.s.resultsMsgTxt.color = clr_brightBlue;
			} else {
				ResultsScreen.s.resultsMsgTxt.color = Color.white;
			}
			ResultsScreen.s.resultsMsgTxt.text=resultsMsg;

			for(int i=0;i<sortedPlayerListResults.Length;i++) {
				string nickname = (string)sortedPlayerListResults[i]["name"];
				string flag = (string)sortedPlayerListResults[i]["flags"];
				string kills = (string)sortedPlayerListResults[i]["kills"];
				string goals = (string)sortedPlayerListResults[i]["goals"];
				string xp = (string)sortedPlayerListResults[i]["xp"];
				string total = mgExtensions.Commas(Mathf.RoundToInt(Int32.Parse((string)sortedPlayerListResults[i]["total"]) * 0.001f * Game.xpCoef)) + "k";// in thousands
				string level = (string)sortedPlayerListResults[i]["level"];
				string teamName = (string)sortedPlayerListResults[i]["teamName"];
				bool isClient = (bool)sortedPlayerListResults[i]["isClient"];
				// Flag counts are blanked outside Capture the Flag; goals are filled in only for
				// soccar games.
				if (Game.arenaMode!=ArenaMode.CaptureTheFlag) {
					flag = "";
				}
				Color objColor = teamName=="red" ? GameData.s.settings.colorTeamRed : GameData.s.settings.colorTeamBlue;

				Sprite flagSprite = null;
				GameObject go = Instantiate(ResultsScreen.s.playerResultPrefab);
				if(flagSprite!=null) go.transform.Find("Image_Flag").GetComponent<Image>().sprite = flagSprite;
				go.transform.Find("Text_Rank").GetComponent<Text>().text = (i + 1).ToString() + ".";
				go.transform.Find("Text_Rank").GetComponent<Text>().color = objColor;
				go.transform.Find("Text_Name").GetComponent<Text>().text = nickname;
				go.transform.Find("Text_Name").GetComponent<Text>().color = objColor;
				if(Game.arenaMode==ArenaMode.CaptureTheFlag) {
					go.transform.Find("Text_Flags").GetComponent<Text>().text = flag;
					go.transform.Find("Text_Flags").GetComponent<Text>().color = objColor;
				} else {
					if (GameData.s.settings.isSoccarGame) {
						go.transform.Find("Text_Goals").GetComponent<Text>().text = goals;
						go.transform.Find("Text_Goals").GetComponent<Text>().color = objColor;
					}
				}
				go.transform.Find("Text_Kills").GetComponent<Text>().text = kills;
				go.transform.Find("Text_Kills").GetComponent<Text>().color = objColor;
				// Int32.Parse accepts the leading sign, so "+120" parses to 120.
				int xpValue = Mathf.FloorToInt(System.Int32.Parse(xp));
				go.transform.Find("Text_XP").GetComponent<Text>().text = mgExtensions.Commas(xpValue);
				go.transform.Find("Text_XP").GetComponent<Text>().color = objColor;
				go.transform.Find("Text_XPTotal").GetComponent<Text>().text = total;
				go.transform.Find("Text_XPTotal").GetComponent<Text>().color = objColor;
				go.transform.Find("Text_Level").GetComponent<Text>().text = level;
				go.transform.Find("Text_Level").GetComponent<Text>().color = objColor;
				go.transform.SetParent(ResultsScreen.s.playerResultsParentTF,false);

				// The local player's own row pulses.
				if(isClient) {
					go.AddComponent<PulseImageColor>();
				}
			}
			float countdownToNextRound = GameData.s.settings.waitBetweenRounds;
			// Counts down one unit a second. A fractional setting such as 5.5 shows 5.5, 4.5, …
			// 0.5 and then stops.
			while(countdownToNextRound>0) {
				ResultsScreen.s.countdownTxt.text="Next Round In: "+countdownToNextRound.ToString()+" seconds...";
				yield return new WaitForSeconds(1f);
				countdownToNextRound--;
			}
			ResultsScreen.s.countdownTxt.text="";
			if(g.winningBase) g.winningBase.transform.Find("Fireworks").GetComponent<FinishBox>().reset();
			mgExtensions.DestroyChildren(ResultsScreen.s.playerResultsParentTF);
			ResultsScreen.s.mainPanel.SetActive(false);
			g.beginNextRound();
		}
		public virtual void finish() {
		}

		float timeOfPrevClientWonFlag;
		/// <summary>
		/// Ignored during Results, or when it comes within 5 seconds of the previous capture.
		/// Otherwise it tells other clients by RPC, counts the flag for the client's team,
		/// publishes flagsWon, and awards XP scaled by opposition size, the distance between bases
		/// and the map's settings.
		/// </summary>
		public void ClientWonFlag() {
			if(g.gameState==GameState.Results) {
				db.log("IGNORING: flagWon from client because GameState==Results");
				return;
			}
			if(Time.time-timeOfPrevClientWonFlag<5) {
				db.log("ABORTED FlagWon too fast!");
				return;
			}
			timeOfPrevClientWonFlag = Time.time;
			string flagInform = g.client.nickname+" captured the flag!";
			if(Game.isMultiplayer) {
				db.log("Client SENDING flagWon to Others..");
				g.client.netPlayer.photonView.RPC("RPCflagWon", PhotonTargets.Others, g.client.photonID, flagInform);
			}
			g.inform(flagInform, 5f);  // CHEAP WAY!  Just do it here...
			g.winningTeam = g.client.teamName;
			g.flagCaptured(g.client.curEntity);
			if (g.winningTeam=="red") {
				g.teamRedFlags++;
			} else if (g.winningTeam=="blue") {
				g.teamBlueFlags++;
			}
			g.updateTeamStats();
			setMyCustomProp("flagsWon",g.client.flagsWon.ToString());

			int numOpposingPlayers = g.getTeamEnemies(g.client).Length;
			if (BotManager.s && BotManager.s.bots != null && BotManager.s.bots.Count > 0) { // Cancels out XP reward from EnemyCount if they are just bots
				// Example: 3 enemies with 8 bots clamps to between 1 and 2, giving 2. With 1 to 3
				// bots the upper bound is 0, and Mathf.Clamp then returns 0 for any count above 0.
				numOpposingPlayers = Mathf.Clamp(numOpposingPlayers, 1, Mathf.FloorToInt(BotManager.s.bots.Count / 4f));
			}
			// With flagWinBonusCoef 10 and 2 counted opponents this gives floor(10 × 3) = 30
			// before the distance and map scaling.
			int xpWon = Mathf.FloorToInt(GameData.s.settings.flagWinBonusCoef*(numOpposingPlayers+1));  // We add 1 since they are playing, but they are not include in getTeamEnemies count!
			xpWon = Mathf.RoundToInt(xpWon * GameData.s.settings.distBetweenBasesFlagWinBonusCoef * g.distBetweenBases * GameData.s.curMapInfo.flagXPRewardCoef);
			// Slow the earning progress by this number
			xpWon = Mathf.RoundToInt(xpWon * GameData.s.settings.earnXPcoef);
			g.client.addXPearned(xpWon);
			informXPEarned(Mathf.FloorToInt(xpWon*Game.xpCoef),"Flag");
			// Clearing the damage tally means a flag capture adds no assist reward.
			g.client.damageICausedSinceCapture=0;  // So no rewards are added from assist using a flag
		}

		/// <summary>
		/// Acts only on the master, and only when the room still records this player's photon ID as
		/// the owner of that flag; the owner is then cleared.
		/// </summary>
		public void UpdateRoomPropDropFlag(Player droppingPlayer, string flagName) {
			if(droppingPlayer && PhotonNetwork.isMasterClient) {
				if ((string)PhotonNetwork.room.CustomProperties[Zalritor.Core.Keys.PhotonPropertyKeys.FlagOwner(flagName)]==droppingPlayer.photonID.ToString()) {
					db.log(flagName+" MASTERCLIENT: UpdateRoomPropDropFlag()");
					updateRoomPropFlagOwner(flagName, null);
				}
			}
		}

		/// <summary>
		/// Stores the grabber's photon ID as a string, or "" for no owner, which is what
		/// OnPhotonCustomRoomPropertiesChanged reads as the flag being at base. The whole cached
		/// room table is then sent.
		/// </summary>
		public void updateRoomPropFlagOwner (string flagName, Player grabPlayer){

			db.log("I am MASTERCLIENT: "+flagName+" updateRoomPropFlagOwner: "+(grabPlayer?.nickname));

			Flag flag = flagName=="red" ? FlagManager.s.flagRed : FlagManager.s.flagBlue;
			if (grabPlayer) {
				print("grabPlayer: " + grabPlayer.nickname + ":" + grabPlayer.photonID);
				PhotonNetwork.room.CustomProperties [Zalritor.Core.Keys.PhotonPropertyKeys.FlagOwner(flagName)] = grabPlayer.photonID.ToString();
			} else {
				PhotonNetwork.room.CustomProperties [Zalritor.Core.Keys.PhotonPropertyKeys.FlagOwner(flagName)] = "";  // otherwise it owner resets...
			}
			db.log(">>>> PhotonNetwork.room.SetCustomProperties <<<<");
			PhotonNetwork.room.SetCustomProperties (PhotonNetwork.room.CustomProperties);
		}
	

		public bool countingToNextRound { get; private set; }
		/// <summary>
		/// Called by startClient for the master, and for joiners that arrive during Battle.
		/// </summary>
		public void startClock() {
			StartCoroutine(startCountdown());
			StartCoroutine(slowPhotonUpdate());
		}
		/// <summary>
		/// Once a second while connected and in Battle, it counts down the local player's idle time
		/// and kicks other human players idle for more than inactivityLogout + 10 seconds. For
		/// example, 183.2 idle seconds gives ceil(180 + 10 - 183.2) = 7; reaching 0 leaves the
		/// room. When the connection drops in multiplayer with no room, it records a cause if none
		/// is set and leaves.
		/// </summary>
		IEnumerator slowPhotonUpdate() {
			while(PhotonNetwork.connected) {
				if(g.gameState==GameState.Battle) {
					if(PhotonNetwork.room!=null) {
						if(g.client) {
							if (Time.time - g.client.timeOfLastActivity > inactivityLogout) {
								logoutCountdown = Mathf.CeilToInt(inactivityLogout + 10 - (Time.time - g.client.timeOfLastActivity));
								// Comparing with the previous value keeps each countdown number
								// from being shown more than once.
								if(logoutCountdown!=prevLogoutCountdown) {
									if (logoutCountdown > 0) {
										g.informBottom("[INACTIVE] You will be logged out in:"+logoutCountdown.ToString(),2f);
									} else {
										LeaveRoom();
									}
									prevLogoutCountdown=logoutCountdown;
								}
							}
						}
						foreach(Player player in Game.s.getOtherHumanPlayers()) {
							if (Time.time - player.timeOfLastActivity > inactivityLogout+10f) {
								player.netPlayer.kickPlayer();
							}
						}
					} else {
						db.p("WARNING:  PhotonNetwork.room is NULL!");
					}
				}
				yield return new WaitForSeconds(1);
			}
			if(Game.isMultiplayer && PhotonNetwork.room==null) {
				print("WARNING:  PhotonNetwork.room is NULL!");
				if(phpLogin.disconnectCause.Length==0) {
					phpLogin.disconnectCause = "Lost Room Connection";
				}
				LeaveRoom();
			}
		}
		/// <summary>
		/// Waits for a client, starts the first round, then ticks once a second. The master derives
		/// time left from startTime: 600 began minus 45.3 elapsed publishes 554.7. Other clients
		/// read that value. When time runs out after the master is ready, the round ends and this
		/// coroutine stops.
		/// </summary>
		IEnumerator startCountdown() {
			while(!(Game.s.hasClient)) {
				db.p("waiting for client..");
				yield return new WaitForSeconds(0.5f);
			}

			g.startFirstRound();
			if(g.client.isInCar) {
				g.carCam.moveCamToCar();
			}
			while (PhotonNetwork.connected && PhotonNetwork.room!=null) {
				if (PhotonNetwork.isMasterClient) {
					masterClientIsReady = true;
					g.elapsedTime = Time.time - g.startTime;
					g.curTimeLeft = g.beganTimeLeft - g.elapsedTime;
					PhotonNetwork.room.CustomProperties["curTimeLeft"] = g.curTimeLeft;
					PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);

				} else {
					// A missing value is written back as 0.0 so the cast below succeeds. 0.0 does
					// not set masterClientIsReady, so it cannot end the round by itself.
					if(PhotonNetwork.room.CustomProperties["curTimeLeft"]==null) {
						print("WARNING: CustomProperties[curTimeLeft]==null !!!  (RESETING to 0.0)");
						PhotonNetwork.room.CustomProperties["curTimeLeft"]=0.0;
						PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
					}
					g.curTimeLeft = (double)PhotonNetwork.room.CustomProperties["curTimeLeft"];
					if(g.curTimeLeft>0) {
						masterClientIsReady=true;
					}
				}
				if (masterClientIsReady && g.curTimeLeft <= 0) {
					CanvasGame.s.txtClock.text = "";
					g.curTimeLeft = 0;
					g.endRound();
					masterClientIsReady = false;
					break;
				}
				if(g.curTimeLeft <= 0) {
					CanvasGame.s.txtClock.text="";
				} else {
					CanvasGame.s.txtClock.text = Game.getClockTxt((float)g.curTimeLeft,false);
				}
				g.prevTimeLeft = g.curTimeLeft;
				yield return new WaitForSeconds(1);
			}
		}
		/// <summary>
		/// Marks enemies and starts the optimizer for all play modes. In Arena only, it then reads
		/// the flag-drop option and base positions from the room and moves both bases to the named
		/// position objects; for example, basePosNum_blue 2 uses "BaseTeam-blue-pos2". Single
		/// player starts its first round here.
		/// </summary>
		public virtual void startGame() {
			print("GameManager:StartGame");

			assignEnemiesOfLocalPlayer();

			Optimizer opt = GetComponent<Optimizer>();
			if(opt) opt.StartCoroutine(opt.LateStartOptimizer());

			if(Game.playMode!=PlayMode.Arena)
				return;

			if(Game.isMultiplayer && PhotonNetwork.room.CustomProperties["flagCapturesDropBothFlags"]!=null) {
				g.flagCapturesDropBothFlags=(bool)PhotonNetwork.room.CustomProperties["flagCapturesDropBothFlags"];
			}
			
			// Base numbers are read only when the scene contains a BaseTeam-blue-pos1 object.
			if(Game.isMultiplayer && PhotonNetwork.room.CustomProperties["basePosNum_red"] != null && GameObject.Find("BaseTeam-blue-pos1") != null) {
				basePosNum_red = (int)PhotonNetwork.room.CustomProperties["basePosNum_red"];
				basePosNum_blue = (int)PhotonNetwork.room.CustomProperties["basePosNum_blue"];
			}

			if(basePosNum_red>0 || basePosNum_blue>0) {
				Base.blue.tf.position = GameObject.Find("BaseTeam-blue-pos"+basePosNum_blue).transform.position;
				Base.blue.tf.rotation = GameObject.Find("BaseTeam-blue-pos"+basePosNum_blue).transform.rotation;
				Base.red.tf.position = GameObject.Find("BaseTeam-red-pos"+basePosNum_blue).transform.position;  //NOTE when new 'pos' will match both sides, must switch to basePosNum_red for this line:
				Base.red.tf.rotation = GameObject.Find("BaseTeam-red-pos"+basePosNum_blue).transform.rotation;
			}

			if(Game.isSinglePlayer)	g.startFirstRound();

			OnGameStarted.Invoke();
		}

		/// <summary>
		/// Marks the owner Player of each PlayerEntity found in the scene as an enemy candidate,
		/// skipping the local client and entities with no player.
		/// </summary>
		void assignEnemiesOfLocalPlayer() {
			PlayerEntity[] allPlayerEntities = GameObject.FindObjectsOfType<PlayerEntity>();
			foreach (PlayerEntity pe in allPlayerEntities) {
				Player otherPlayer = pe.player;
				if(otherPlayer && otherPlayer!=g.client) {
					otherPlayer.assignIsEnemy ();
				}
			}
		}
	}
}
