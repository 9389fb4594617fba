/*
 * Runs the in-game pause menu. A toggle key flips visibility, which shows the button and
 * player-info panels, fills in the XP figures, sets the cursor and can freeze time. Start connects
 * each button to its handler. The graphics and report subpanels replace the button panel while
 * they are open, and closing the report panel hides the whole menu. Switching team,
 * self-destructing and going to the lobby all hide the menu first. The steering inversion
 * preference is read from PlayerPrefs in Awake and written back under the same key on each toggle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor
{
    [RequireComponent (typeof(GraphicsPanel))]
    public class PauseMenuPanel : MonoBehaviour
    {
        /// <summary>
        /// Set to the last instance that ran Awake; other code reaches the menu through it.
        /// </summary>
        public static PauseMenuPanel s;
        /// <summary>
        /// When true, showing the menu sets Time.timeScale to 0 and hiding it restores the value
        /// captured in Start.
        /// </summary>
        public bool pauseTime = false;
        public GameObject btnsPanel;
        private GraphicsPanel graphicsPanel;
        private ReportPanel reportPanel;

        [Space(15f)]
        public Button btnContinue;
        public Button btnGraphics;
        public Button btnSwitchTeam;
        public Button btnSelfDestruct;
        public Button btnSteeringInvert;
        public Button btnLobby;
        public Button btnReport;

        [NonSerialized]
        [Space(15)]
        public bool isVisible = false;

        [NonSerialized]
        public bool graphicsControlEnabled = false;

        [Header("Player Info Panel")]
        public GameObject playerInfoPanel;
        public Slider slider_XP;
        public Text tLevel;
        public Text tNeed;
        public Text tXP;

        private float origTimeScale = 1.0f;


        void Awake(){
            s = this;
            graphicsPanel = GetComponent<GraphicsPanel>();
            reportPanel = GetComponent<ReportPanel>();
            // The graphics feature counts as enabled only if its button starts active in the
            // scene; Start reads this flag to decide whether to connect the graphics panel.
            graphicsControlEnabled = btnGraphics.gameObject.activeSelf;
            // A missing key reads as 0, so steering starts non-inverted until the player toggles
            // it.
            GameData.s.settings.invertBackwardsSteering = PlayerPrefs.GetInt("invertBackwardsSteering") > 0;
            updateSteeringPrefUI();
            print("invertBackwardsSteering : " + GameData.s.settings.invertBackwardsSteering);
        }


        void Start(){
            // Captured only once, so a timeScale changed elsewhere after Start is replaced by this
            // value on the next hide.
            if(pauseTime){ origTimeScale = Time.timeScale; }

            if(graphicsControlEnabled){
                btnGraphics.onClick.AddListener( ()=>{showGraphicsPanel(true);} );
                graphicsPanel.OnClose.AddListener( ()=>{showGraphicsPanel(false);} );
            }

            if(btnReport){
                btnReport.onClick.AddListener( ()=>{showReportPanel(true);} );
            }
            // This close hook is registered even without a report button, so this object needs a
            // ReportPanel component.
            reportPanel.OnClose.AddListener( ()=>{showReportPanel(false);} );

            btnContinue.onClick.AddListener( ()=>{setVisible(false);} );

            if(btnSwitchTeam){ btnSwitchTeam.onClick.AddListener( ()=>{switchTeam();} ); }
            if(btnSelfDestruct){ btnSelfDestruct.onClick.AddListener( ()=>{selfDestroy();} ); }
            if(btnSteeringInvert){ btnSteeringInvert.onClick.AddListener( invertSteering ); }
            btnLobby.onClick.AddListener( ()=>{gotoLobby();} );
            Game.s.OnTeamStatsChanged.AddListener(HandleTeamStatsChanged);
        }

        private void HandleTeamStatsChanged()
        {
            if(!Game.s.hasClient){ return; }

            // In multiplayer the switch button is usable only when GetWeakerTeam names the other
            // team. Its label is blanked while the button is disabled.
            if(Game.isMultiplayer){
                if(Game.s.client.teamNameEnum == TeamName.Blue) {
                    btnSwitchTeam.interactable = GameManager.s.GetWeakerTeam(Game.s.client.teamNameEnum) == TeamName.Red; 
                } else {
                    btnSwitchTeam.interactable = GameManager.s.GetWeakerTeam(Game.s.client.teamNameEnum) == TeamName.Blue; 
                }
                btnSwitchTeam.GetComponentInChildren<Text>(true).text = btnSwitchTeam.interactable ? "Switch Team" : "";
            }
        }



        private void invertSteering() {
            bool curInvertPref = GameData.s.settings.invertBackwardsSteering;
            GameData.s.settings.invertBackwardsSteering = !curInvertPref;
            PlayerPrefs.SetInt("invertBackwardsSteering", (!curInvertPref)? 1 : 0 );
            print("SET invertBackwardsSteering=" + PlayerPrefs.GetInt("invertBackwardsSteering") );
            updateSteeringPrefUI();
        }

        private void updateSteeringPrefUI() {
            if(btnSteeringInvert) {
                btnSteeringInvert.GetComponentInChildren<Text>().text = "Steering " + ((GameData.s.settings.invertBackwardsSteering)? "Inverted" : "Normal");
            }
        }

        private void showGraphicsPanel(bool toggle){
            btnsPanel.SetActive(!toggle);
            graphicsPanel.panel.SetActive(toggle);
        }

        private void showReportPanel(bool toggle) {
            btnsPanel.SetActive(!toggle);
            reportPanel.panel.SetActive(toggle);
            if(toggle){
                reportPanel.showMainPanel();
            } else {
                // Closing the report panel closes the whole menu, while closing the graphics panel
                // returns to the buttons.
                setVisible(false);
            }
        }

        private void switchTeam(){
            setVisible(false);
            GameManager.s.LeaveRoom(true);
        }

        private void selfDestroy(){
            setVisible(false);
            Game.s.client.selfDestroy();
        }

        private void gotoLobby(){
            setVisible(false);
            GameManager.s.LeaveRoom();
        }


        /// <summary>
        /// All visibility changes go through here. The state is mirrored into Game, both subpanels
        /// are closed on hide, and the cursor and time scale follow the new state.
        /// </summary>
        private void setVisible(bool visible){
            isVisible = visible;
            Game.s.pauseMenuVisible = isVisible;
            btnsPanel.SetActive(isVisible);
            playerInfoPanel.SetActive(isVisible);
            if(isVisible){
                if(Game.s.hasClient){
                    // Opening the menu resets the client's current gun if it has one.
                    if(Game.s.client.curEntity.gun){ Game.s.client.curEntity.gun.reset(); }
                    updatePlayerInfoPanel();
                }
            } else {
                graphicsPanel.panel.SetActive(false);
                reportPanel.panel.SetActive(false);
            }
            Game.s.setCursor(isVisible);

            if(pauseTime){
                Time.timeScale = (isVisible)? 0.0f : origTimeScale;
            }
        }



        /// <summary>
        /// Derives the level from total XP, then the progress between that level's threshold and
        /// the next. Example: with thresholds 100 and 250 and XP 160, Need shows 90 scaled by
        /// xpCoef and the slider shows 60 / 150 = 0.4.
        /// </summary>
        private void updatePlayerInfoPanel(){
            int XP = Game.s.client.curXP;
            int curLevel = Game.calcLevel(XP);

            int curXP = Game.calcXPNeededForLevel(curLevel);
            int nextXP = Game.calcXPNeededForLevel(curLevel+1);
            int XP2nextLevel = Mathf.FloorToInt(nextXP - XP);

            int xpPtsPast = XP - curXP;
            int xpPtsNeeded = (nextXP - curXP);


            string curLvlStr = curLevel.ToString("#,#");
            // The "#,#" format turns zero into an empty string, so "0" is set explicitly.
            if(curLevel == 0){ curLvlStr = "0"; }
            tLevel.text = "Level: " + curLvlStr;

            string xpStr = "0";
            if(XP > 0){ xpStr = Mathf.FloorToInt(XP*Game.xpCoef).Commas(); }
            tXP.text = "XP: " + xpStr;


            tNeed.text = "Need: " + Mathf.FloorToInt(XP2nextLevel*Game.xpCoef).Commas();

            if(slider_XP){
                slider_XP.gameObject.SetActive(true);
                slider_XP.value = (float)xpPtsPast / (float)xpPtsNeeded;
            }
        }


        void Update(){
            // Escape, backtick or F1 each toggle visibility.
            if(Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown( "`" ) || Input.GetKeyDown(KeyCode.F1)){ setVisible(!isVisible); }
        }
    }
}
