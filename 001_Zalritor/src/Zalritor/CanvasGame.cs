/*
 * Central HUD controller for the game scene, reached through the static s. Awake registers the
 * instance and hides the instructions panel, and also the fullscreen button if Game disables it.
 * init later shows the instructions, sets the version text and starts a once-per-second slowUpdate
 * that refreshes FPS, ping and the fullscreen button. showChooseTeam stores a callback, and
 * chooseTeam hands the picked team to it. updateStats writes goals, kills or flags depending on
 * the game type.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Zalritor
{
    public class CanvasGame : MonoBehaviour
    {
        /// <summary>
        /// Both Awake and init assign this, so the last instance to run either one is the one
        /// others reach.
        /// </summary>
        public static CanvasGame s;

        Game g;

        /// <summary>
        /// Taken from this same GameObject in Awake.
        /// </summary>
        [HideInInspector]
        public PlayerInfoSidebarPanel infotags;

        public GameObject healthBar;
        public RectTransform healthRect;

        [Space(10)]
        public GameObject panelBlackCover;
        public GameObject centeredReticle;
        public GameObject carDash;
        public GameObject panelMoreGames;

        public GameObject panelTeamInfo;

        private GameObject panelInst;
        public Button bFullscreen;

        [Space(10)]
        public GameObject flagIconBluePrefab;
        public GameObject flagIconRedPrefab;

        [Space(10)]
        public Text ammoTxt;
        public Text txtFlagsRed;
        public Text txtFlagsBlue;
        public Text txtKillsRed;
        public Text txtKillsBlue;
        public Text txtGoalsRed;
        public Text txtGoalsBlue;

        [Space(10)]
        public Text txtClock;
        public Text txtAltitude;
        public Text tVersion;
        public Text tFPS;
        public Text tInfoCenter;
        public Text tXPmsg;

        [Space(10)]
        public GameObject dbPanel;
        public Text dbLogTxt;
        public Text pingTxt;

        public GameObject chooseTeamPanel;

        public delegate void onChooseTeam(string teamName);

        /// <summary>
        /// Stored by showChooseTeam and called once by chooseTeam with the picked team name.
        /// </summary>
        private onChooseTeam onChooseTeamCallback;
        // unscaledTime at which the choose-team panel was last shown;
        // used to eat any click echo that triggers the handler on the
        // same frame the panel just became visible.
        private float chooseTeamShownAt = -1f;

        private void Awake()
        {
            s = this;

            g = Game.s;

            // Passing true includes inactive children, so the panel is found even when it is
            // disabled in the scene.
            var instPanel = gameObject.GetComponentInChildren<InstructionsPanel>(true);
            if (instPanel)
            {
                panelInst = instPanel.gameObject;
            }

            if (panelInst)
            {
                panelInst.SetActive(false);
            }

            infotags = GetComponent<PlayerInfoSidebarPanel>();

            if (!g.fullscreenBtnEnabled)
            {
                bFullscreen.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Reads Game.s again, so it also works if Game was not yet set when Awake ran.
        /// </summary>
        public void init(GameManager gameManager = null)
        {
            s = this;

            g = Game.s;

            if (panelInst)
            {
                panelInst.SetActive(true);
            }

            if (tVersion)
            {
                tVersion.text = "v" + Game.displayVersion;
            }

            txtClock.text = "";

            bFullscreen.onClick.AddListener(() => setFullScreen()); // also when slowUpdate shows it later, once windowed
            if (!g.fullscreenBtnEnabled || Screen.fullScreen)
            {
                bFullscreen.gameObject.SetActive(false);
            }

            // A delay of 0 runs the first refresh right away, then once every second.
            InvokeRepeating("slowUpdate", 0, 1f);
        }

        public void showChooseTeam(onChooseTeam onChooseTeamCallback)
        {
            chooseTeamPanel.SetActive(true);

            this.onChooseTeamCallback = onChooseTeamCallback;
            chooseTeamShownAt = Time.unscaledTime;

            // Selectables in the new Input System still process Submit
            // events while the cursor is unlocked; a lingering click on
            // a survivor Button would fire its onClick on the same frame
            // that our click handler shows this panel, selecting a team
            // and skipping the picker. Clear any carried selection.
            if (UnityEngine.EventSystems.EventSystem.current != null) {
                UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            }
        }

        public void chooseTeam(string teamName)
        {
            // Example: if the panel opened at unscaledTime 10.0, a pick at 10.1 is dropped (0.1 <
            // 0.25) and the panel stays open, while a pick at 10.3 goes through; -1 turns the
            // guard off.
            if (chooseTeamShownAt >= 0f && Time.unscaledTime - chooseTeamShownAt < 0.25f) {
                print("chooseTeam ignored (panel just opened, stray submit guard): " + teamName);
                return;
            }
            print("chooseTeam: " + teamName);
            // Resetting here means a later call with no new showChooseTeam is not blocked by an
            // old timestamp.
            chooseTeamShownAt = -1f;
            chooseTeamPanel.SetActive(false);
            // Depends on showChooseTeam having stored a callback first.
            onChooseTeamCallback.Invoke(teamName);
        }

        private void slowUpdate()
        {
            // Brings the button back once the player leaves fullscreen, for example after pressing
            // Esc.
            if (g.fullscreenBtnEnabled && !Screen.fullScreen)
            {
                bFullscreen.gameObject.SetActive(true);
            }

            tFPS.text = Mathf.RoundToInt(Framerate.s.fpsAvg).ToString();

            // Ping is only shown while inside a Photon room; otherwise the old value stays.
            if (PhotonNetwork.room != null)
            {
                pingTxt.text = PhotonNetwork.GetPing().ToString();
            }
        }

        public void setFullScreen()
        {
            g.applyPlayerPreferredScreenResolutionToFullScreen();
            bFullscreen.gameObject.SetActive(false);
        }

        public void userPressedEsc()
        {
            // Frees the cursor so the player can reach the UI.
            Cursor.lockState = CursorLockMode.None;
            g.setCursor(true);
        }

        /// <summary>
        /// Shows the info panel, which shows what team you are on, kills, and links to web features.
        /// </summary>
        public void showPanelTeamInfo(bool show)
        {
            panelTeamInfo.SetActive(show);
        }

        public void showHealthBar(bool b)
        {
            healthBar.SetActive(b);
        }

        public virtual void updateStats()
        {
            // Soccar games only show goals; the kill and flag texts are left as they were.
            if (GameData.s.settings.isSoccarGame) {
                txtGoalsRed.text = g.teamRedGoals.ToString();
                txtGoalsBlue.text = g.teamBlueGoals.ToString();
                return;
            }

            txtKillsRed.text = g.teamRedKills.ToString();
            txtKillsBlue.text = g.teamBlueKills.ToString();

            // Flag counts are updated only in Capture the Flag.
            if (Game.arenaMode == ArenaMode.CaptureTheFlag) {
                txtFlagsRed.text = g.teamRedFlags.ToString();
                txtFlagsBlue.text = g.teamBlueFlags.ToString();
            }
        }

        public void UpdateAltitude(float altitude)
        {
            if (txtAltitude) {
                // Rounded to the nearest whole number, then formatted by the Commas extension.
                txtAltitude.text = Mathf.RoundToInt(altitude).Commas();
            }
        }
    }
}
