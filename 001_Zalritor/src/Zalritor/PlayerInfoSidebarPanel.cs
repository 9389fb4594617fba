/*
 * Shows each player's nickname in the next free text slot of a red or blue team panel, rebuilding
 * every slot from a list of tags. The first addTag call runs init. init caches the Text children
 * of both panels, adds a hidden flag icon under each one in Capture the Flag mode, and starts a
 * once-per-second refresh. Callers keep the returned tag and pass it back to removeTag. updateUI
 * reads its nickname and showFlag on every pass, and addTag leaves the nickname empty. Slot order
 * within a team follows insertion order, and players beyond the number of slots are not shown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
    /// <summary>
    /// Record read by the sidebar for one player; teamName "red" selects the red panel and any
    /// other value selects the blue one.
    /// </summary>
    public class PlayerInfoSidebarData{
        public Player player;
        public string nickname = "";
        public string teamName = "";
        public bool showFlag;
        public bool isClient = false;
    }

    /// <summary>
    /// Builds and updates the player info stacked panels on the UI screen.
    /// </summary>
    public class PlayerInfoSidebarPanel : MonoBehaviour
    {
        public Transform panelRedTeam;
        public Transform panelBlueTeam;
        /// <summary>
        /// Kept in insertion order; a player's position here decides its slot within its team
        /// panel.
        /// </summary>
        private List<PlayerInfoSidebarData> playerInfoTags;
        private Text[] playerInfoTxtsRed;
        private Text[] playerInfoTxtsBlue;
        private int cInfoTxtRed = 0;
        private int cInfoTxtBlue = 0;
        private bool inited = false;



        /// <summary>
        /// Blanks every slot so scene placeholder text never shows before init.
        /// </summary>
        public void Start () {
            for (int i = 0; i < panelRedTeam.childCount; i++) {
                panelRedTeam.GetChild(i).GetComponent<Text> ().text = "";
            }
            for (int i = 0; i < panelBlueTeam.childCount; i++) {
                panelBlueTeam.GetChild (i).GetComponent<Text> ().text = "";
            }
        }

        public void init() {
            inited = true;

            playerInfoTags = new List<PlayerInfoSidebarData> ();
            playerInfoTxtsRed = new Text[panelRedTeam.childCount];

            for (int i = 0; i < panelRedTeam.childCount; i++) {
                playerInfoTxtsRed [i] = panelRedTeam.GetChild (i).GetComponent<Text> ();
                playerInfoTxtsRed[i].text = "";
                // Red slots get the blue flag icon as their first child; updateUI and clearUI
                // treat child 0 of each slot as this icon.
                if (Game.arenaMode == ArenaMode.CaptureTheFlag) {
                    GameObject cloneIconFlag = Instantiate (CanvasGame.s.flagIconBluePrefab);
                    cloneIconFlag.transform.SetParent(playerInfoTxtsRed[i].transform, false);
                    cloneIconFlag.SetActive (false);
                }
            }

            playerInfoTxtsBlue = new Text[panelBlueTeam.childCount];
            for (int i = 0; i < panelBlueTeam.childCount; i++) {
                playerInfoTxtsBlue [i] = panelBlueTeam.GetChild (i).GetComponent<Text> ();
                playerInfoTxtsBlue[i].text = "";

                if (Game.arenaMode == ArenaMode.CaptureTheFlag) {
                    GameObject cloneIconFlag = Instantiate (CanvasGame.s.flagIconRedPrefab);
                    cloneIconFlag.transform.SetParent(playerInfoTxtsBlue[i].transform, false);
                    cloneIconFlag.SetActive (false);
                }
            }

            // Refreshes every second, so tag fields changed elsewhere appear without an explicit
            // call.
            InvokeRepeating ("updateUI", 0, 1f);
        }

        public PlayerInfoSidebarData addTag(string _teamName, Player player) {
            if (!inited) {
                init();
            }

            //check dupe
            foreach (PlayerInfoSidebarData _playerInfoTag in playerInfoTags) {
                // A player already listed gets back the same tag, so repeated calls never take a
                // second slot.
                if (_playerInfoTag.player == player) { return _playerInfoTag; }
            }


            PlayerInfoSidebarData playerData;
            if (_teamName == "red") {
                playerData = new PlayerInfoSidebarData ();
            } else {
                playerData = new PlayerInfoSidebarData ();
            }
            playerData.player = player;
            playerData.teamName = _teamName;
            // Only the client's own entry is later drawn in the brightened team color.
            playerData.isClient = player.isClient;

            playerInfoTags.Add (playerData);
            updateUI ();

            return playerData;
        }

        /// <summary>
        /// Clears the flag and redraws before removing the tag, then wipes and redraws so the
        /// remaining players move up into the freed slot.
        /// </summary>
        public void removeTag(PlayerInfoSidebarData _playerInfoTag) {
            _playerInfoTag.showFlag = false;
            updateUI ();
            playerInfoTags.Remove (_playerInfoTag);
            clearUI ();
            updateUI ();
        }

        /// <summary>
        /// Empties every slot and hides its first child, which is the flag icon when one exists;
        /// null entries are skipped.
        /// </summary>
        private void clearUI(){
            foreach (Text infoTxt in playerInfoTxtsRed) {
                if (infoTxt) {
                    infoTxt.text = "";
                    if(infoTxt.transform.childCount > 0){
                        infoTxt.transform.GetChild (0).gameObject.SetActive (false);
                    }
                }
            }
            foreach (Text infoTxt in playerInfoTxtsBlue) {
                if (infoTxt) {
                    infoTxt.text = "";
                    if(infoTxt.transform.childCount > 0){
                        infoTxt.transform.GetChild (0).gameObject.SetActive (false);
                    }
                }
            }
        }

        /// <summary>
        /// Slot counters restart from zero on each pass, so the nth red tag fills red slot n-1.
        /// Example: tags red A, blue B, red C put A in red slot 0, C in red slot 1 and B in blue
        /// slot 0.
        /// </summary>
        private void updateUI(){
            clearUI ();

            cInfoTxtRed = 0;
            cInfoTxtBlue = 0;

            foreach (PlayerInfoSidebarData _playerTag in playerInfoTags) {
                if (_playerTag != null) {
                    if (_playerTag.teamName == "red") {
                        cInfoTxtRed += 1;
                        // With only two red slots, a third red player raises the counter to 3 and
                        // is skipped rather than drawn.
                        if (cInfoTxtRed <= playerInfoTxtsRed.Length) {
                            if (playerInfoTxtsRed [cInfoTxtRed-1] == null) {
                                print("RedTag " + cInfoTxtRed + "  is Null");
                                // A null slot still uses up its index, so the next red player goes
                                // to the following slot.
                                continue;
                            }
                            if (Game.arenaMode == ArenaMode.CaptureTheFlag) {
                                GameObject _flag = playerInfoTxtsRed [cInfoTxtRed - 1].transform.GetChild (0).gameObject;
                                _flag.SetActive (false);
                                if (_playerTag.showFlag) {
                                    _flag.SetActive (true);
                                }
                            }

                            playerInfoTxtsRed [cInfoTxtRed-1].text = _playerTag.nickname;

                            // highlight client
                            var c = GameData.s.settings.colorTeamRed;
                            if(_playerTag.isClient) {
                                // The client's own name is drawn in the team color multiplied by 2
                                // so it stands out.
                                playerInfoTxtsRed[cInfoTxtRed-1].color = c*2f;
                            } else { 
                                playerInfoTxtsRed [cInfoTxtRed -1].color = c;
                            }
                        }

                    } else {
                        cInfoTxtBlue += 1;
                        if (cInfoTxtBlue <= playerInfoTxtsBlue.Length) {
                            if (playerInfoTxtsBlue [cInfoTxtBlue-1] == null) {
                                print("BlueTag " + cInfoTxtBlue + "  is Null"); 
                                continue;
                            }
                            if (Game.arenaMode == ArenaMode.CaptureTheFlag) {
                                GameObject _flag = playerInfoTxtsBlue [cInfoTxtBlue - 1].transform.GetChild (0).gameObject;
                                _flag.SetActive (false);
                                if (_playerTag.showFlag) {
                                    _flag.SetActive (true);
                                }
                            }

                            playerInfoTxtsBlue [cInfoTxtBlue-1].text = _playerTag.nickname;

                            // highlight client
                            var c = GameData.s.settings.colorTeamBlue;
                            if(_playerTag.isClient) {
                                playerInfoTxtsBlue[cInfoTxtBlue-1].color = c*2f;
                            } else { 
                                playerInfoTxtsBlue [cInfoTxtBlue -1].color = c;
                            }
                        }
                    }
                }
            }
        }
    }
}
