/*
 * Relays a player's car events (entering, leaving, starting a race, finishing) either to the
 * Photon master client by RPC or, offline, to local game code. In multiplayer with networking on,
 * enterCar and exitCar keep the "drivingCarID" custom property in step with the RPC they send.
 * rankWon and rankWonBot share the static Game.rankCount, so finishing order is set by call order.
 * When the local player finishes first, rankWonBot also advances per-login progress counters kept
 * in PlayerPrefs.
 */
using Zalritor;
using Zalritor.Core.Keys;
using UnityEngine;

namespace Zalritor
{
    public class NetCar : MonoBehaviour
    {
        Game g;
		[HideInInspector] public int drivingCarID;
		[HideInInspector] public PlayerEntity car;

        /// <summary>
        /// Caches the game singleton and this object's PlayerEntity; every method below reads them.
        /// </summary>
        void Awake() {
			g = Game.s;
			car=GetComponent<PlayerEntity>();
		}

		public void enterCar(PlayerEntity _car){
			print ("Enter STEP 1 - 1/2 - NetCar: enterCar");

			if(Game.isMultiplayer && !Game.netOff){
				print ("Enter STEP 1 - 2/2 - NetCar: enterCar");
				print ("PhotonNetwork.masterClient="+PhotonNetwork.masterClient?.ToString()+":"+PhotonNetwork.masterClient.UserId);
				print (_car+":"+_car.player+":"+_car.player.netPlayer+":"+_car.player.netPlayer.photonView);
				// The property holds the car's netID as text; exitCar resets it to "0" when the
				// player leaves.
				GameManager.s.setMyCustomProp("drivingCarID", _car.netID.ToString());
				_car.player.netPlayer.photonView.RPC("RPCenterCar", PhotonTargets.MasterClient, _car.netID,_car.player.netPlayer.photonView.viewID);
			}
		}

		public void exitCar(PlayerEntity _car, bool carIsExploding){
			print ("Local exitCar()  viewID="+_car.player.netID);
			if(Game.isMultiplayer && !Game.netOff){
				_car.player.netPlayer.photonView.RPC("RPCexitCar", PhotonTargets.MasterClient, _car.netID,_car.player.netPlayer.photonView.viewID, carIsExploding);
				GameManager.s.setMyCustomProp("drivingCarID", "0");
			}
		}

		public void startRace(){
			print ("NetCar: startRace()");

	        // Upgrades are applied only for the local client's car, before the race is started on
	        // any path below.
	        if(car.player.isClient && Game.upgradesEnabled){
		        car.assignUpgrades(phpLogin.getUpgradesList(phpLogin.getUpgradesTxt()));
			}

			if(Game.isMultiplayer){
				// Only the master client sends RPCstartRace, to all players; other clients send
				// nothing here.
				if(PhotonNetwork.isMasterClient){
					car.player.netPlayer.photonView.RPC("RPCstartRace", PhotonTargets.All, new object[0]);
				}
			}
			else{
				(g.gameManager as GameManagerRace).StartRace();
			}
		}


		/////////////////////

		public void rankWon(){
			g.gameManager.finish();

			// With networking on, the master client is sent this player's photonID and elapsed
			// time; otherwise ranking is done locally through rankWonBot.
			if(Game.isMultiplayer && !Game.netOff){
				print ("XXXX CALL RPCrankWon!");
				car.player.netPlayer.photonView.RPC("RPCrankWon", PhotonTargets.MasterClient, g.client.photonID,g.elapsedTime);
			}
			else{
				print ("SINGLEPLAYER: rankWonBot: g.player.photonID="+g.client.photonID);
				rankWonBot(g.client.photonID);
			}
		}

	    public void rankWonBot(int rankWonPhotonID){
			// Incremented before use, so the first finisher gets rank 1 and the second gets rank
			// 2.
			Game.rankCount++;
			print("rankWonBot() > Game.rankCount="+Game.rankCount);

		    // Progress is saved only when the local player finishes first.
		    if(rankWonPhotonID == g.client.photonID && Game.rankCount == 1){
                int playerRacesWon = 1 + PlayerPrefs.GetInt(PlayerPrefsKeys.PerLoginRacesWon(phpLogin.formLogin), 0);
			    PlayerPrefs.SetInt(PlayerPrefsKeys.PerLoginRacesWon(phpLogin.formLogin), playerRacesWon);
                print ("INCREMENTING "+phpLogin.formLogin+"-playerRacesWon >> "+ playerRacesWon);
     
			    int phasesCompleted = PlayerPrefs.GetInt(PlayerPrefsKeys.PerLoginLevelPhasesCompleted(phpLogin.formLogin, Game.curMapLevelNum), 0);
			    // Advances by at most one per win. With 2 phases completed and chosenPhase 5, the
			    // stored value becomes 3, not 5.
			    if(phasesCompleted < Game.chosenPhase){
					phasesCompleted++;
					PlayerPrefs.SetInt(PlayerPrefsKeys.PerLoginLevelPhasesCompleted(phpLogin.formLogin, Game.curMapLevelNum), phasesCompleted);
					print("!!! INCREMENTING Game.chosenPhase:"+Game.chosenPhase+" phasesCompleted >> "+phasesCompleted);

			    	PlayerPrefs.SetInt(PlayerPrefsKeys.PerLoginLevelPrevPhaseSelected(phpLogin.formLogin, Game.curMapLevelNum), Game.kPhaseKillAll);
				}	

			    print ("Game.curMapLevelNum="+Game.curMapLevelNum);
			    int numberOfRacesDone = PlayerPrefs.GetInt(PlayerPrefsKeys.PerLoginNumberOfRacesDone(phpLogin.formLogin), 0);
			    // Also advances one step at most: 0 races done on level 3 becomes 1.
			    if(numberOfRacesDone < Game.curMapLevelNum){
					numberOfRacesDone++;
					PlayerPrefs.SetInt(PlayerPrefsKeys.PerLoginNumberOfRacesDone(phpLogin.formLogin), numberOfRacesDone);
					print("!!! INCREMENTING Game.curMapLevelNum:"+Game.curMapLevelNum+" numberOfRacesDone >> "+numberOfRacesDone);
				}
				
			}

			print (Game.rankCount+". rankWonBot:"+rankWonPhotonID);
			// Rank and time are stored on the car the finishing player is driving.
			mgCar rankWonCar = g.getPlayerWithPhotonID(rankWonPhotonID).drivingCar;
			rankWonCar.rankWon = Game.rankCount;
			rankWonCar.rankWonElapsedTime = g.elapsedTime;

			g.gameManager.updateCarInfo (rankWonCar);

			print ("BOT! ---RPCrankWonInform-----------");

			print ("BOT! rankWonCarName:"+rankWonPhotonID);
			print ("BOT! rankWon:"+rankWonCar.rankWon);
			print ("BOT! rankWonElapsedTime:"+rankWonCar.rankWonElapsedTime);

			string rankStr="";
            // Ranks 1 to 3 get their own suffix and any other rank gets "th", so rank 4 shows as
            // "4th".
            switch(Game.rankCount){
            	case 1: rankStr = "1st"; break;
            	case 2: rankStr = "2nd"; break;
            	case 3: rankStr = "3rd"; break;
            	default: rankStr = Game.rankCount+"th"; break;
            }

			string gridDisplay = rankWonCar.player.nickname+" finished "+rankStr+" place!";
			g.inform(gridDisplay, 4f);

			// The list is re-sorted after each finish so the new rank is taken into account.
			g.gameManager.sortThePlayerList();
		}


	}
}
