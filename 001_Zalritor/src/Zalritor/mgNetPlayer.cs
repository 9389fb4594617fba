/*
 * Lets each networked player object broadcast that player's gameplay events to the rest of the
 * Photon room and keeps this client's copies of other players in step. On instantiation it reads
 * the owner's custom properties into the Player and registers it with Game. After that, flag,
 * damage, kill, health, goal, ball-touch and car enter/exit calls send RPCs, and their handlers
 * change the state held by Game, FlagManager, CarManager and SoccarBall. The master client also
 * keeps room properties current, such as the flag owner, game state and lobby nicknames. For
 * continuous sync, OnPhotonSerializeView writes the owner's pose and inputs. The remote side
 * stores them in the correct* fields, applies velocities and inputs in updateNetPlayer, and
 * FixedUpdate then eases the transform toward the received position. The two static grab
 * timestamps are shared by every instance and decide which competing flag grab wins.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using UnityEngine.Video;
using UnityEngine.UI;

using Hashtable = ExitGames.Client.Photon.Hashtable;
using Zalritor;
using Zalritor.QA;
using UnityEngine.SceneManagement;
using Zalritor.Core.Keys;

namespace Zalritor
{
    /// <summary>
    /// Awake fetches both of these components with GetComponent, so requiring them means the cached
    /// recPlayer and player references are present on the same object.
    /// </summary>
    [RequireComponent(typeof(RecPlayer))]
    [RequireComponent(typeof(Player))]
    public class mgNetPlayer : Photon.PhotonMonoBehaviour
    {
        /// <summary>
        /// Filled from the owner's "login" custom property in OnPhotonInstantiate; NonSerialized
        /// keeps Unity from saving or showing it.
        /// </summary>
        [NonSerialized]
        public string login = null;

        /// <summary>
        /// Static, so one value is shared by all mgNetPlayer instances on this client. It holds the
        /// Photon server timestamp of the last accepted grab of the blue flag. RPCgrabFlag accepts
        /// a grab only if its timestamp is strictly later than this value. Resetting it to
        /// int.MinValue when the local player spawns makes any first grab win.
        /// </summary>
        public static int prevFlagGrabTimeBlue;
        /// <summary>
        /// Same rule as prevFlagGrabTimeBlue, for the red flag.
        /// </summary>
        public static int prevFlagGrabTimeRed;

        /// <summary>
        /// FixedUpdate multiplies this by Time.fixedDeltaTime to get the lerp fraction while the
        /// remote player drives. For example, 1 with a 0.02 s step closes 2% of the remaining gap
        /// per physics step.
        /// </summary>
        public float carLerpRate = 1f;

        /// <summary>
        /// Same as carLerpRate, but used while the remote player is on foot.
        /// </summary>
        public float soldierLerpRate = 1f;

        /// <summary>
        /// Cached in Awake; on receive, OnPhotonSerializeView hands recorded State snapshots to it
        /// while GameManager is recording.
        /// </summary>
        RecPlayer recPlayer;
        Player player;
        /// <summary>
        /// Cached Game.s singleton used for player lookups, team stats and messages throughout.
        /// </summary>
        Game g;

        //For Car update
        Vector3 correctPlayerPos = Vector3.zero; // We lerp towards this
        Vector3 prevCorrectPlayerPos = Vector3.zero; // We lerp towards this
        Quaternion correctPlayerRot = Quaternion.identity; // We lerp towards this
        /// <summary>
        /// Last received linear velocity; updateNetPlayer writes it straight onto a non-kinematic
        /// rigidbody.
        /// </summary>
        Vector3 correctPlayerVel = Vector3.zero;
        Vector3 correctPlayerAngularVel = Vector3.zero;
        Quaternion prevCorrectPlayerRot = Quaternion.identity; // We lerp towards this
        [HideInInspector]
        public Vector3 correctAimPos = Vector3.zero;
        /// <summary>
        /// info.timestamp of the newest RPCTouchBall accepted; anything older is discarded so late
        /// packets can't rewind the ball.
        /// </summary>
        double prevTouchBallTime = 0;
        /// <summary>
        /// Same ordering guard as prevTouchBallTime, kept separately for
        /// RPCUpdateBallAccordingToMasterToucher.
        /// </summary>
        double prevMasterTouchTime = 0;

        /// <summary>
        /// Any one clause is enough to count as networked. changeGun, clientShowThrowGrenade and
        /// showFireAim send their RPC only while this is true.
        /// </summary>
        public bool currentlyNetworked
        {
            get { return PhotonNetwork.room != null || Game.isMultiplayer || !Game.netOff || (PhotonNetwork.room != null && PhotonNetwork.room.PlayerCount > 1); }
        }

        private void Awake()
        {
            // Game.s, RecPlayer and Player are cached here, before the Photon callbacks below use
            // them.
            g = Game.s;
            recPlayer = GetComponent<RecPlayer>();
            player = GetComponent<Player>();
        } // Awake

        /// <summary>
        /// Photon calls this when the view gets a new id. Keeping player.photonID equal to it
        /// matters because every RPC handler finds players through g.getPlayerWithPhotonID.
        /// </summary>
        void OnPhotonViewIdRebound(int newViewId)
        {
            if (player != null)
                player.photonID = newViewId;
        } // OnPhotonViewIdRebound

        /// <summary>
        /// PUN runs this on every client when the player object is created, for the owner and for
        /// remote copies alike. The order matters. Static grab times reset first for the local
        /// player, then the car number is chosen, then readInitPlayerProps fills teamName before
        /// player.init receives it. The rest (team, car, flag, upgrades, avatar) needs the
        /// initialised Player and curEntity.
        /// </summary>
        void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            // The property must hold an integer string for int.Parse to succeed; element 1 of
            // instantiationData, when present, replaces it below.
            int chosenCarNum = int.Parse((string)photonView.owner.CustomProperties["chosenCarNum"]);//DEFAULT !!!!
            bool hasCam = false;

            bool isMine = photonView.isMine;
            // Only the owner's own spawn resets the shared grab times, so that any grab seen
            // afterwards is accepted.
            if (isMine)
            {
                prevFlagGrabTimeBlue = int.MinValue;
                prevFlagGrabTimeRed = int.MinValue;
                print("RESET prevFlagGrabTimeBlue = " + prevFlagGrabTimeBlue);
                print("RESET prevFlagGrabTimeRed = " + prevFlagGrabTimeRed);
            }

            
            login = (string)photonView.owner.CustomProperties["login"];

            // assign initData from PhotonNetwork.Instantiate instantiationData
            object[] initData = gameObject.GetPhotonView().instantiationData; //PhotonView.instantiationData
            // instantiationData needs at least two entries, and entry 1 must be a boxed int or the
            // cast throws; otherwise the property value is kept.
            if (initData != null)
            {
                if (initData.Length >= 2)
                {
                    chosenCarNum = (int)initData[1];
                }
            }
            // Only remote players count as other players joining, so the bot manager is not told
            // about the local spawn.
            if (BotManager.s && BotManager.s.isActive && !isMine)
            {
                BotManager.s.otherPlayerJoinedRoom();
            }

            // Must run before player.init, because init is passed player.teamName, which this call
            // sets.
            readInitPlayerProps();

            // hasCam is always false here; isMine, view id, actor id, team and car number come
            // from the lines above.
            player.init(isMine, this.photonView.viewID, this.photonView.owner.ID, player.teamName, chosenCarNum, hasCam);
            if(isMine)
            {
                // Raise world event from MasterTimer
                GameEventRaiser.s?.RaiseSpawned();
            }

            // Without a game manager the rest can't work, so the client leaves any room and
            // returns to the Lobby scene (unless already there) and stops.
            if (g.gameManager == null)
            {
                print("WARNING: g.gameManager==null .. trying PhotonNetwork.LeaveRoom() and LoadLevel(Splash) ");
                if (PhotonNetwork.room != null)
                {
                    PhotonNetwork.LeaveRoom();
                }
                if (Application.loadedLevelName != "Lobby")
                    SceneManager.LoadScene("Lobby");
                return;
            }

            // add gameobject to lighting updates
            PhotonNetwork.SendMonoMessageTargets.Add(player.gameObject);


            // Only players that are not the local client go into Game's other-players list; the
            // local client is held separately as g.client.
            if (!player.isClient)
            {
                g.addOtherPlayer(player);
            }

            // In Arena, a remote player gets its team assigned and, when a local client exists,
            // enemy status. If the owner reports a positive drivingCarID, CarManager seats the
            // player in that car so a late joiner sees them already driving.
            if (Game.playMode == PlayMode.Arena)
            {
                if (!photonView.isMine)
                {
                    string teamName = player.teamName;
                    player.assignTeam(teamName, true);
                    if (g.hasClient)
                    {
                        player.assignIsEnemy();
                    }


                    if (photonView.owner.CustomProperties["drivingCarID"] != null)
                    {
                        int drivingCarID = int.Parse((string)photonView.owner.CustomProperties["drivingCarID"]);
                        if (drivingCarID > 0)
                        {
                            print("insert player viewID: " + this.photonView.viewID);
                            CarManager.s.insertPlayer(drivingCarID, this.photonView.viewID);
                        }
                    }

                }
            }

            
            // Appends the view id to the object name, e.g. id 1001 adds "1001", so copies of
            // different players have distinct names.
            name += photonView.viewID.ToString();
            // The room property keyed by the enemy team's flag holds the carrier's photonID as a
            // string. If it matches this player, the flag is attached to their entity so a client
            // joining mid-game sees who carries it.
            string roomPropFlagOwner = (string)PhotonNetwork.room.CustomProperties[PhotonPropertyKeys.FlagOwner(player.enemyTeamName)];
            if (roomPropFlagOwner != null && roomPropFlagOwner.Length > 0)
            {
                
                if (roomPropFlagOwner == player.photonID.ToString())
                {                    
                    FlagManager.s.getFlagNamed(player.enemyTeamName).attachTo(player.curEntity, "OnPhotonInstantiate");
                    print("As i enter room, i see the enemy flag attached to :" + player.nickname);
                }
            }
            

            // Upgrades apply only when Game.upgradesEnabled is set and the owner published an
            // "upgrades" string, which phpLogin.getUpgradesList turns into a list.
            if ((Game.upgradesEnabled && photonView.owner.CustomProperties["upgrades"] != null))
            {
                player.curEntity.assignUpgrades(phpLogin.getUpgradesList((string)photonView.owner.CustomProperties["upgrades"]));
            }


            // The owner uses its locally stored avatar config; remote copies use the owner's
            // published config, or a random one when none was published.
            MTAvatar av = player.curEntity.GetComponentInChildren<MTAvatar>();
            if (av)
            {
                if (photonView.isMine)
                {
                    av.avatarConfig = av.getLocalAvatarConfig();
                }
                else
                {
                    if (photonView.owner.CustomProperties["avatarConfig"] != null)
                        av.avatarConfig = (string)photonView.owner.CustomProperties["avatarConfig"];
                    else
                        av.avatarConfig = MTAvatar.getRndAvatarConfig();
                }
            }
            
            // Only the master client rebuilds the lobby nickname list after a new player appears.
            if (PhotonNetwork.isMasterClient)
            {
                g.gameManager.roomNicknames_updateForLobby();
            }
        } // OnPhotonInstantiate

        /// <summary>
        /// The local client's level comes from phpLogin.curXP. Remote players' stats come from the
        /// owner's custom properties. "xp" is optional and defaults to 0, and "goalsWon" is read
        /// only in soccar games. killsWon, flagsWon and xpEarned are parsed with int.Parse, so
        /// those must be present as integer strings.
        /// </summary>
        void readInitPlayerProps()
        {
            // set remote clients visible local stats for player from photonView custom properties
            player.nickname = ((string)photonView.owner.CustomProperties["nickname"]).VisibleNickname();
            player.teamName = (string)photonView.owner.CustomProperties["teamName"];

            if (player.isClient)
            {
                player.assignLevel(phpLogin.curXP);
            }
            else
            {
                int xp = 0;
                if(photonView.owner.CustomProperties["xp"] != null)
                {
                    xp = int.Parse((string)photonView.owner.CustomProperties["xp"]);
                }
                player.assignLevel(xp);

                player.killsWon = int.Parse((string)photonView.owner.CustomProperties["killsWon"]);
                if(GameData.s.settings.isSoccarGame)
                    player.goalsWon = int.Parse((string)photonView.owner.CustomProperties["goalsWon"]);
                player.flagsWon = int.Parse((string)photonView.owner.CustomProperties["flagsWon"]);
                player.addXPearned(int.Parse((string)photonView.owner.CustomProperties["xpEarned"]));
            }
        }

        /// <summary>
        /// Looks the leaving player up by actor id, not view id. If found, it drops any flag they
        /// carried, applies lethal health with cause Suicide, unregisters them and cleans up their
        /// car. It then destroys their entity, and the master refreshes the lobby list.
        /// </summary>
        void OnPhotonPlayerDisconnected(PhotonPlayer _photonPlayer)
        {
            // when a player quits, destroy his car
            Player p = g.getPlayerWithActorID(_photonPlayer.ID);
            if (p != null)
            {
                if (p.curEntity.flagAttached)
                {
                    print("EXITING player was carrying flag, so we must now cleanup the flag for him!");
                    // Dropping first stops the flag from being destroyed along with the carrier's
                    // entity object.
                    p.curEntity.flagAttached.drop("Player Disconnected: " + _photonPlayer.NickName);
                }

                p.curEntity.addHealth(-100f, PlayerEntity.InjuryCause.Suicide);

                g.removeOtherPlayer(p);
                if (p.drivingCar != null)
                {
                    // A car the player can leave is kept, and the driver is only ejected;
                    // otherwise the car object is destroyed with the player.
                    if (p.canExitCar)
                    {
                        p.drivingCar.ejectPlayer(false);
                    }
                    else
                    {
                        GameObject.Destroy(p.drivingCar.gameObject);
                    }
                }
                GameObject.Destroy(p.curEntity.gameObject);

                if (PhotonNetwork.isMasterClient)
                {
                    g.gameManager.roomNicknames_updateForLobby();
                }
            }// if pObj!=null

            // When the local client is left with no other players in Game's list, the bot manager
            // is told everyone has left.
            if(BotManager.s && g.hasClient && g.otherPlayers.Count == 0)
            {
                BotManager.s.allPlayersLeftRoom();
            }
        } // OnPhotonPlayerDisconnected

        /// <summary>
        /// Only the master writes "curGameState". FlagCaptured and GoalWon are returned early and
        /// never written, so the room property keeps the previous state through those moments.
        /// </summary>
        public void updateGameStateRoomProp(GameState newGameState)
        {
            if (PhotonNetwork.isMasterClient)
            {
                // this function can only get called between rounds of a game
                if (newGameState == GameState.FlagCaptured || newGameState == GameState.GoalWon)
                    return;

                g.gameManager.setMyRoomProp("curGameState", (int)newGameState);
            } // if masterclient
        }

        /// <summary>
        /// Level comes from "xp", or from "honorPoints" when "xp" is absent; one of them must exist
        /// and parse. Earned XP is assigned, not added, so calling this twice leaves the same
        /// value.
        /// </summary>
        public void readBattleResultProps()
        {
            // set remote clients visible local stats for player from photonView custom properties
            int xp = 0;
            if (photonView.owner.CustomProperties["xp"] != null)
            {
                xp = int.Parse((string)photonView.owner.CustomProperties["xp"]);
            }
            else
            {
                xp = int.Parse((string)photonView.owner.CustomProperties["honorPoints"]);
            }
        
                player.assignLevel(xp);
            player.assignXPearned(int.Parse((string)photonView.owner.CustomProperties["xpEarned"]));
        }

        /// <summary>
        /// Sends the target's photonID and the local client's id to everyone else; each receiver
        /// compares the target with its own client id in RPCkickPlayer.
        /// </summary>
        public void kickPlayer()
        {
            photonView.RPC("RPCkickPlayer",PhotonTargets.Others,player.photonID,Game.s.client.photonID);
        } // kickPlayer

        [PunRPC]
        void RPCkickPlayer(int photonID, int kickerID)
        {
            print(kickerID + " kicked: " + photonID);
            // Only the client whose own id matches leaves the room; all others just log the kick.
            if (Game.s.client.photonID == photonID)
            {
                GameManager.s.LeaveRoom(false);
            }
        } // RPCkickPlayer

        /// <summary>
        /// The server timestamp is read once, so the same value goes to other clients and into the
        /// local static. For example, a grab at 5000 stores 5000 here, and any later remote grab
        /// must carry more than 5000 to win. The master updates the flag-owner room property
        /// directly because PhotonTargets.Others doesn't deliver the RPC to itself.
        /// </summary>
        public void grabFlag(string flagName)
        {
            int photonTimestamp = PhotonNetwork.ServerTimestamp;
            db.log("I am CLIENT (ID=" + photonView.viewID + " grabbing: " + flagName);
            photonView.RPC("RPCgrabFlag",PhotonTargets.Others,photonTimestamp,g.client.photonID,flagName);
            if (PhotonNetwork.isMasterClient)
            {
                GameManager.s.updateRoomPropFlagOwner(flagName, Game.s.client);
            }

            //mark this time
            if (flagName == "blue")
                prevFlagGrabTimeBlue = photonTimestamp;
            else if (flagName == "red")
                prevFlagGrabTimeRed = photonTimestamp;

            // Raise world event from MasterTimer
            GameEventRaiser.s?.RaiseFlagGrabbed();            
        } // grabFlag

        /// <summary>
        /// Decides competing grabs by server time. With a stored red time of 5000, an incoming red
        /// grab at 4980 or 5000 is ignored and logged, while one at 5020 is applied and becomes the
        /// new stored time. When accepted, a different current holder loses the flag before it
        /// attaches to the grabbing player's entity.
        /// </summary>
        [PunRPC]
        void RPCgrabFlag(int photonTime, int grabbingPlayerPhotonID, string flagName)
        {
            Flag f = FlagManager.s.getFlagNamed(flagName);
            Player grabbingPlayer = g.getPlayerWithPhotonID(grabbingPlayerPhotonID);
            db.log("I am OTHER player observing " + grabbingPlayer.nickname + " ID:" + grabbingPlayerPhotonID + " grabbing Flag: " + flagName);
            
            // Any flag name other than "red" is compared against the blue time; only "blue" and
            // "red" update a stored time.
            int prevFlagEventPhotonTime = ( (flagName == "red")?prevFlagGrabTimeRed : prevFlagGrabTimeBlue);
            db.log("photonTime=" + photonTime + " , prevFlagEventPhotonTime = " + prevFlagEventPhotonTime);

            if (photonTime > prevFlagEventPhotonTime)
            {
                if (f.isAttachedToPentity && f.ownerPentity.player != grabbingPlayer)
                {
                    f.drop("Teammate Already Has It!");
                }
                // The master keeps the flag-owner room property in step with each accepted grab,
                // so players joining later see the same carrier (see OnPhotonInstantiate).
                if (PhotonNetwork.isMasterClient)
                {
                    GameManager.s.updateRoomPropFlagOwner(flagName, grabbingPlayer);
                }
                f.attachTo(grabbingPlayer.curEntity, "OtherPlayer: RPCgrabFlag for: " + grabbingPlayer.nickname + "  On Team: " + grabbingPlayer.teamName);

                //mark this event as the previous one
                if (flagName == "blue")
                    prevFlagGrabTimeBlue = photonTime;
                else if (flagName == "red")
                    prevFlagGrabTimeRed = photonTime;
            }
            else
            {
                db.log("But this event happened BEFORE the previous recorded " + flagName + " Flag event  [IGNORING]");
                db.log("..Therefore the current holder of " + flagName + " remains: " + f.ownerPentity.player.nickname);
            }
        } // RPCgrabFlag

        /// <summary>
        /// Tells the others which flag the local client dropped; the master clears the owner
        /// property itself because Others excludes it.
        /// </summary>
        public void dropFlag(string flagName)
        {
            photonView.RPC("RPCdropFlag", PhotonTargets.Others, g.client.photonID,flagName);
            if (PhotonNetwork.isMasterClient)
            {
                GameManager.s.updateRoomPropFlagOwner(flagName, null);
            }
        } // dropFlag

        /// <summary>
        /// On the master the flag-owner property is cleared as soon as the message arrives. The
        /// local flag is dropped only if the sender is its current holder; otherwise the drop is
        /// ignored and the real holder is logged.
        /// </summary>
        [PunRPC]
        void RPCdropFlag(int droppingPlayerPhotonID,string flagName, PhotonMessageInfo info)
        {
            Flag f = FlagManager.s.getFlagNamed(flagName);
            Player droppingPlayer = g.getPlayerWithPhotonID(droppingPlayerPhotonID);
            if (PhotonNetwork.isMasterClient)
            {
                GameManager.s.updateRoomPropFlagOwner(flagName, null);
            }


            if( f.isAttachedToPentity && f.ownerPentity.player == droppingPlayer)
            {
                f.drop("RPCdropFlag: I (" + Game.s.client.nickname + ") notice OTHER player (" 
                    + droppingPlayer.nickname + ") on Team: " + droppingPlayer.teamName + " DROPPED: " + flagName + " Flag");
                return;
            }

            
            string owner = f.ownerPentity?.player?.nickname;
            // With no holder nickname, the log says "BASE" when the flag sits on its base and
            // "UNKNOWN" otherwise.
            if (owner == null || owner.Length == 0)
            {
                if (f.attachedToBase)
                    owner = "BASE";
                else
                    owner = "UNKNOWN";
            }
            db.log("Ignoring " + flagName + " Drop because " + droppingPlayer.nickname + " does not hold it.  The Owner is: " + owner);
            
        } // RPCdropFlag

        /// <summary>
        /// Handles a flag capture announced by another player; if the winner is the local client,
        /// it stops early. The dropped flag is the winner's enemy team flag. The master clears the
        /// owner property only when the stored id matches the winner. Each receiver then updates
        /// winningTeam, runs g.flagCaptured, pays any assist XP and raises the team flag count.
        /// </summary>
        [PunRPC]
        void RPCflagWon(int winningCarPhotonID,string msg)
        {
            PlayerEntity winningPlayerEntity = g.getPlayerWithPhotonID(winningCarPhotonID).curEntity;
            if (g.hasClient && winningPlayerEntity.player.isClient)
            {
                db.log("WARNING: receiving RPCflagWon, but i am the winner!  ABORTing");
                return;
            }
            Flag flagToBeDropped = FlagManager.s.getFlagNamed(winningPlayerEntity.player.enemyTeamName);
            if (PhotonNetwork.isMasterClient)
            {
                
                string flagOwnerPhotonID = (string)PhotonNetwork.room.CustomProperties[PhotonPropertyKeys.FlagOwner(flagToBeDropped.teamNameTxt)];
                db.log("I am MasterClient .. flagOwner Room Prop = " + flagOwnerPhotonID);
                if (flagOwnerPhotonID != null && flagOwnerPhotonID.Length > 0)
                {
                    // Both values are photonIDs; the room property stores them as strings, so it
                    // is parsed before comparing.
                    if (winningCarPhotonID ==  int.Parse(flagOwnerPhotonID))
                    {
                        db.log("I am MasterClient .. winningCarPhotonID does in fact match the flagOwner: " + winningCarPhotonID + " ..So setting RoomProp flag holder to null");
                        GameManager.s.updateRoomPropFlagOwner(flagToBeDropped.teamNameTxt, null);
                    }
                    else
                    {
                        db.log("I am MasterClient .. winningCarPhotonID:" + winningCarPhotonID + "does NOT match the flagOwner = " + flagOwnerPhotonID);
                    }
                }
            }

            // For a remote winner the flag is dropped locally only if this client also sees them
            // holding it; otherwise it only logs the mismatch.
            if (!winningPlayerEntity.player.isClient) // OTHER PLAYER (not myself)
            {
                if (flagToBeDropped.isAttachedToPentity && flagToBeDropped.ownerPentity.player == winningPlayerEntity.player)
                {
                    db.log("I am OTHER player observing flagWon by: " + winningPlayerEntity.player.nickname);
                    flagToBeDropped.drop("I am noticing other player requesting Flag Drop: " + winningPlayerEntity.player.nickname );
                }
                else
                {
                    db.log("OOPS! ABORT!  I am OTHER player observing flagWon by: " + winningPlayerEntity.player.nickname + " BUT the current holder is: " + flagToBeDropped.ownerPentity?.player.nickname);
                }
            }
            
            g.inform(msg, 5f);            
            g.winningTeam = winningPlayerEntity.player.teamName;
            g.flagCaptured(winningPlayerEntity);

            if (g.hasClient && g.winningTeam == g.client.teamName)
            {
                // Assist XP is 3 per point of damage dealt since the last capture. The cap is
                // floor(flagWinBonusCoef × (enemies + 1) × 0.75), then scaled by
                // distBetweenBasesFlagWinBonusCoef × distBetweenBases and rounded. E.g. damage 20
                // gives 60. With coef 100 and 3 enemies the cap is 300, and a distance factor of
                // 0.5 makes it 150, so 60 stands.
                int assistXP = Mathf.FloorToInt(g.client.damageICausedSinceCapture * 3f);
                int maxAssistXP = Mathf.FloorToInt(GameData.s.settings.flagWinBonusCoef * (g.getTeamEnemies(g.client).Length + 1) * 0.75f);
                maxAssistXP = Mathf.RoundToInt(maxAssistXP * GameData.s.settings.distBetweenBasesFlagWinBonusCoef * g.distBetweenBases);
                if (assistXP > maxAssistXP)
                {
                    print("--->captureAssistXP is bigger than half the winner's earning.  Clamping to:" + maxAssistXP);
                    assistXP = maxAssistXP;
                }
                // Assists under 10 XP are not awarded or announced.
                if (assistXP >= 10)
                {
                    g.client.addXPearned(assistXP);
                    g.gameManager.informXPEarned(Mathf.FloorToInt(assistXP * Game.xpCoef), "Flag");
                }
            }

            // Every capture resets the local damage counter, whichever team won, so assists only
            // count damage since the latest capture.
            if(g.hasClient)
                g.client.damageICausedSinceCapture = 0;

            // Only "red" or "blue" raise a team count before the team stats refresh.
            if (g.winningTeam == "red")
            {
                g.teamRedFlags++;
            }
            else if (g.winningTeam == "blue")
            {
                g.teamBlueFlags++;
            }
            g.updateTeamStats();
        }

        /// <summary>
        /// Checks the reported finish time, then announces the rank to all clients. A time more
        /// than 3 s behind this client's elapsedTime is replaced with it; e.g. local 100 and
        /// reported 95 becomes 100. A time not earlier than gameManager.prevRankTime is forced to
        /// prevRankTime − 0.1; e.g. prevRankTime 90 turns 100 into 89.9. Rank is the incremented
        /// Game.rankCount.
        /// </summary>
        [PunRPC]
        void RPCrankWon(int rankWonCarPhotonID,double elapsedTime)
        {
            print("MasterClient=> RPCrankWon: " + rankWonCarPhotonID + " ... elapsedTime:" + elapsedTime);

            //first, check cheat option.
            if(elapsedTime < g.elapsedTime )
            {
                print("WARNING! cheater? MasterClient=> RPCrankWon: time discrepancy=" + (g.elapsedTime - elapsedTime));
                if (g.elapsedTime - elapsedTime > 3 )
                {
                    elapsedTime = g.elapsedTime;  // ADJUST IT
                }
            }
            if(g.gameManager.prevRankTime  <= elapsedTime)
            {
                print("RPCrankWon=> WARNING: prevRankTime<elapsedTime for this player! (ADJUSTING) " + rankWonCarPhotonID);
                elapsedTime = g.gameManager.prevRankTime -.1;
            }

            Game.rankCount++;
            photonView.RPC("RPCrankWonInform",PhotonTargets.All,rankWonCarPhotonID,Game.rankCount,elapsedTime);
            print("XXXX CALL:RPCrankWonInform: " + rankWonCarPhotonID + ":  Game.rankCount=" + Game.rankCount + ":" + elapsedTime);
        }

        /// <summary>
        /// Runs on every client, including the sender. Game.rankCount is raised to the received
        /// rank when that rank is higher, so clients end with the largest count seen. The
        /// finisher's car stores its rank and time.
        /// </summary>
        [PunRPC]
        void RPCrankWonInform(int rankWonCarPhotonID,int rankNum,double elapsedTime)
        {
            print("XXXX RPCrankWonInform:" + rankWonCarPhotonID + ":" + rankNum + ":" + elapsedTime);
            if (rankNum > Game.rankCount)
            {
                Game.rankCount = rankNum;
                print("Synced Game.rankCount=" + Game.rankCount);
            }

            // The finishing player is expected to be in a car, since the rank is stored on
            // drivingCar.
            mgCar rankWonCar = g.getPlayerWithPhotonID(rankWonCarPhotonID).drivingCar;
            rankWonCar.rankWon = rankNum;

            rankWonCar.rankWonElapsedTime = elapsedTime;

            print("---RPCrankWonInform-----------");
            print("rankWonCarPhotonID:" + rankWonCarPhotonID);
            print("rankWon:" + rankWonCar.rankWon);
            print("rankWonElapsedTime:" + rankWonCar.rankWonElapsedTime);

            //recipient sees his result:
            if (g.hasClient && rankWonCar.player.isClient)
            {
                g.gameManager.setMyCustomProp("rankWonElapsedTime", (elapsedTime.ToString()));
                g.gameManager.setMyCustomProp("rankWon", (rankNum.ToString()));
                g.saveClientXP();
                print("-- ADDED HONOR POINTS --");

                print("TODO: update the player's clock display to the now adjusted, authoritated elapsed time");
            }
            else //everybody else sees it.
            {
                string rankText = "";
                // Suffixes: 1 → "1st", 2 → "2nd", 3 → "3rd", and any other number gets "th", e.g.
                // 4 → "4th".
                switch (rankNum)
                {
                    case 1: rankText = "1st"; break;
                    case 2: rankText = "2nd"; break;
                    case 3: rankText = "3rd"; break;
                    default: rankText = rankNum + "th"; break;
                }
                string popMessage = rankWonCar.player.nickname + " finished " + rankText + " place!";
                g.inform(popMessage, 4f);
            }

            // The player list is re-sorted on every client after each rank arrives.
            g.gameManager.sortThePlayerList();

        }
        
        /// <summary>
        /// Expects the current game manager to be a GameManagerRace and starts the race on it.
        /// </summary>
        [PunRPC]
        void RPCstartRace()
        {
            print("RPCstartRace()");
            (g.gameManager as GameManagerRace).StartRace();
        }
        

        /// <summary>
        /// Only tells the other clients; the local gun switch is made elsewhere.
        /// </summary>
        public void changeGun(int gunID)
        {
            if (currentlyNetworked)
            {
                photonView.RPC("RPCchangeGun", PhotonTargets.Others, gunID);
            }

        } // changeGun

        /// <summary>
        /// Runs on remote copies and switches the soldier's gunventory to the same gun id.
        /// </summary>
        [PunRPC]
        void RPCchangeGun(int gunID)
        {
            player.soldier.gunventory.changeGun(gunID);
        }   // RPCchangeGun

        /// <summary>
        /// Sends the local client's current aim point so remote copies throw toward the same spot.
        /// </summary>
        public void clientShowThrowGrenade()
        {
            if(currentlyNetworked)
            {
                photonView.RPC("RPCshowThrowGrenade", PhotonTargets.Others, g.client.photonID, g.client.curEntity.gun.aimPos);
            }
                
        } // clientShowThrowGrenade

        /// <summary>
        /// The thrower's entity must be an mgSoldier; its aim is set before tryThrowGrenade so the
        /// grenade leaves toward the sender's aim point.
        /// </summary>
        [PunRPC]
        void RPCshowThrowGrenade(int playerThrowing_photonID, Vector3 _aimPos)
        {
            mgSoldier soldierGrenadeThrower = (g.getPlayerWithPhotonID(playerThrowing_photonID).curEntity as mgSoldier);
            soldierGrenadeThrower.gun.aimPos = _aimPos;
            soldierGrenadeThrower.grenadeThrower.tryThrowGrenade();
        }   // RPCshowThrowGrenade
        

        /// <summary>
        /// Sends the aim point and direction to the others; with three arguments the call matches
        /// the three-parameter RPCshowFireAim.
        /// </summary>
        public void showFireAim( Vector3 _aimPos, Vector3 dir)
        {
            if (currentlyNetworked)
            {
                photonView.RPC("RPCshowFireAim", PhotonTargets.Others, g.client.photonID, _aimPos, dir);
            }
        }

        /// <summary>
        /// Handles senders that pass only an aim point; the direction is forwarded as null.
        /// </summary>
        [PunRPC]
        void RPCshowFireAim(int playerFiring_photonID, Vector3 _aimPos)
        {
            RPCshowFireAim(playerFiring_photonID, _aimPos, null);
        }
        /// <summary>
        /// Shows a remote shot, but thins out remote muzzle visuals. angle is the dot product of
        /// the shooter's aim direction and the direction from the shooter to the local player: 1
        /// means aimed straight at them, 0 sideways, −1 away. Beyond FAR (6000) nothing is shown.
        /// In soccar games any shot within FAR is shown.
        /// </summary>
        [PunRPC]
        void RPCshowFireAim(int playerFiring_photonID, Vector3 _aimPos, Vector3? dir)
        {
            bool DEBUG = false;


            if (DEBUG)
                print("RPCshowFireAim: " + playerFiring_photonID + ":" + _aimPos + ":" + dir);

            Player playerFiring = g.getPlayerWithPhotonID(playerFiring_photonID);

            if (playerFiring == null)
                return;
            PlayerEntity pentity = playerFiring.curEntity;

            float FULL_VISUAL = 250;
            float FAR =   6000;//

            float distToCam = pentity.distToCam;
            float angle = 0;
            // Without a local client, angle stays 0 and distance is not scaled, so the weakest-aim
            // branch below applies.
            if (g.hasClient)
            {
                Vector3 shooterAim = (pentity.gun.aimPos - pentity.tf.position).normalized;
                Vector3 towardsLocalPlayer = (g.client.tf.position - pentity.tf.position).normalized;
                angle = Vector3.Dot(shooterAim, towardsLocalPlayer);

                if (DEBUG) print("angle=" + angle);
                //teammates always exempt from scrutiny.
                if (pentity.player.teamName == g.client.teamName)
                    distToCam *= 2;
            }

            if (distToCam < FAR)
            {
                if (!GameData.s.settings.isSoccarGame)
                {
                    // Beyond FULL_VISUAL (250), a shot is skipped if too soon after the last shown
                    // one. The required gap is distToCam × 0.0006 s when angle < 0.1, × 0.0004
                    // below 0.3, else × 0.0002. At 1000 units that is 0.6 s, 0.4 s or 0.2 s.
                    if (distToCam > FULL_VISUAL)
                    {
                        if (angle < .1f && Time.time - pentity.gun.timeOfLastShowFire < distToCam * .0006f)
                            return;
                        else if (angle < .3f)
                        {
                            if (DEBUG) print("BAD AIM!");
                            if (Time.time - pentity.gun.timeOfLastShowFire < distToCam * .0004f)
                                return;
                        }
                        else
                        {
                            if (DEBUG) print("GOOD AIM!");
                            if (Time.time - pentity.gun.timeOfLastShowFire < distToCam * .0002f)
                                return;
                        }
                    }
                    else
                    {
                        // Within 250 units a shot is skipped only if it points away (angle below
                        // −0.1) and is more than 100 units off; e.g. 80 units away it is always
                        // shown.
                        if (angle < -.1f && distToCam > 100)
                        {
                            if (DEBUG) print("VERY close, but TERRIBLE shot!");
                            return;
                        }
                        else
                        {
                            if (DEBUG) print("VERY CLOSE! Show Bullet! " + distToCam);
                        }
                    }
                }
                if (DEBUG)
                {
                    print("RPCshowFire:" + pentity.name);
                    db.line(pentity.gun.firePoint.position, _aimPos, .1f);
                }

                pentity.gun.showFire( _aimPos, dir);
            }
            else
            {
                if (DEBUG)
                    print("RPCShowFIre:" + pentity.name + " ignoring distance:" + distToCam);
            }
        }

        /// <summary>
        /// Applies a hit from attacker carPhotonID1 to victim carPhotonID2. Self-hits, unknown
        /// players or entities, and dead victims are ignored. Health changes are made only by the
        /// victim's own client, or by the master when the victim is a bot. That client then sends
        /// RPCnewHealth and, at zero health, RPCnewKill to all.
        /// </summary>
        [PunRPC]
        void RPCdoDamage(int carPhotonID1, int carPhotonID2, float dmg, Vector3 relativePosDamagePoint, PlayerEntity.InjuryCause injuryCause,PhotonMessageInfo info)
        {
            if (carPhotonID1 == carPhotonID2)
                return;

            Player clientPlayer = g.getPlayerWithPhotonID(carPhotonID2);
            Player damagePlayer = g.getPlayerWithPhotonID(carPhotonID1);

            if (!damagePlayer || !clientPlayer)
            {
                Debug.Log("Warning:  a Player is missing! -> " + damagePlayer + "  ID:" + carPhotonID1 + "  [][][]  " + clientPlayer + "   ID:" + carPhotonID2);
                return;
            }
            PlayerEntity clientPlayerEntity = clientPlayer.curEntity;
            PlayerEntity damagePlayerEntity = damagePlayer.curEntity;
            if (!damagePlayerEntity || !clientPlayerEntity)
            {
                Debug.Log("Warning:  a PlayerEntity is missing! -> " + damagePlayerEntity + ":" + clientPlayerEntity);
                return;
            }

            //if dead, damage doesn't count..even if it was a "kill shot"
            if(! clientPlayerEntity.isAlive)
                return;


            if (g.hasClient && clientPlayer.isClient && g.client.isAlive)
            {
                // ANTI CHEAT - Valid to now check to see if it is legit
                if(g.client.recordDamageThisLife(carPhotonID1,dmg,injuryCause,info.timestamp) == false)
                {
                    //SINCE THEY CANNOT EVEN REGISTER A "KILL" THEY RECEIVE NO DAMAGE.
                    return;
                }
                

                clientPlayerEntity.addHealth(dmg,injuryCause);

                // Local informing of Damage
                g.informDmg(dmg, clientPlayerEntity.tf.position + relativePosDamagePoint, clientPlayerEntity.rb.linearVelocity);
                
                // Damage blasts for visuals                
                mgProjectile proj = (damagePlayerEntity.gun.curGunController) ? damagePlayerEntity.gun.curGunController.projectile : damagePlayerEntity.gun.weaponLauncher.projectilePrefab.GetComponent<mgProjectile>();                
                clientPlayerEntity.showDamageBlast(damagePlayerEntity, proj, clientPlayerEntity.tf.position + relativePosDamagePoint);

                //so send the new health to everybody, including myself
                photonView.RPC("RPCnewHealth", PhotonTargets.All, g.client.photonID, clientPlayerEntity.health);

                // A kill is announced by the victim's client, so there is only one announcer per
                // death; the killer is credited by photonID.
                if (clientPlayerEntity.health <= 0)
                {
                    print(clientPlayerEntity.player.nickname + " Announcing MY Kill: " + clientPlayerEntity);

                    photonView.RPC("RPCnewKill", PhotonTargets.All, damagePlayer.photonID, clientPlayer.photonID);
                }//if Health<=0
            }
            else if(clientPlayer.isBot && clientPlayerEntity.isAlive && PhotonNetwork.isMasterClient)
            {
                clientPlayerEntity.addHealth(dmg,injuryCause);
                photonView.RPC("RPCnewHealth", PhotonTargets.All, clientPlayer.photonID, clientPlayerEntity.health);
                if (clientPlayerEntity.health <= 0)
                {
                    print("Announcing New Bot Kill: " + clientPlayerEntity);

                    photonView.RPC("RPCnewKill", PhotonTargets.All, damagePlayer.photonID, clientPlayer.photonID);
                }//if Health<=0
            }


        } // RPCdoDamage

        /// <summary>
        /// Same flow as the overload above, for senders that pass no cause; the cause is always
        /// Projectile, both in the check and in the health change.
        /// </summary>
        [PunRPC]
        void RPCdoDamage(int carPhotonID1, int carPhotonID2, float dmg, Vector3 relativePosDamagePoint,PhotonMessageInfo info)
        {
            if (carPhotonID1 == carPhotonID2)
                return;

            Player clientPlayer = g.getPlayerWithPhotonID(carPhotonID2);
            Player damagePlayer = g.getPlayerWithPhotonID(carPhotonID1);

            if (!damagePlayer || !clientPlayer)
            {
                Debug.Log ("Warning:  a Player is missing! -> " + damagePlayer + "  ID:" + carPhotonID1 + "  [][][]  " + clientPlayer + "   ID:" + carPhotonID2);
                return;
            }
            PlayerEntity clientPlayerEntity = clientPlayer.curEntity;
            PlayerEntity damagePlayerEntity = damagePlayer.curEntity;

            if (!damagePlayerEntity || !clientPlayerEntity)
            {
                Debug.Log("Warning:  a PlayerEntity is missing! -> " + damagePlayerEntity + ":" + clientPlayerEntity);
                return;
            }

            //if dead, damage doesn't count..even if it was a "kill shot"
            if (!clientPlayerEntity.isAlive)
                return;


            if(g.hasClient && clientPlayer.isClient && g.client.isAlive)
            {
                // ANTI CHEAT - Valid to now check to see if it is legit

                if (g.client.recordDamageThisLife(carPhotonID1, dmg, PlayerEntity.InjuryCause.Projectile, info.timestamp) == false)
                {
                    //SINCE THEY CANNOT EVEN REGISTER A "KILL" THEY RECEIVE NO DAMAGE.
                    return;
                }
                

                clientPlayerEntity.addHealth(dmg, PlayerEntity.InjuryCause.Projectile);

                // Local informing of Damage
                g.informDmg(dmg, clientPlayerEntity.tf.position + relativePosDamagePoint, clientPlayerEntity.rb.linearVelocity);

                // Damage blasts for visuals
                mgProjectile proj = (damagePlayerEntity.gun.curGunController)? damagePlayerEntity.gun.curGunController.projectile : damagePlayerEntity.gun.weaponLauncher.projectilePrefab.GetComponent<mgProjectile>();
                clientPlayerEntity.showDamageBlast(damagePlayerEntity, proj, clientPlayerEntity.tf.position + relativePosDamagePoint);


                //so send the new health to everybody, including myself
                photonView.RPC("RPCnewHealth", PhotonTargets.All, g.client.photonID, clientPlayerEntity.health);

                if (clientPlayerEntity.health <= 0)
                {
                    photonView.RPC("RPCnewKill", PhotonTargets.All, damagePlayer.photonID, clientPlayer.photonID);
                }//if Health<=0
            }
            else if(clientPlayer.isBot && clientPlayerEntity.isAlive && PhotonNetwork.isMasterClient)
            {
                clientPlayerEntity.addHealth(dmg, PlayerEntity.InjuryCause.Projectile);
                photonView.RPC("RPCnewHealth", PhotonTargets.All, clientPlayer.photonID, clientPlayerEntity.health);
                if (clientPlayerEntity.health <= 0)
                {
                    print("Announcing New Bot Kill: " + clientPlayerEntity);
                    photonView.RPC("RPCnewKill", PhotonTargets.All, damagePlayer.photonID, clientPlayer.photonID);
                }//if Health<=0
            }

        } // RPCdoDamage

        /// <summary>
        /// Prefixes the message with the player's nickname. It is shown for one second only during
        /// Battle or Racing, and the player's current entity is then set to zero health with cause
        /// Suicide.
        /// </summary>
        [PunRPC]
        void RPCselfDestruct(int carPhotonID, string msg)
        {

            msg = g.getPlayerWithPhotonID(carPhotonID).nickname  + " " + msg;
            if (g.gameState == GameState.Battle || g.gameState == GameState.Racing)
                g.inform(msg, 1f);

            Player player = g.getPlayerWithPhotonID(carPhotonID);
            if (player == null)
                return;

            player.curEntity.updateHealth(0, PlayerEntity.InjuryCause.Suicide);
        }

        /// <summary>
        /// Sent to All, so every client applies it, including the victim's. Each raises the
        /// killer's killsWon and the team kill count. Only the killer's own client publishes the
        /// new count as a property. Clients on the killer's team get XP, labelled "Kill" for the
        /// killer and "Assist" for teammates.
        /// </summary>
        [PunRPC]
        void RPCnewKill(int carPhotonIDKiller, int carPhotonIDKilled)
        {
            Player playerKiller = g.getPlayerWithPhotonID(carPhotonIDKiller);
            Player playerKilled = g.getPlayerWithPhotonID(carPhotonIDKilled);
            if (!playerKiller || !playerKilled)
            {
                print("RPCnewKiller:" + carPhotonIDKiller + " KILLED:" + carPhotonIDKilled);
                Debug.Log("RPCnewKill:Warning:  a car is missing! -> playerKiller=" + playerKiller);
                Debug.Log("RPCnewKill:Warning:  a car is missing! -> playerKilled=" + playerKilled);
                return;
            }
            PlayerEntity entityKiller = playerKiller.curEntity;
            PlayerEntity entityKilled = playerKilled.curEntity;

            entityKiller.player.killsWon++;

            if (playerKiller == g.client)
            {
                g.gameManager.setMyCustomProp("killsWon", (g.client.killsWon.ToString()));
            }


            g.addTeamKill(playerKiller.teamNameEnum);

            if (g.hasClient && entityKiller.player.teamName == g.client.teamName)
            {
                int xp = entityKilled.getXPEarnedForKill(entityKiller);
                if (xp > 0)
                {
                        g.client.addXPearned(xp);

                        string msg = "Kill";
                        if (!entityKiller.player.isClient)
                            msg = "Assist";

                        g.gameManager.informXPEarned(Mathf.FloorToInt(xp * Game.xpCoef), msg);
                }
            }
            // The victim's damage-by-local-player, time-since-death and killed-holding-flag
            // tracking is reset on every client.
            entityKilled.player.dmgLocalPlayerCaused = 0;
            entityKilled.player.secsSinceKilled = 0;
            entityKilled.player.killedHoldingFlag = false;

            string wasWere = "was";
            // The local player's nickname is shown as "You", which takes "were" instead of "was".
            if (entityKilled.player.nickname == "You")
                wasWere = "were";
            string msgInform = "" + entityKilled.player.nickname + " " + wasWere + " killed by " + entityKiller.player.nickname + "!";

            if (g.gameState == GameState.Battle)
            {
                g.inform(msgInform, 2f);
            }

            //if car, but soldier is in player...make sure the car pops itself.
            if (entityKilled.player.soldier && entityKilled.player.drivingCar == entityKilled)
            {
                entityKilled.updateHealth(0, PlayerEntity.InjuryCause.CarExplosion);
            }
        } // RPCnewKill

        /// <summary>
        /// Applies health sent by the entity's authority. The local client's own player is skipped,
        /// because its client already set that value. For a remote player the value goes to their
        /// driving car if any, otherwise to their current entity, with cause Projectile.
        /// </summary>
        [PunRPC]
        void RPCnewHealth(int playerPhotonID, float newHealth)
        {
            Player player = g.getPlayerWithPhotonID(playerPhotonID);
            if (player == null)
            {
                Debug.Log ("RPCnewHealth:Warning:  a player is missing! -> " + player);
                return;
            }

            if ((g.hasClient && player.isClient) == false)//it is the other player who needs updating on my newHealth
            {
                //CarPlayer or TankPlayer
                if (player.drivingCar != null)
                {
                    player.drivingCar.updateHealth(newHealth, PlayerEntity.InjuryCause.Projectile);

                }
                else
                {
                    player.curEntity.updateHealth(newHealth, PlayerEntity.InjuryCause.Projectile);
                }
            }

        } // RPCnewHealth        

        /// <summary>
        /// Called on the scoring client. It sends the goal and ball position to the others and
        /// publishes the new goalsWon. XP (only with enemies present) is floor(xpEarnedForGoal ×
        /// (enemies + 1)), then rounded × earnXPcoef, then rounded × 0.1 when bots exist. E.g. 50
        /// and 3 enemies gives 200; with coef 1 and bots, 20.
        /// </summary>
        public void goalWon()
        {
            photonView.RPC("RPCGoalWon", PhotonTargets.Others, g.client.photonID, SoccarBall.s.tf.position);

            g.client.goalsWon++;
            g.gameManager.setMyCustomProp("goalsWon", (g.client.goalsWon.ToString()));
            g.addTeamGoal(g.client.teamNameEnum, g.client);

            int numEnemies = g.getTeamEnemies(g.client).Length;
            if (numEnemies > 0)
            {
                int xpWon = Mathf.FloorToInt(GameData.s.settings.xpEarnedForGoal * (numEnemies + 1));
                xpWon = Mathf.RoundToInt(xpWon * GameData.s.settings.earnXPcoef);
                if (BotManager.s && BotManager.s.bots.Count > 0)
                {
                    xpWon = Mathf.RoundToInt(xpWon * .1f);
                }
                g.client.addXPearned(xpWon);
                g.gameManager.informXPEarned(Mathf.FloorToInt(xpWon * Game.xpCoef), "Goal");
            }
        } // goalWon

        /// <summary>
        /// Credits the goal to the enemy team locally, with no scorer, before telling the others.
        /// </summary>
        public void goalLose()
        {
            g.addTeamGoal(g.client.enemyTeamNameEnum,null);

            photonView.RPC("RPCGoalLose", PhotonTargets.Others, g.client.photonID, SoccarBall.s.tf.position);
        } // goalLose

        /// <summary>
        /// Mirrors goalLose on other clients. If the sender is unknown, the ball is sent to the
        /// closest goal unless it is already in goal mode. Otherwise the ball enters the goal of
        /// the team opposite the sender, and the sender's enemy team gets the point.
        /// </summary>
        [PunRPC]
        void RPCGoalLose(int photonID, Vector3 goalPos)
        {
            Player player = g.getPlayerWithPhotonID(photonID);
            print("RPCGoalLose");
            if (!player)
            {
                Debug.Log("RPCGoalLose:Warning:  a car is missing: " + photonID);

                if (!SoccarBall.s.inGoalMode)
                {
                    SoccarBall.s.hitClosestGoal();
                }

                return;
            }

            SoccarBall.s.hitGoal((player.teamNameEnum == TeamName.Red) ? TeamName.Blue : TeamName.Red, goalPos);
            g.addTeamGoal(player.enemyTeamNameEnum, null);
        }

        /// <summary>
        /// Mirrors goalWon on other clients. The scorer is set as the ball's toucher. The ball
        /// enters a goal only if not already in goal mode, with the scorer's own team passed to
        /// hitGoal. The scorer's goalsWon and team score go up.
        /// </summary>
        [PunRPC]
        void RPCGoalWon(int photonID, Vector3 goalPos)
        {
            Player player = g.getPlayerWithPhotonID(photonID);
            print("RPCGoalWon");
            if (!player)
            {
                Debug.Log("RPCGoalWon:Warning:  a car is missing: " + photonID);

                if (!SoccarBall.s.inGoalMode)
                {
                    SoccarBall.s.hitClosestGoal();
                }

                return;
            }

            SoccarBall.s.assignToucher(player);

            print("SoccarBall.s.inGoalMode=" + SoccarBall.s.inGoalMode);
            if (!SoccarBall.s.inGoalMode)
            {
                print("playerStriker.teamNameEnum: " + player.teamNameEnum);
                SoccarBall.s.hitGoal((player.teamNameEnum == TeamName.Red) ? TeamName.Red : TeamName.Blue, goalPos);
            }

            player.goalsWon++;
            g.addTeamGoal(player.teamNameEnum, player); 
        }




        // THIS IS EXCLUSIVELY DONE BY THE DRIVER KICKING, CLIENTSIDE OR BOT
        public void touchBall(Vector3 vel, Vector3 angVel, Vector3 pos)
        {
            // The kicking client has already moved its own ball, so only the others receive the
            // new velocity, spin and position.
            photonView.RPC("RPCTouchBall", PhotonTargets.Others, g.client.photonID, vel, angVel, pos);
        }

        /// <summary>
        /// RPCTouchBall; Executed by every client but the toucher - towards updating SoccarBall.s with touch information
        /// </summary>
        [PunRPC]
        void RPCTouchBall(int photonID, Vector3 vel, Vector3 angVel, Vector3 pos, PhotonMessageInfo info)
        {
            // Messages older than the last accepted one are dropped; equal timestamps still pass.
            if (prevTouchBallTime > info.timestamp)
                return;

            prevTouchBallTime = info.timestamp;

            Player player = g.getPlayerWithPhotonID(photonID);

            if (!player)
            {
                Debug.Log("RPC:Warning:  a car is missing: " + photonID);
                return;
            }

            // Assign toucher
            SoccarBall.s.assignToucher(player);

            // The delay since sending is passed so the ball can be placed further along. E.g.
            // PhotonNetwork.time 120.35 and timestamp 120.25 give 0.1 s.
            float latencyAdjust = (float)(PhotonNetwork.time - info.timestamp);

            SoccarBall.s.updatePhysics(vel, angVel, pos, latencyAdjust);
        }


        /// <summary>
        /// OBSOLETE
        /// </summary>
        [PunRPC]
        void RPCUpdateBallAccordingToMasterToucher(Vector3 vel, Vector3 angVel, Vector3 pos, PhotonMessageInfo info)
        {
            // Same stale-message guard and latency adjustment as RPCTouchBall, but tracked with
            // prevMasterTouchTime and without a toucher.
            if (prevMasterTouchTime > info.timestamp)
            {
                db.p("OOPS!  This message is old:  " + (prevTouchBallTime - info.timestamp));
                return;
            }

            prevMasterTouchTime = info.timestamp;

            float latencyAdjust = (float)(PhotonNetwork.time - info.timestamp);

            SoccarBall.s.updatePhysics(vel, angVel, pos, latencyAdjust);
        }


        /// <summary>
        /// Tries to seat player view _playerViewID in car _netID through CarManager. Only when that
        /// succeeds is RPCmasterInsertPlayer sent to the others, so they apply the same seating; a
        /// failure is only logged.
        /// </summary>
        [PunRPC]
        void RPCenterCar(int _netID, int _playerViewID)
        {

            print("EnterCar Step 2 - 1/2");

            if (CarManager.s.insertPlayer(_netID, _playerViewID))
            {
                print(">>>>>>>>>>>>>>>>>>>> SUCCESS!!!");
                print("EnterCar Step 2 - 2/2 MasterClient:RPCenterCar:netID=" + _netID + "  _playerViewID=" + _playerViewID);
                photonView.RPC("RPCmasterInsertPlayer", PhotonTargets.Others, _netID, _playerViewID); // update car position and drivingSoldierID synchronization
            }
            else
            {
                print(">>>>>>>>>>>>>>>>>>>> FAILURE!!!");
            }
        } // RPCenterCar

        [PunRPC]
        void RPCmasterInsertPlayer(int _netID, int _playerViewID)
        {
            print("RPCmasterInsertPlayer:" + _netID + ":" + _playerViewID);

            // If another player was confirmed in the car this client thinks it is driving, the
            // local client exits first, then the confirmed driver is inserted.
            if (g.hasClient && _playerViewID != g.client.photonID && g.client.drivingCar != null && g.client.drivingCar.netID == _netID)
            {
                print("PROBLEM!  Another player has got to the car we are driving FIRST!  EJECT!!");
                g.client.soldier.driver.clientExitCar(false);
            }
            CarManager.s.insertPlayer(_netID, _playerViewID);

        }   // RPCmasterInsertPlayer

        /// <summary>
        /// Same pattern as RPCenterCar for leaving a car: the exit is applied here and forwarded
        /// only when CarManager.exitPlayer succeeds.
        /// </summary>
        [PunRPC]
        void RPCexitCar(int _netID, int _playerViewID, bool carIsExploding)
        {
            if (CarManager.s.exitPlayer(_netID, _playerViewID, carIsExploding))
            {
                print("MasterClient:RPCexitCar:netID=" + _netID + "  _playerViewID=" + _playerViewID);
                photonView.RPC("RPCmasterExitPlayer", PhotonTargets.Others, _netID, _playerViewID, carIsExploding); // update soldier and car position and drivingSoldierID synchronization
            }
        } // RPCexitCar

        [PunRPC]
        void RPCmasterExitPlayer(int _netID, int _playerViewID, bool carIsExploding)
        {
            print("RPCmasterExitPlayer:" + _netID + ":" + _playerViewID + ":" + carIsExploding);
            // Applies the confirmed exit, including whether the car is exploding.
            CarManager.s.exitPlayer(_netID, _playerViewID, carIsExploding);
        }   // RPCmasterExitPlayer

        /// <summary>
        /// For PROTECTED messages not intended towards anyone - like gold fights
        /// </summary>
        [PunRPC]
        void ReceiveProtectedChatMessage(string text, string login, string ip, PhotonMessageInfo info)
        {
            // Messages from logins in phpLogin.blockedLogins are dropped; all others add their
            // text to the chat.
            if (phpLogin.blockedLogins.Contains(login))
            {
                print("Login blocked");
                return;
            }
            mgChat.s.AddMessage(text);
        }

        #region Serialization

        /// <summary>
        /// Set on the first received stream packet; until then FixedUpdate leaves remote transforms
        /// alone.
        /// </summary>
        private bool hasReceivedNetState = false;
        /// <summary>
        /// Only one group is filled per received packet: the car values while the receiver sees the
        /// player in a car, otherwise the soldier inputs. The other group keeps its last values.
        /// </summary>
        float correctThrottle;
        float correctEngineThrottle;
        float correctSteer;
        bool correctTurboActive;
        float correctInputVertical;
        float correctInputSideways;
        bool correctInputIsSprinting;
        bool correctInputIsJumping;
        bool correctInputIsCrouching;

        /// <summary>
        /// Streams one player's state at Photon's send rate. Writer and reader must use the same
        /// order and types: position, rotation, angular velocity, velocity, aim, then four car
        /// values or five soldier inputs. Both sides choose by player.isInCar, so they must agree
        /// whether the player is driving or the casts fail.
        /// </summary>
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            // During a soccar goal, non-client players (remote or bot) stop: their car's
            // velocities are zeroed and nothing is written or read.
            if (GameData.s.settings.isSoccarGame && SoccarBall.s.inGoalMode && !player.isClient)
            {
                player.drivingCar.rb.linearVelocity = Vector3.zero;
                player.drivingCar.rb.angularVelocity = Vector3.zero;
                return;
            }


            // Send Data
            
            if (stream.isWriting)
            {
                if (player.isInCar)
                {
                    mgCar playerCar = player.drivingCar;

                    stream.SendNext(playerCar.tf.position);

                    stream.SendNext(playerCar.tf.rotation);
                    stream.SendNext(playerCar.rb.angularVelocity);
                    stream.SendNext(playerCar.rb.linearVelocity);
                    stream.SendNext(playerCar.gun.aimPos);
                    
                    stream.SendNext(playerCar.throttle);
                    stream.SendNext(playerCar.engineThrottle);
                    stream.SendNext(playerCar.steer);
                    stream.SendNext(playerCar.turboActive);

                    // While recording, the owner also stores a State snapshot stamped with server
                    // time into RecPlayer.
                    if (GameManager.s.isRecording)
                    {
                        State newState = new State();
                        newState.time = PhotonNetwork.ServerTimestamp;

                        newState.pos = playerCar.tf.position.ToVec3();
                        newState.rot = playerCar.tf.eulerAngles.ToVec3();
                        newState.vel = playerCar.rb.linearVelocity.ToVec3();
                        newState.angVel = playerCar.rb.angularVelocity.ToVec3();
                        newState.aimPos = playerCar.gun.aimPos.ToVec3();

                        newState.throttle = playerCar.throttle;
                        newState.engineThrottle = playerCar.engineThrottle;
                        newState.steer = playerCar.steer;
                        newState.turboActive = playerCar.turboActive;
                        recPlayer.addState(newState);
                    }
                }
                else // ISINCAR == FALSE
                {
                    stream.SendNext(player.curEntity.tf.position);
                    stream.SendNext(player.curEntity.tf.rotation);
                    stream.SendNext(player.curEntity.rb.angularVelocity);
                    stream.SendNext(player.curEntity.rb.linearVelocity);
                    stream.SendNext(player.curEntity.gun.aimPos);

                    //SOLDIER SPECIFIC:
                    stream.SendNext(player.soldier.controller.inputVertical);
                    stream.SendNext(player.soldier.controller.inputSideways);
                    stream.SendNext(player.soldier.controller.inputIsSprinting);
                    stream.SendNext(player.soldier.controller.inputIsJumping);
                    stream.SendNext(player.soldier.controller.inputIsCrouching);
                }
            } // stream.writing 
            else // Receive - stream.isWriting == false
            {
                // Set before reading, so FixedUpdate may start lerping on its next step.
                hasReceivedNetState = true; // once so far received
                correctPlayerPos = (Vector3)stream.ReceiveNext();
                correctPlayerRot = (Quaternion)stream.ReceiveNext();
                correctPlayerAngularVel = (Vector3)stream.ReceiveNext();
                correctPlayerVel = (Vector3)stream.ReceiveNext();
                correctAimPos = (Vector3)stream.ReceiveNext();

                if (player.isInCar)
                {
                    correctThrottle = (float)stream.ReceiveNext();
                    correctEngineThrottle = (float)stream.ReceiveNext();
                    correctSteer = (float)stream.ReceiveNext();
                    correctTurboActive = (bool)stream.ReceiveNext();
                }
                else
                {
                    correctInputVertical = (float)stream.ReceiveNext();
                    correctInputSideways = (float)stream.ReceiveNext();
                    correctInputIsSprinting = (bool)stream.ReceiveNext();
                    correctInputIsJumping = (bool)stream.ReceiveNext();
                    correctInputIsCrouching = (bool)stream.ReceiveNext();
                }

                if (GameManager.s.isRecording)
                {
                    State newState = new State();
                    newState.time = PhotonNetwork.ServerTimestamp;
                    newState.pos = correctPlayerPos.ToVec3();
                    newState.rot = correctPlayerRot.eulerAngles.ToVec3();
                    newState.vel = correctPlayerVel.ToVec3();
                    newState.angVel = correctPlayerAngularVel.ToVec3();
                    newState.aimPos = correctAimPos.ToVec3();

                    // Car fields are recorded even for a soldier; they then hold the last values
                    // received while the player was in a car.
                    newState.throttle = correctThrottle;
                    newState.engineThrottle = correctEngineThrottle;
                    newState.steer = correctSteer;
                    newState.turboActive = correctTurboActive;
                    recPlayer.addState(newState);
                }              

                // Velocities and inputs are applied once per packet here, while the position is
                // eased toward the target every physics step in FixedUpdate.
                updateNetPlayer();
            } // Receive!
        } // OnPhotonSerializeView
        #endregion Serialization

        /// <summary>
        /// Copies received state onto remote player copies only; single-player games, bots and
        /// objects this client owns return at once. Aim is always applied. Velocities (and soldier
        /// inputs) are applied only when the body isn't kinematic. Car control values are applied
        /// whenever the player is in a car.
        /// </summary>
        void updateNetPlayer()
        {
            if (Game.isSinglePlayer || player.isBot)
                return;
            
            if (photonView == null || photonView.isMine)
            {
                return;
            }

            // Move a destroyed car out of the way
            if( player.isInCar && !player.drivingCar.isAlive)
            {
                // The target becomes 1000 units straight down; since that far exceeds the teleport
                // threshold, FixedUpdate snaps the dead car away.
                correctPlayerPos = (Vector3.down * 1000);
            }

            player.curEntity.gun.aimPos = correctAimPos;
            // Any nonzero steer or throttle from the last car values counts as activity for this
            // remote player.
            if (correctSteer != 0 || correctThrottle != 0)
            {
                player.timeOfLastActivity = Time.time;
            }

            if (player.isInCar)
            {
                mgCar car = player.drivingCar;
                if (!car.rb.isKinematic)
                {
                    car.rb.linearVelocity = correctPlayerVel;
                    car.rb.angularVelocity = correctPlayerAngularVel;
                }
                car.throttle = correctThrottle;
                car.engineThrottle = correctEngineThrottle;
                car.muTurboActive = correctTurboActive;
                car.steer = correctSteer;
            }
            else
            {
                if (!player.curEntity.rb.isKinematic)
                {
                    player.curEntity.rb.linearVelocity = correctPlayerVel;
                    player.curEntity.rb.angularVelocity = correctPlayerAngularVel;

                    player.soldier.controller.inputVertical = correctInputVertical;
                    player.soldier.controller.inputSideways = correctInputSideways;
                    player.soldier.controller.inputIsSprinting = correctInputIsSprinting;
                    player.soldier.controller.inputIsJumping = correctInputIsJumping;
                    player.soldier.controller.inputIsCrouching = correctInputIsCrouching;
                }
            }
        } //updateNetPlayer

        /// <summary>
        /// Moves remote players toward the last received position every physics step; the local
        /// client and bots are skipped. The lerp fraction is Time.fixedDeltaTime × the car or
        /// soldier rate. E.g. 0.02 × 1 closes 0.2 of a 10-unit gap per step.
        /// </summary>
        void FixedUpdate()
        {
            // update transform's according to last information received from other clients
            if (player.isClient || player.isBot)
                return;

            if (!hasReceivedNetState)
            {
                return; // WAIT for network state
            }

            PlayerEntity pentity = player.curEntity;
            if (pentity == null || pentity.tf == null)
                return;

            // A gap of at least teleportPosThreshold is treated as a jump and snapped to at once,
            // instead of being smeared over many steps.
            if (Vector3.Distance(pentity.tf.position, correctPlayerPos) < GameData.s.settings.teleportPosThreshold)
            {
                float lerpRate = (player.isInCar) ? carLerpRate : soldierLerpRate;
                pentity.tf.position = Vector3.Lerp(pentity.tf.position, correctPlayerPos, Time.fixedDeltaTime * lerpRate);
            }
            else
            {
                pentity.tf.position = correctPlayerPos;
            }
            // Rotation always lerps at a fraction of Time.fixedDeltaTime × 2, e.g. 0.04 per step
            // at 0.02 s, with no snap.
            pentity.tf.rotation = Quaternion.Lerp(pentity.tf.rotation, correctPlayerRot, Time.fixedDeltaTime * 2);

        }

    } // mgNetPlayer
}
