/*
 * Runs one race scene: it sets up or joins the network room, places the local car, runs a
 * countdown synchronized through a shared start time, and builds the ranked results table. Start
 * has the host create the room with its custom properties, while other clients join it by name.
 * startGame, an override of GameManager, publishes the player's properties, records
 * g.startTimeRaceCountdown and launches startRaceCountdown. That coroutine drives the Stoplight
 * and, once less than a second is left, tells the car's NetCar to start the race. finish and
 * sortThePlayerList merge each car's Photon player properties into CarInfo objects, sort them by
 * rank and fill sortedPlayerListResults.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace Zalritor {
    public class GameManagerRace : GameManager
    {
        /// <summary>
        /// Scene-wide instance, assigned in Awake after the base class's Awake has run.
        /// </summary>
        public static GameManagerRace s;

        [Space(20)]
        [Header("Race")]
        public int totalLaps = 1;
        public GameObject raceFinishObj;
        public GameObject raceStartObj;
        /// <summary>
        /// Found under the finish clone in startGame, so it stays null until startGame has run.
        /// </summary>
        FinishBox finishBox;
        /// <summary>
        /// Read every frame by the countdown loop; if it is null, the loop only logs a warning and
        /// the countdown still runs.
        /// </summary>
        public Stoplight stoplight;

        [Space(10)]
        public int numBotLookAheadPathPoints = 12; // for bot-steering

        public float baseBotSpeedCoef = 4;
        public float botSpeedSeparation = 0.2f;

        public Texture bgResultsRace;
        public Texture lobbyBtnImg;
        public int bgResultsRace_Ypos;
        [Space(10)]
        public int bgResultsRace_Xsep = 60;
        public int bgResultsRace_Xpos = 20;
        public int returnToLobbyYPos = -100;

        /// <summary>
        /// Results order from the last sortThePlayerList call; later calls merge newly found
        /// CarInfo objects into it instead of replacing it.
        /// </summary>
        CarInfo[] sortedCarInfoList;
        public GUIStyle activeStyle;

        /// <summary>
        /// Last whole second seen by the countdown. Starting very high makes the first countdown
        /// frame always count as a drop, so that value gets published.
        /// </summary>
        int raceCountdownSecondsLeft = 999999;
        /// <summary>
        /// Counts calls to getStartTF, so each call hands out the next grid slot.
        /// </summary>
        int startPosNum;
        /// <summary>
        /// Grid spacing in world units: the sideways offset of each car and half the forward
        /// distance between rows.
        /// </summary>
        public int lineUpDistSep = 15;

        Vector3 startPos;
        /// <summary>
        /// Set once the countdown falls below one second; it ends the countdown loop.
        /// </summary>
        bool raceStarted = false;
        public float botDifficultyCoef = 0.2f;

        protected override void Awake() {
            base.Awake();
            s = this;
        }

        void Start() {
            base.doStart();
            photon = GameObject.Find("Photon");
            // Only the host, or a single-player session, defines the room properties; every other
            // client joins the room named in GameData.
            if (Game.isSinglePlayer || GameData.s.choices.isHost) {
                ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
                props.Add("levelName", GameManager.s.sceneName);
                // The net version depends on whether the chosen room has a minimum level above
                // zero.
                props.Add("netVersion", GameData.s.curMapInfo.GetNetVersion(GameData.s.choices.chosenRoomMinLevel > 0));
                props.Add("kills", 0);
                props.Add("startTimeRaceCountdown", (double) 0); // start time of phase
                props.Add("curGameState", (int) GameState.Lobby);
                props.Add("countdownToRace", -1);
                props.Add("totalTimeRaceCountdown", GameData.s.settings.totalTimeRaceCountdown);

                // this is what the Lobby will see of the Room Info BEFORE entering that room
                string[] lobbyProps = new string[3];
                lobbyProps[0] = "levelName";
                lobbyProps[1] = "countdownToRace";
                lobbyProps[2] = "netVersion";

                int maxPlayersPerRoom = GameData.s.settings.maxPlayersPerRoom;

                // In single player the properties are built but no room is created.
                if (!Game.isSinglePlayer) {
                    RoomOptions roomOptions = new RoomOptions();
                    roomOptions.CustomRoomProperties = props;
                    roomOptions.CustomRoomPropertiesForLobby = lobbyProps;
                    roomOptions.MaxPlayers = (byte) maxPlayersPerRoom;

                    PhotonNetwork.CreateRoom(GameData.s.chosenRoomName, roomOptions, TypedLobby.Default);
                }
            }
            else {
                // Non-host clients join by name; the room's custom properties, including the
                // countdown start time, are read later in startGame and startRaceCountdown.
                PhotonNetwork.JoinRoom(GameData.s.chosenRoomName);
            }
        }

        public override void startGame() {
            print("GameManagerRace:StartGame()");
            startClient("red"); // the client's car, before the car info and the countdown use it

            // Every player property is stored as a string, and updateCarInfoPhotonPlayers parses
            // them back with int.Parse and double.Parse. A rank of 999 means not yet ranked.
            myProps = new ExitGames.Client.Photon.Hashtable();
            myProps.Add("xpEarned", "0");
            myProps.Add("killsWon", "0");
            myProps.Add("rankWon", "999");
            myProps.Add("rankWonElapsedTime", "0");
            myProps.Add("xp", phpLogin.curXP.ToString());
            myProps.Add("login", phpLogin.formLogin ?? "");
            myProps.Add("nickname", phpLogin.formNickname ?? "");
            myProps.Add("upgrades", phpLogin.getUpgradesTxt());
            myProps.Add("avatarConfig", PlayerPrefs.GetString(MTAvatar.prefName));

            PhotonNetwork.player.SetCustomProperties(myProps);

            // A car number whose value minus one exceeds the prefab count is reset to 1, and 0 is
            // also treated as car 1.
            if (Game.chosenCarNum -1 > GameData.s.settings.carPrefabs.Length) {
                print (">>>>>>>>>>>>>>>>>>>>>>>> WARNING :  chosenCar does not exist!");
            Game.chosenCarNum=1;
            }
            if (Game.chosenCarNum==0)Game.chosenCarNum=1;

            // The client's CarInfo is created here so that updateCarInfo and getCarByActorID can
            // find it later.
            createCarInfoFor(g.client.drivingCar);
            if (Game.isSinglePlayer) {
                g.startTimeRaceCountdown = Time.time;
            }
            else {
                // The master stamps the countdown start with server time and writes it back to the
                // room, so every client counts from the same moment.
                if (PhotonNetwork.isMasterClient) {
                    g.startTimeRaceCountdown = PhotonNetwork.time;
                    PhotonNetwork.room.CustomProperties["startTimeRaceCountdown"] = g.startTimeRaceCountdown;
                    PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
                }
                else {
                    // Other clients take the master's start time. If the room is no longer in the
                    // Countdown state, the race is taken to be under way and this client leaves.
                    g.startTimeRaceCountdown = (double) PhotonNetwork.room.CustomProperties["startTimeRaceCountdown"];
                    if ((int) PhotonNetwork.room.CustomProperties["curGameState"] != (int) GameState.Countdown) {
                        print ("PROBLEM:  Mode is NOT countdown .. assume Race Already Started - Go Back To Lobby");
                        LeaveRoom(false);
                    }
                }
            }

            // The start and finish markers both sit on the first path point, facing the way the
            // client car faces.
            GameObject raceStartClone = Instantiate(raceStartObj, g.paths.points[0].position, g.client.tf.rotation);

            GameObject raceFinishClone = Instantiate(raceFinishObj,g.paths.points[0].position, g.client.tf.rotation);
            finishBox = raceFinishClone.GetComponentInChildren<FinishBox>();
            // Free roam skips the countdown and starts the car at once.
            if (Game.chosenPhase==Game.kPhaseFreeRoam) { //if no race, just go!
                NetCar nc = g.client.drivingCar.netcar; // on the car, not the player object
                nc.startRace();
            }
            else
                StartCoroutine(startRaceCountdown());
        }

        /// <summary>
        /// Returns a new transform for the next grid slot, based on the first path point. Slots
        /// alternate left and right of the point by lineUpDistSep, and each pair sits two spacings
        /// further forward. With a spacing of 15, slot 3 is 15 left and 30 forward, and slot 6 is
        /// 15 right and 60 forward. From the seventh call on, no case matches and the transform
        /// sits on the path point itself. Each call creates a scene GameObject that this method
        /// never destroys.
        /// </summary>
        public Transform getStartTF() {
            startPosNum++;

            // create transform for lining up cars appropriately
            Transform startTF = new GameObject("startPos " +startPosNum.ToString()).transform;
            startTF.position = Paths.s.points[0].position;
            startTF.rotation = Paths.s.points[0].rotation;
            Vector3 newPos = startTF.position;
            switch (startPosNum) {
            case 1:
                newPos -= startTF.right * lineUpDistSep;
                break;

            case 2:
                newPos += startTF.right * lineUpDistSep;
                break;

            case 3:
                newPos -= startTF.right * lineUpDistSep;
                newPos += startTF.forward * lineUpDistSep * 2;
                break;

            case 4:
                newPos += startTF.right * lineUpDistSep;
                newPos += startTF.forward * lineUpDistSep * 2;
                break;

            case 5:
                newPos -= startTF.right * lineUpDistSep;
                newPos += startTF.forward * lineUpDistSep * 4;
                break;

            case 6:
                newPos += startTF.right * lineUpDistSep;
                newPos += startTF.forward * lineUpDistSep * 4;
                break;
            }
            startTF.position = newPos;
            return startTF;
        }

        /// <summary>
        /// The results are rebuilt even when finishBox has not been set yet.
        /// </summary>
        public override void finish() {
            if (finishBox) {
                finishBox.finish();
            }
            sortThePlayerList();
        }

        /// <summary>
        /// Coroutine that freezes the client car, fades to the Countdown state, then counts down
        /// against the shared start time. A solo session, meaning single player or at most one
        /// player online, uses a fixed 6 seconds instead of the configured total.
        /// </summary>
        IEnumerator startRaceCountdown() {
            g.client.drivingCar.startFreezeMode();
            g.carCam.startCam();

            float totalTimeRaceCountdown = GameData.s.settings.totalTimeRaceCountdown; // total countdown time
            if (Game.isSinglePlayer || PhotonNetwork.countOfPlayers <= 1)
                totalTimeRaceCountdown = 6;

            // fade to black
            StartCoroutine(g.setGameState(GameState.Countdown));

            // wait until master triggers race countdown
            while (g.startTimeRaceCountdown == 0) {
                // Single player takes local Time.time, waits 0.1 s once, then leaves through the
                // loop condition as soon as the stored time is nonzero.
                if (Game.isSinglePlayer) {
                    g.startTimeRaceCountdown = Time.time;
                }
                else {
                    if (PhotonNetwork.isMasterClient) {
                        g.startTimeRaceCountdown = PhotonNetwork.time;
                        // PhotonNetwork.time can read zero, so the master publishes only a
                        // positive value and otherwise retries after 0.1 s.
                        if (g.startTimeRaceCountdown > 0) {
                            print ("__NEW startTime:" +g.startTimeRaceCountdown);
                            PhotonNetwork.room.CustomProperties["startTimeRaceCountdown"] = g.startTimeRaceCountdown;
                            PhotonNetwork.room.SetCustomProperties(PhotonNetwork.room.CustomProperties);
                        }
                    }
                    else {
                        if (PhotonNetwork.room != null)
                            g.startTimeRaceCountdown = (double) PhotonNetwork.room.CustomProperties["startTimeRaceCountdown"];
                        else //hackish - for the hackish Lobby stuff in Start()
                            g.startTimeRaceCountdown = 0;
                    }
                }

                // In multiplayer, any positive start time ends the wait at once, without the 0.1 s
                // delay.
                if (!Game.isSinglePlayer && g.startTimeRaceCountdown > 0)
                    break;

                yield return new WaitForSeconds(0.1f);
            }

            // Runs about every 10 ms until the race starts or, in multiplayer, until the
            // connection drops.
            while (!raceStarted && (Game.isSinglePlayer ||  PhotonNetwork.connected))  {
                //called each frame
                if (Game.isSinglePlayer) {
                    g.elapsedTime = Time.time - g.startTimeRaceCountdown;
                }
                else {
                    g.elapsedTime = PhotonNetwork.time - g.startTimeRaceCountdown;
                }

                // set the clock
                g.curTimeLeft = totalTimeRaceCountdown - g.elapsedTime;
                // Whole seconds left, rounded down: 4.7 s left gives 4.
                int curN = Mathf.FloorToInt((float)g.curTimeLeft);
                // The room property is written only when the whole-second value drops, so the
                // master sends about one countdownToRace update per second, and that key is
                // visible in the lobby.
                if (curN < raceCountdownSecondsLeft) {
                    raceCountdownSecondsLeft = curN;
                    if (Game.isMultiplayer &&  PhotonNetwork.isMasterClient)
                        setMyRoomProp("countdownToRace", raceCountdownSecondsLeft);
                }

                // let stoplight handle the count down
                if (stoplight != null) {
                    // The flag girl starts at 6 seconds left and the lights at 3, and each flag
                    // prevents a second start. With the solo 6-second total, the flag girl starts
                    // on the first frame.
                    if (!stoplight.isFlagGirlActive && g.curTimeLeft <= 6) {
                        stoplight.startFlagGirl();
                    }
                    if (!stoplight.isActive && g.curTimeLeft <= 3) {
                        StartCoroutine(stoplight.startCountdown());
                    }
                }
                else
                    print ("WARNING! stoplight is null!");

                // Below one second the race starts; for example, with a 6 s total and 5.2 s
                // elapsed, 0.8 s is left.
                if (g.curTimeLeft < 1) {
                    print ("----------------------------------------------------");
                    print ("Start Race!");
                    raceStarted = true;
                    // Only single player, the master, or a client more than one second past zero
                    // (curTimeLeft below -1) calls startRace on its own car from here.
                    if (Game.isSinglePlayer || PhotonNetwork.isMasterClient || g.curTimeLeft < -1) {
                        NetCar nc = g.client.drivingCar.netcar; // on the car, not the player object
                        nc.startRace();
                    }

                    // Once the race starts, the clock text is cleared and curTimeLeft is reset to
                    // 0.
                    CanvasGame.s.txtClock.text = "";
                    g.curTimeLeft=0;
                    break;
                }
                else {
                    CanvasGame.s.txtClock.text = Game.getClockTxt((float) g.curTimeLeft, false);
                }

                yield return new WaitForSeconds(0.01f);
            }
        }

        /// <summary>
        /// Puts the client into the race: it calls startClient again, releases the freeze set in
        /// startRaceCountdown, starts bot spawning and switches the game state to Racing.
        /// </summary>
        public void StartRace() {
            print ("GameManagerRace:StartRace() > startClient() , startSpawnBots()");
            startClient("red");
            g.client.drivingCar.stopFreezeMode(); // frozen through the countdown
            botManager.startSpawnBots();
            StartCoroutine(g.setGameState(GameState.Racing));
        }

        /// <summary>
        /// Returns race points for a finishing rank as totalRacers - rankWon + 1, so with 6 racers,
        /// 1st earns 6 and 6th earns 1. Phases at or past kPhaseKillAll earn nothing. A rank of 0,
        /// or one not below maxPlayersPerRoom, earns 0, and a negative result is raised to 0.
        /// </summary>
        public override int getMyRankPointsEarned(int rankWon) { //only for Multiplayer
            print ("getMyRankPointsEarned for RANK:" +rankWon);
            int rankPoints = 0;

            if (Game.chosenPhase>=Game.kPhaseKillAll) {
                print ("Game.chosenPhase=" +Game.chosenPhase+ ", so No Rank Points Earned!");
                return 0;
            }

            if (rankWon > 0 && rankWon < GameData.s.settings.maxPlayersPerRoom) {
                rankPoints = Game.totalRacers - rankWon + 1;
                print ("Game.totalRacers:" +Game.totalRacers);
                print ("SO rankPoints=" +rankPoints);
            }
            else
                print ("getMyRankPointsEarned:WARNING rankWon is either 0, or " +rankWon+ " >=GameData.s.settings.maxPlayersPerRoom:" +GameData.s.settings.maxPlayersPerRoom);

            if(rankPoints<0){
                print ("WARNING: points<0 so defaulting to 0");
                rankPoints=0;
            }

            print ("rankPoints="+rankPoints);
            return rankPoints;
        }

        /// <summary>
        /// Adds a new CarInfo GameObject keyed by the car's actor ID and named after its nickname.
        /// It does not check for an existing one; updateCarInfoPhotonPlayers checks first with
        /// getCarByActorID.
        /// </summary>
        private void createCarInfoFor(mgCar _car) { //initial set
            int actorID=_car.player.actorID;
            GameObject carInfoObj=new GameObject("CarInfo"+_car.player.nickname);
            CarInfo carInfoScript=carInfoObj.AddComponent <CarInfo>();
            carInfoScript.actorID = actorID;
            print ("createCarInfoFor: photonID="+carInfoObj.GetComponent<CarInfo>().actorID);
        }
        /// <summary>
        /// Copies the car's result fields into the CarInfo for its actor ID, and expects that
        /// CarInfo to exist already.
        /// </summary>
        public override void updateCarInfo(mgCar _car) {
            print ("========= updateCarInfo ============"+_car.player.actorID);
            int actorID=_car.player.actorID;
            CarInfo carInfo=getCarByActorID(actorID);
            carInfo.killsWon = _car.player.killsWon;
            carInfo.rankWon = _car.rankWon;
            carInfo.rankWonElapsedTime=_car.rankWonElapsedTime;
            carInfo.xpEarned = _car.player.xpEarned;
            carInfo.curXP = _car.player.curXP;
            carInfo.curLevel = _car.player.curLevel;
            carInfo.nickname = _car.player.nickname;
            carInfo.isBot = _car.player.isBot;
            carInfo.isClient = _car.player.isClient;
        }
        /// <summary>
        /// Linear search over every CarInfo in the scene; it returns the first one with a matching
        /// actorID, or null if none matches.
        /// </summary>
        private CarInfo getCarByActorID(int actorID) { // for multiplayer
            CarInfo[] allPlayerArray;
            allPlayerArray = FindObjectsOfType(typeof(CarInfo)) as CarInfo[];
            foreach  (CarInfo carInfoScripttemp in allPlayerArray) {
                if (actorID==carInfoScripttemp.actorID)
                    return carInfoScripttemp;

            }
            return null;
        }


        // see https://doc-api.photonengine.com/en/pun/v1/classPhoton_1_1PunBehaviour.html#ac5c863fa77e2a4684acc1b08fd92e332

        private void updateCarInfoPhotonPlayers() { // for multiplayer
            // For each Photon player, makes sure a CarInfo exists and refreshes it. The client's
            // car is copied as it is. Remote cars take kills, rank, finish time, earned XP and
            // stored XP from the player's string properties, with kills falling back to 0 and rank
            // to 999 when a property is absent.
            print ("--------------updateCarInfoPhotonPlayers()----------------");
            // for debug
            print ("PhotonNetwork.playerList.Count=" +PhotonNetwork.playerList.Length);

            foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList) {
                int killsWon = photonPlayer.CustomProperties["killsWon"] != null ? int.Parse((string) photonPlayer.CustomProperties["killsWon"]) : 0;
                int rankWon = photonPlayer.CustomProperties["rankWon"] != null ? int.Parse((string) photonPlayer.CustomProperties["rankWon"]) : 999;

                // A player without a driving car is skipped.
                mgCar car = g.getPlayerWithActorID(photonPlayer.ID).drivingCar;
                if (car == null) continue; //seems to happen on crash
                if (getCarByActorID(photonPlayer.ID)==null)
                    createCarInfoFor(car);
                if (car.player.isClient) { //simply copy client(player) over
                    updateCarInfo(car);
                }
                else {
                    car.player.killsWon = 0;
                    car.rankWon = 999;
                    if (photonPlayer.CustomProperties["killsWon"] != null) {
                        car.player.killsWon = killsWon;
                    }
                    if (photonPlayer.CustomProperties["rankWon"] != null) {
                        car.rankWon = rankWon;
                    }
                    if (photonPlayer.CustomProperties["rankWonElapsedTime"] != null) {
                        car.rankWonElapsedTime=double.Parse((string)photonPlayer.CustomProperties["rankWonElapsedTime"]);
                    }

                    if (photonPlayer.CustomProperties["xpEarned"] != null) {
                        car.player.xpEarned = int.Parse((string) photonPlayer.CustomProperties["xpEarned"]);
                    }
                    if (photonPlayer.CustomProperties["xp"] != null) {
                        // Current XP is the stored XP plus the XP earned this race: 1200 stored
                        // plus 150 earned gives 1350. The level is then assigned from that total;
                        // if "xp" is absent, curXP keeps its old value.
                        car.player.curXP = int.Parse((string) photonPlayer.CustomProperties["xp"]) + car.player.xpEarned;
                    }

                    car.player.assignLevel(car.player.curXP);

                    updateCarInfo(car);
                }
            }
        }

        /// <summary>
        /// Builds sortedPlayerListResults, one Hashtable of display strings per CarInfo, ordered by
        /// rankWon from lowest to highest.
        /// </summary>
        public override void sortThePlayerList() {
            if (Game.isMultiplayer) {
                updateCarInfoPhotonPlayers();
            }

            int i=0;
            if (sortedCarInfoList!=null && sortedCarInfoList.Length>0) { //only append "keep" list for Multiplayer
                print ("APPENDING sortedPlayerList, count is now:"+sortedCarInfoList.Length);
                // Union keeps the entries from earlier calls, adds the CarInfo objects found now
                // and drops duplicates.
                sortedCarInfoList = (sortedCarInfoList.Union(FindObjectsOfType(typeof(CarInfo)) as CarInfo[])).ToArray();
            }
            else {
                print ("ALERT! sortedPlayerList has no information yet, so creating one based on typeof(CarInfo)'s in the room!");

                sortedCarInfoList = FindObjectsOfType(typeof(CarInfo)) as CarInfo[];
            }
            // Unranked cars keep rankWon 999, so they sort after every ranked car.
            Array.Sort(sortedCarInfoList, new CarInfoPlayerCompare ());

            sortedPlayerListResults = new ExitGames.Client.Photon.Hashtable [sortedCarInfoList.Length];

            i=0;
            foreach (CarInfo carInfoTemp in sortedCarInfoList) {
                // The XP total is the earned XP scaled by Game.xpCoef and rounded down: 150 earned
                // with a coefficient of 1.5 gives 225, shown as "+225".
                int total = Mathf.FloorToInt(carInfoTemp.xpEarned * Game.xpCoef);
                string txtName = carInfoTemp.nickname;
                string txtKills=carInfoTemp.killsWon.ToString();
                string txtTime = carInfoTemp.rankWonElapsedTime.ToString();
                string txtXP = "+" +total;
                string txtLevel = carInfoTemp.curLevel.ToString();

                sortedPlayerListResults[i] = new ExitGames.Client.Photon.Hashtable();
                sortedPlayerListResults[i]["name"] = txtName;
                sortedPlayerListResults[i]["rankWonElapsedTime"] = txtTime;
                // Bots get only name, finish time and isClient; kills, XP, total and level are
                // left out for them.
                if (!carInfoTemp.isBot) {
                    sortedPlayerListResults[i]["kills"] = txtKills;
                    sortedPlayerListResults[i]["xp"] = txtXP;
                    sortedPlayerListResults[i]["total"] = total.ToString();
                    sortedPlayerListResults[i]["level"] = txtLevel;
                }
                sortedPlayerListResults[i]["isClient"] = carInfoTemp.isClient;
                i++;
            }
        }

        /// <summary>
        /// Runs only while racing in a room with a client. After inactivityLogout seconds without
        /// activity, a 10-second warning counts down, and then the player leaves the room.
        /// </summary>
        void Update () {
            if (g.gameState == GameState.Racing && PhotonNetwork.room != null && g.hasClient) {
                // Inactivity - Force Disconnect
                if (Time.time - g.client.timeOfLastActivity> inactivityLogout) {
                    // Seconds left before the forced logout, rounded up: with a 60 s limit and
                    // 62.5 s idle, ceil(70 - 62.5) = 8.
                    logoutCountdown = Mathf.CeilToInt((inactivityLogout + 10) - (Time.time - g.client.timeOfLastActivity));

                    // Acting only when the whole-second value changes limits the warning to one
                    // message per second, and LeaveRoom is called once the value reaches 0 or
                    // below.
                    if (logoutCountdown != prevLogoutCountdown) {
                        if (logoutCountdown > 0)
                            g.inform ("[INACTIVE] You will be logged out in:" + logoutCountdown);
                        else
                            LeaveRoom(false);

                        prevLogoutCountdown = logoutCountdown;
                    }
                }
            }
        }

        /// <summary>
        /// Orders CarInfo objects by rankWon, lowest first, by subtracting the two ranks.
        /// </summary>
        public class CarInfoPlayerCompare : Comparer<CarInfo> {
            public override int Compare(CarInfo playerX, CarInfo playerY) {
                return playerX.rankWon - playerY.rankWon;
            }
        }
    }
}
