/*
 * Lobby menu controller for Photon rooms. Room choices live in GameData.s through wrapper
 * properties, so this class keeps no copy. Start, only in the "Lobby" scene, calls updateGUI every
 * second, and Update also refreshes the listing when Shift is pressed or released.
 * updateRoomListing treats every existing button as stale, reuses or creates one per shown room,
 * and destroys whatever was not reused. The menuMode string, changed through setTab, picks which
 * panel shows. joinRoom and createRoom write the room choices and then load Garage or the map
 * through loadScene, which lets only one load start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Zalritor;
using Zalritor.Core.Keys;

namespace Zalritor
{
	public class MainMenu : MonoBehaviour
	{
		#region Private and Public Vars

		/// <summary>
		/// Set to this instance in Awake; each later Awake overwrites it.
		/// </summary>
		public static MainMenu s;
		/// <summary>
		/// Set in loadScene and not reset in this class, so only the first scene load from this
		/// instance starts.
		/// </summary>
		bool loadingScene = false;
		/// <summary>
		/// Last seen Shift state: Update refreshes only when it flips, and updateRoomListing reads
		/// it to offer a private room in the editor.
		/// </summary>
		private bool holdingShiftDown = false;
		/// <summary>
		/// Raw leaderboard records split on '~'. Each record is comma separated as nickname, XP,
		/// flag name.
		/// </summary>
		string[] leaders;
		/// <summary>
		/// Tab name compared against "Lobby", "Find", "Leaders", "News" and "CreateRoom".
		/// </summary>
		string menuMode = "Lobby";
		/// <summary>
		/// When empty, createRoom fills it with "Room NNNN" and keeps reusing that name for later
		/// rooms.
		/// </summary>
		string newRoomName = "";
		
		Game g;

		SplashUI splashUI;

		MapInfo chosenMap {
			get {
				return GameData.s.choices.chosenMap;
			}

			set {
				GameData.s.choices.chosenMap = value;
			}
		}

		bool roomIsHost {
			get {
				return GameData.s.choices.isHost;
			}

			set {
				GameData.s.choices.isHost = value;
			}
		}

		/// <summary>
		/// Unlike the others, this is stored on GameData.s itself rather than on its choices.
		/// </summary>
		string chosenRoomName {
			get {
				return GameData.s.chosenRoomName;
			}

			set {
				GameData.s.chosenRoomName = value;
			}
		}

		int chosenRoomMinLevel {
			get {
				return GameData.s.choices.chosenRoomMinLevel;
			}

			set{
				GameData.s.choices.chosenRoomMinLevel = value;
			}
		}

		/// <summary>
		/// -1 means no upper level limit, as both SetRoomMaxLevel and SetRoomMinLevel assume.
		/// </summary>
		int chosenRoomMaxLevel {
			get {
				return GameData.s.choices.chosenRoomMaxLevel;
			}

			set {
				GameData.s.choices.chosenRoomMaxLevel = value;
			}
		}

		#endregion

		void Awake() {
			s = this;
			g = Game.s;
			menuMode = "Lobby";
			Game.s.setCursor(true);
		}

		/// <summary>
		/// Outside the Lobby scene nothing is reset or polled, and splashUI stays null until setTab
		/// fetches it.
		/// </summary>
		void Start()
		{
			if (SceneManager.GetActiveScene().name != "Lobby")
				return;

			roomIsHost = false;
			// Integer Random.Range excludes the max, giving 1000–9998.
			chosenRoomName = "Room " + UnityEngine.Random.Range(1000, 9999);
			chosenRoomMinLevel = 0;
			chosenRoomMaxLevel = -1;

			splashUI = SplashUI.s;

			InvokeRepeating("updateGUI", 0, 1);
		}

		/// <summary>
		/// Raises a too-low max to the current min and returns the stored value so the caller can
		/// show the correction. For example, min 5 and a request of 3 store 5; -1 is stored as is.
		/// </summary>
		public int SetRoomMaxLevel(int maxLevel)
		{
			if (maxLevel != -1 && chosenRoomMinLevel != -1 && maxLevel < chosenRoomMinLevel)
				maxLevel = chosenRoomMinLevel;
			chosenRoomMaxLevel = maxLevel;
			return chosenRoomMaxLevel;
		}

		/// <summary>
		/// Lowers a too-high min to the current max unless max is -1. For example, max 10 and a
		/// request of 15 store 10.
		/// </summary>
		public int SetRoomMinLevel(int minLevel)
		{
			if (chosenRoomMaxLevel != -1 && minLevel > chosenRoomMaxLevel)
				minLevel = chosenRoomMaxLevel;
			chosenRoomMinLevel = minLevel;
			return chosenRoomMinLevel;
		}

        /// <summary>
        /// Refreshes the room list only on the frame Shift changes state, so the create button
        /// switches between its public and private forms.
        /// </summary>
        void Update() {
            if(g.isInLobby) {
                bool currHeldPrivateRoomKey = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
                if(!holdingShiftDown && currHeldPrivateRoomKey) {
                    holdingShiftDown = true;
                    updateRoomListing();
                }else if(!currHeldPrivateRoomKey && holdingShiftDown) {
                    holdingShiftDown = false;
                    updateRoomListing();
                }
            }
        }

        /// <summary>
        /// Counts updateGUI calls that pass the early return. The create button appears only once
        /// this exceeds 3, from the fourth call on.
        /// </summary>
        int cGUIupdate;
		public void updateGUI()
		{
			// In single-player or before login, no panel is touched.
			if (Game.isSinglePlayer || !phpLogin.logged)
				return;

			cGUIupdate++;
			if (g.isInLobby)
			{
				splashUI.bBack.gameObject.SetActive(PhotonNetwork.connected);
			}

			//rooms
			if (g.isInLobby && (menuMode == "Lobby" || menuMode=="Find"))
			{
				if (!splashUI.panel_RoomListing.activeInHierarchy)
					splashUI.panel_RoomListing.SetActive(true);
				updateRoomListing();
			}else if(splashUI.panel_RoomListing.activeInHierarchy)
            {
				splashUI.panel_RoomListing.SetActive(false);
			}

			//leaders
			if (g.isInLobby && menuMode == "Leaders"){
				if (!splashUI.panel_leaders.activeInHierarchy)
					splashUI.panel_leaders.SetActive(true);
			}else if (splashUI.panel_leaders.activeInHierarchy)
				splashUI.panel_leaders.SetActive(false);
			
			//news
			if (g.isInLobby && menuMode == "News"){
				if (!splashUI.panel_news.activeInHierarchy)
					splashUI.panel_news.SetActive(true);
			}else if (splashUI.panel_news.activeInHierarchy)
				splashUI.panel_news.SetActive(false);

			if (g.isInLobby)
			{
				splashUI.playersRoomsTxt.text = "";
			}

		}
		/// <summary>
		/// Destroys the old rows first so that repeated fetches do not stack duplicates.
		/// </summary>
		void updateLeadersPanel()
		{
			//clear all children
			mgExtensions.DestroyChildren(splashUI.leaderBtnsParentTF);

			//create all buttons
			if (leaders == null || leaders.Length == 0)
				return;

			int curRank = 0;
			foreach (string leaderStr in leaders)
			{
				// Rank is incremented before the field check, so ranks run from 1 and at most 199
				// records are processed.
				if (++curRank>199)
					break;
				// Drops records without a comma, such as an empty piece after a trailing '~'.
				if (leaderStr.Split(","[0]).Length <= 1)
					continue;
				string flagName = leaderStr.Split(","[0])[2];
				string nickName = leaderStr.Split(","[0])[0];

				Sprite flagSprite = GameData.s.GetFlagSprite(flagName);

				GameObject curLeaderBtnObj = GameObject.Instantiate(splashUI.leaderBtnPrefab);
				if (flagSprite != null)
					curLeaderBtnObj.transform.Find("Image_Flag").GetComponent<Image>().sprite = flagSprite;
				curLeaderBtnObj.transform.Find("Text_Rank").GetComponent<Text>().text = "" + curRank;
				curLeaderBtnObj.transform.Find("Text_Name").GetComponent<Text>().text = nickName;
				// Displayed XP is scaled by Game.xpCoef and floored, while the level below uses
				// the raw XP. With a coefficient of 0.5, raw 1001 shows 500.
				int xpCoeffedFromXML = (int)Mathf.Floor(Game.xpCoef * int.Parse(leaderStr.Split(","[0])[1]));
				curLeaderBtnObj.transform.Find("Text_XP").GetComponent<Text>().text = mgExtensions.Commas(xpCoeffedFromXML);
				curLeaderBtnObj.transform.Find("Text_Level").GetComponent<Text>().text = "" + Game.calcLevel(int.Parse(leaderStr.Split(","[0])[1]));
				curLeaderBtnObj.transform.SetParent(splashUI.leaderBtnsParentTF, false);
			}
		}
		/// <summary>
		/// Rebuild pass: every child button starts out stale, each GetRoomBtn call removes the
		/// button it returns from that list, and cleanRoomBtns destroys the rest. Rooms that left
		/// the list lose their buttons while the others keep theirs.
		/// </summary>
		void updateRoomListing()
		{
            int actualTotalRooms = PhotonNetwork.GetRoomList().Length;
			int totalRoomsOnCurrentVersion = 0;
			showTotalPlayers = 0;
			roomBtnsNotAccountedFor = splashUI.roomBtnsParentTF.gameObject.GetAllChildren();

			RoomInfo[] roomDataList = PhotonNetwork.GetRoomList();
            // Sorted by player count, most players first.
            Array.Sort(roomDataList, new RoomCompare());

            List<RoomBtnData> foundRooms = new List<RoomBtnData>();
            //Display uniqueness (Roomname parenthetical numbering) relies on these
            Dictionary<int, int> displayIdCounts = new Dictionary<int, int>();
            Dictionary<int, int> displayIdOccurrences;
            foreach (RoomInfo ri in roomDataList) {
                int? displayId = Zalritor.Net.RoomIdGenerator.CoerceDisplayId(ri.CustomProperties["displayId"]);
                if (displayId.HasValue) {
                    int curDisplayIdCount;
                    displayIdCounts.TryGetValue(displayId.Value, out curDisplayIdCount);
                    displayIdCounts[displayId.Value] = curDisplayIdCount + 1;
                }
            }
            displayIdOccurrences = new Dictionary<int, int>();
            //GO THROUGH EACH FOUND ROOM... to enable if currently active room is -joinable-
            foreach (RoomInfo thisRoomData in roomDataList) {
				// Counts players in every listed room, including rooms filtered out below.
				showTotalPlayers += thisRoomData.PlayerCount;

				string roomName = thisRoomData.Name;
				string displayName;
                {
                    int? displayId = Zalritor.Net.RoomIdGenerator.CoerceDisplayId(thisRoomData.CustomProperties["displayId"]);
                    displayName = displayId.HasValue ? displayId.Value.ToString() : roomName;
                    if (displayId.HasValue && displayIdCounts[displayId.Value] > 1) {
                        int curDisplayIdOccurrence;
                        displayIdOccurrences.TryGetValue(displayId.Value, out curDisplayIdOccurrence);
                        displayIdOccurrences[displayId.Value] = ++curDisplayIdOccurrence;
                        displayName += " (" + curDisplayIdOccurrence + ")";
                    }
                }
				// Skips rooms whose countdown, truncated to int, is below 11. 10.7 gives 10 and is
				// skipped, 11.2 is kept, and a missing value is never skipped.
				if (thisRoomData.CustomProperties["countdownToRace"]!=null && (int)Convert.ToDouble(thisRoomData.CustomProperties["countdownToRace"])<11){
					continue;
				}
				string roomMapName = (string)thisRoomData.CustomProperties["levelName"];
				//if roomMapName is an acceptable map
				if (GameData.s.hasMap(roomMapName))
				{
					int thisRoomNetVersion = 0;
					if (thisRoomData.CustomProperties["netVersion"] != null) 
                        thisRoomNetVersion = (int)thisRoomData.CustomProperties["netVersion"];
                    else
                        thisRoomNetVersion = 0; //first day online, 1-24, some rooms were made w/o net versions, this prevents them from causing an error
					
					// A level requirement counts only when minLevel is present and positive.
					bool thisRoomHasMinLevelReq = (thisRoomData.CustomProperties["minLevel"] != null
						&& (int)thisRoomData.CustomProperties["minLevel"] > 0);
					// The room stays only if its net version equals the local map's and its game
					// state is not idle.
					int versionCheckout = GameData.s.getMapInfo(roomMapName).GetNetVersion(thisRoomHasMinLevelReq);
					//if the map is the same version of our game, and it's not idle
					if (
						thisRoomNetVersion == versionCheckout &&
						(GameState)thisRoomData.CustomProperties["curGameState"] != GameState.idle
						)
					{

						//build room level requirement string
						int thisRoomMinLevel = 0;
						if (thisRoomData.CustomProperties["minLevel"] != null)
							thisRoomMinLevel = (int)thisRoomData.CustomProperties["minLevel"];
						// Min 5 with max 20 gives "Min:5 Max:20"; min 0 with max -1 gives "".
						string levelReqStr = (thisRoomMinLevel == 0) ? "" : $"Min:{thisRoomMinLevel} ";
						int thisRoomMaxLevel = -1;
						if (thisRoomData.CustomProperties["maxLevel"] != null)
							thisRoomMaxLevel = (int)thisRoomData.CustomProperties["maxLevel"];
						levelReqStr += (thisRoomMaxLevel == -1) ? "" : $"Max:{thisRoomMaxLevel}";

						bool thisRoomTreesEnabled = true;

						totalRoomsOnCurrentVersion++;
						actualTotalRooms++;

						// Find mode adds one entry per non-empty nickname, stopping after the
						// room's PlayerCount. "a,,b,c" with 2 players yields a and b.
						if (menuMode == "Find") {
							string roomNicknames = thisRoomData.CustomProperties["roomNicknames"] as string;
							if (roomNicknames != null) {
								string[] listOfNicknames = roomNicknames.Split(",".ToCharArray());
								int curPlayersFound = 0;
								int totalPlayersInRoom = thisRoomData.PlayerCount;
								if (totalPlayersInRoom > 0) {
									foreach (string nickname in listOfNicknames) {
										if (nickname == "")
											continue;
										if (curPlayersFound >= totalPlayersInRoom)
											break;
										foundRooms.Add(new RoomBtnData(thisRoomData, displayName, roomMapName, thisRoomMinLevel, thisRoomMaxLevel, levelReqStr, nickname, thisRoomTreesEnabled));
										curPlayersFound++;
									}
								}
							}
						} else {
							//GET single ROOM BUTTON
							Button curRoomBtn = GetRoomBtn(displayName, roomMapName, levelReqStr).GetComponent<Button>();
							// Buttons are reused across ticks, so old listeners are removed first;
							// otherwise each tick would add another join call.
							curRoomBtn.onClick.RemoveAllListeners();
							Text playersTxt = curRoomBtn.transform.Find("Text_Players").GetComponent<Text>();
							// The level lock is checked before capacity. Shown capacity is
							// MaxPlayers - 2: with 12 it reads "7 / 10" and becomes [FULL] at 10.
							if (phpLogin.curLevel < thisRoomMinLevel)
							{
								playersTxt.text = "[LOCKED]";
								curRoomBtn.interactable = false;
							}
							else if (thisRoomData.PlayerCount >= (thisRoomData.MaxPlayers - 2))
							{
								playersTxt.text = "[FULL]";
								curRoomBtn.interactable = false;
							}
							else
							{
								playersTxt.text = thisRoomData.PlayerCount + " / " + (thisRoomData.MaxPlayers - 2);
								curRoomBtn.interactable = true;
								// roomName and the other captured values are declared inside the
								// loop body, so each button's delegate keeps its own room's
								// values.
								curRoomBtn.onClick.AddListener(delegate{ joinRoom(roomName, roomMapName, thisRoomMinLevel, thisRoomMaxLevel, thisRoomTreesEnabled);});
							}
						}
					}
				}
			}
			// Counts only rooms that passed the version and state checks.
			showTotalRooms = totalRoomsOnCurrentVersion;
			
			//create generic buttons
			if(menuMode=="Lobby" && cGUIupdate > 3) {
                GameObject createBtn;
                // The private variant appears only in the editor while Shift is held, and
                // chosePrivateRoom is rewritten to match whichever button is shown.
                if (Application.isEditor && holdingShiftDown) {
                    GameData.s.choices.chosePrivateRoom = true;
                    createBtn = GetRoomBtn("[ CREATE PRIVATE ]", "", "");
                } else {
                    GameData.s.choices.chosePrivateRoom = false;
                    createBtn = GetRoomBtn("[ CREATE NEW ]", "", "");
                }
                // Keeps the create button after all room buttons.
                createBtn.transform.SetAsLastSibling();
                createBtn.transform.Find("Text_Players").GetComponent<Text>().text = "";
                createBtn.GetComponent<Button>().onClick.RemoveAllListeners(); createBtn.GetComponent<Button>().onClick.AddListener(delegate { setTab("CreateRoom"); });
            }
			if (menuMode == "Find" && foundRooms.Count > 0) {
                RoomBtnData[] foundRoomsArr = foundRooms.ToArray(); //list.ToArray() solves uncertainty, for Array.Sorted()
                Array.Sort(foundRoomsArr, new RoomBtnCompare());
                foreach (RoomBtnData roomBtnData in foundRoomsArr) {
                    string levelReqStrToDisplay = (roomBtnData.levelReqStr == "-1") ? "" : roomBtnData.levelReqStr;
					// With a nickname, GetRoomBtn matches both the room text and Text_Players, so
					// one room gets a button per found player.
					Button curRoomBtn = GetRoomBtn(roomBtnData.name, roomBtnData.map,
						levelReqStrToDisplay, roomBtnData.playerNickname).GetComponent<Button>();
					curRoomBtn.onClick.RemoveAllListeners();
					Text playersTxt = curRoomBtn.transform.Find("Text_Players").GetComponent<Text>();
					Text mapTxt = curRoomBtn.transform.Find("Text_Mode").GetComponent<Text>();


					if (phpLogin.curLevel < roomBtnData.roomMinLevel) {
						playersTxt.text = "[LOCKED]";
						curRoomBtn.interactable = false;
					} else if (roomBtnData.roomInfo.PlayerCount >= (roomBtnData.roomInfo.MaxPlayers - 1)) {
						mapTxt.text = "[FULL]";
						curRoomBtn.interactable = false;
					} else {
						curRoomBtn.interactable = true;
						curRoomBtn.onClick.AddListener(() => { joinRoom(roomBtnData.roomInfo.Name, roomBtnData.map, roomBtnData.roomMinLevel, roomBtnData.roomMaxLevel, roomBtnData.treesEnabled); });
					}


				}
			}
			// Must come after every GetRoomBtn call, or buttons still in use would be destroyed.
			cleanRoomBtns();
		}

		List<GameObject> roomBtnsNotAccountedFor;
		void cleanRoomBtns()
		{
			foreach (GameObject notAccountedForRoomBtn in roomBtnsNotAccountedFor)
			{
				Destroy(notAccountedForRoomBtn);
			}
		}
		/// <summary>
		/// Marks a button as still in use so cleanRoomBtns keeps it.
		/// </summary>
		GameObject accountRoomBtn(GameObject roomBtnObj)
		{
			if (roomBtnsNotAccountedFor.Contains(roomBtnObj))
				roomBtnsNotAccountedFor.Remove(roomBtnObj);
			return roomBtnObj;
		}

		/// <summary>
		/// Reuses the first child whose Text_Room matches. With no playerName, the room text alone
		/// is enough; otherwise Text_Players must match too. A new button gets a
		/// PointerEventsController if the prefab lacks one.
		/// </summary>
		GameObject GetRoomBtn(string roomName, string mapName, string levelReqStr, string playerName = "")
		{
			//reuse an existing button for this room (and player) if there is one
			foreach (Transform existingBtnTF in splashUI.roomBtnsParentTF)
			{
				if (existingBtnTF.Find("Text_Room").GetComponent<Text>().text != roomName)
					continue;
				if (playerName.Length == 0)
					return accountRoomBtn(existingBtnTF.gameObject);
				if (existingBtnTF.Find("Text_Players").GetComponent<Text>().text == playerName)
					return accountRoomBtn(existingBtnTF.gameObject);
			}

			GameObject newRoomBtnObj = GameObject.Instantiate(splashUI.roomBtnPrefab);
			newRoomBtnObj.transform.Find("Text_Room").GetComponent<Text>().text = roomName;
			if (playerName.Length > 0)
				newRoomBtnObj.transform.Find("Text_Players").GetComponent<Text>().text = playerName;
			newRoomBtnObj.transform.Find("Text_Map").GetComponent<Text>().text = mapName;
			newRoomBtnObj.transform.Find("Text_Mode").GetComponent<Text>().text = levelReqStr;
			newRoomBtnObj.transform.SetParent(splashUI.roomBtnsParentTF, false);
			if (newRoomBtnObj.GetComponent<PointerEventsController>() == null)
				newRoomBtnObj.AddComponent<PointerEventsController>();
			return accountRoomBtn(newRoomBtnObj);
		}


		/// <summary>
		/// One found player in a room for Find mode. roomInfo is kept so that capacity and Name are
		/// read when buttons are built and clicked.
		/// </summary>
		struct RoomBtnData
		{
			public RoomInfo roomInfo;
			public string name;
			public string map;
			public int roomMinLevel;
			public int roomMaxLevel;
			public string levelReqStr;
			public string playerNickname;
			public bool treesEnabled;

			public RoomBtnData(RoomInfo roomInfo, string name, string map, int roomMinLevel, int roomMaxLevel,
				string levelReqStr, string playerNickname, bool treesEnabled)
			{
				this.roomInfo = roomInfo;
				this.name = name;
				this.map = map;
				this.roomMinLevel = roomMinLevel;
				this.levelReqStr = levelReqStr;
				this.roomMaxLevel = roomMaxLevel;
				this.playerNickname = playerNickname;
				this.treesEnabled = treesEnabled;
			}
		}
		/// <summary>
		/// Orders by descending player count. X with 3 and Y with 5 give 2, so Y sorts first.
		/// </summary>
		private class RoomCompare : Comparer<RoomInfo>
		{
            public override int Compare(RoomInfo roomX, RoomInfo roomY) {
                int playersX = roomX.PlayerCount;
                return roomY.PlayerCount - playersX;
            }
        }
        private class RoomBtnCompare : Comparer<RoomBtnData> {

			/// <summary>
			/// Reads the integer between the last '[' and the last ']', so "Ann [12]" gives 12; a
			/// name with no '[' gives 0.
			/// </summary>
			private int parseLevelFromName(string name)
			{
				if (!name.Contains("["))
					return 0; //error: no level set for this nickname or player

				int levelStrStart = name.LastIndexOf("[") + 1;
				int levelStrEnd = name.LastIndexOf("]");
				return int.Parse(name.Substring(levelStrStart, levelStrEnd - levelStrStart));
			}

			/// <summary>
			/// Highest parsed level first.
			/// </summary>
			public override int Compare(RoomBtnData roomA, RoomBtnData roomB)
			{
				int levelA = parseLevelFromName(roomA.playerNickname);
				return parseLevelFromName(roomB.playerNickname) - levelA;
			}
		}

		/// <summary>
		/// Hides the list and create panels, then reopens what the tab needs. Lobby and Find
		/// destroy all room buttons so the list rebuilds from empty. Any other name just leaves
		/// both panels hidden. The closing updateUI and updateGUI calls apply the new mode at once.
		/// </summary>
		public void setTab(string newTab)
		{
			menuMode = newTab;
			if (!splashUI)
				splashUI = SplashUI.s;
			splashUI.panel_RoomListing.SetActive(false);
			splashUI.panel_createRoom.SetActive(false);
			switch (newTab)
			{
				case "CreateRoom":
					prevCreateRoomTime = Time.time;
					// With a single map, the picker is skipped and the room is created on map 0.
					if (GameData.s.settings.maps.Length == 1)
						createRoom(0);
					else
						splashUI.panel_createRoom.SetActive(true);
					break;

				case "Lobby":
					splashUI.panel_RoomListing.SetActive(true);
					mgExtensions.DestroyChildren(splashUI.roomBtnsParentTF);
					break;

				case "Find":
					mgExtensions.DestroyChildren(splashUI.roomBtnsParentTF);
					break;

				case "Leaders":
					StartCoroutine(ShowLeaders());
					break;

				case "News":
					StartCoroutine(ShowNews());
					break;
			}
			splashUI.updateUI();
			updateGUI();
		}

		/// <summary>
		/// Takes the first room that has space and a nonzero countdownToRace; a missing value
		/// converts to 0, so such rooms are passed over. With no match, this client becomes host.
		/// </summary>
		private void getRaceRoom()
		{
			RoomInfo found = null;
			if (PhotonNetwork.GetRoomList().Length == 0)
			{
				print("..no races available..");
				roomIsHost = true;
			}
			else
			{
				//GO THROUGH EACH FOUND ROOM... to enable if currently active room is -joinable-
				foreach (RoomInfo thisRoomData in PhotonNetwork.GetRoomList())
				{
					if ((thisRoomData.PlayerCount < thisRoomData.MaxPlayers)
							&& (Convert.ToDouble(thisRoomData.CustomProperties["countdownToRace"]) != 0)
							)
					{
						found = thisRoomData;
						chooseMap(thisRoomData.CustomProperties["levelName"] as string);
						break;
					}
				}
				if (found == null)
				{
					roomIsHost = true;
				}
				else
				{
					roomIsHost = false;
					chosenRoomName = found.Name;
				}
			}
		}

		void chooseMap(string mapName)
		{
			print ("chooseMap: " + mapName);
			chosenMap = GameData.s.getMapInfo(mapName);
		}

		/// <summary>
		/// Does nothing when alreadyLoggedIn returns true. Otherwise the room choices are written
		/// before the scene load, so the next scene reads them from GameData.s. The trees choice is
		/// saved per map as "true" or "false".
		/// </summary>
		void joinRoom(string roomName, string mapName, int roomMinLevel, int roomMaxLevel, bool treesEnabled)
		{
			if (phpLogin.s.alreadyLoggedIn())
				return;

			roomIsHost = false;
			chosenRoomName = roomName;
			chosenRoomMinLevel = roomMinLevel;
			chosenRoomMaxLevel = roomMaxLevel;
			chooseMap (mapName);

			//write prefs for this room's options
			if (chosenMap.hasTreesOption)
                PlayerPrefs.SetString(PlayerPrefsKeys.RoomOptionTreesEnabled(mapName), treesEnabled ? "true" : "false");

			phpLogin.updateXPstats();

			if (GameData.s.settings.hasGarage)
				loadScene("Garage");
			else
				loadChosenMap();
		}
		/// <summary>
		/// mapIndex indexes GameData.s.settings.maps. The room is created as host under
		/// newRoomName.
		/// </summary>
		public void createRoom(int mapIndex)
		{
			if (phpLogin.s.alreadyLoggedIn())
				return;

			SplashUI.s.panel_createRoom.SetActive(false);

			string mName = GameData.s.settings.maps[mapIndex].name;
			chooseMap (mName);

			if (newRoomName.Length == 0) {
				newRoomName = "Room " + UnityEngine.Random.Range (1000, 9999);
			}
			chosenRoomName = newRoomName;
			roomIsHost = true;

			if (GameData.s.settings.hasGarage)
				loadScene("Garage");
			else
				loadChosenMap();
		}

		public void loadChosenMap()
		{
			// When no map has been chosen, falls back to the first configured map.
			if (!chosenMap)
				chooseMap(GameData.s.settings.maps[0].name);
			Game.s.setCursor(true);
			loadScene(chosenMap.name);
		}
		/// <summary>
		/// The loadingScene guard drops repeat calls, including ones for a different scene.
		/// </summary>
		public void loadScene(string sceneName)
		{
			if (loadingScene)
				return;
			Game.s.setCursor(true);
			loadingScene = true;
			if (SplashUI.s)
			{
				if (SplashUI.s.panel_RoomListing)
					SplashUI.s.panel_RoomListing.SetActive(false);
				SplashUI.s.loadingObj.SetActive(true);
			}
			StartCoroutine(startLoadScene(sceneName));
		}
		IEnumerator startLoadScene(string sceneName)
		{
			// Waits one frame so the loading object enabled above can render before the
			// synchronous LoadScene.
			yield return null;
			SceneManager.LoadScene(sceneName);
		}


		//LEADERS
		bool wwwBusy_ShowLeaders;
		/// <summary>
		/// The busy flag drops overlapping requests. On error, leaders stays unchanged and the
		/// panel is not rebuilt; the flag is cleared in both cases.
		/// </summary>
		IEnumerator ShowLeaders()
		{
			if (wwwBusy_ShowLeaders)
				yield break;
			wwwBusy_ShowLeaders = true;
			UnityWebRequest www = UnityWebRequest.Get(phpLogin.URL_getLeaders);
			yield return www.SendWebRequest();
			if (mgExtensions.hasError(www))
			{
				print ("hasError: " + phpLogin.URL_getLeaders);
				print ("www error: " + www.error + ":" + mgExtensions.text (www));
			}
			else {
				var wwwData = mgExtensions.text(www);
				leaders = wwwData.Split("~"[0]);
				updateLeadersPanel();
			}
			www.Dispose();
			wwwBusy_ShowLeaders = false;
		}

		/// <summary>
		/// Shows a connecting message, then posts callback=getNews to callback.php and shows either
		/// the error text or the response body.
		/// </summary>
		IEnumerator ShowNews()
		{
			splashUI.newsText.text = "\n...Connecting...";
			WWWForm form = new WWWForm();
			form.AddField("callback", "getNews");
			UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath + "callback.php", form);
			yield return www.SendWebRequest();

			if (mgExtensions.hasError(www))
				splashUI.newsText.text = www.error + "\n(Sorry)\n Cannot connect at this time.\nPlease try again later.";
			else
			{
				splashUI.newsText.text = mgExtensions.text(www);
				www.Dispose();
			}
		}


		/// <summary>
		/// Set when the CreateRoom tab opens.
		/// </summary>
		public static float prevCreateRoomTime;
        /// <summary>
        /// Both totals are rewritten on each updateRoomListing pass.
        /// </summary>
        int showTotalRooms;
		int showTotalPlayers;
	}
}
