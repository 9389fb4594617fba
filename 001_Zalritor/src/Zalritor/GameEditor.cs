/*
 * Provides debug controls for the running game in the Unity editor through a singleton
 * MonoBehaviour. Each editor frame, Update applies persistent settings (zero turbo burn,
 * artificial CPU lag, a target frame rate), then reads modifier-key hotkeys that call the public
 * cheat methods. Each method checks the Game, BotManager, FlagManager, GameData or Admin
 * singletons it needs and returns silently when they are missing. The botManager reference is
 * found in Start, so bot methods do nothing until Start has run. The last four methods are
 * described as used in QA tests, and two of them return anonymous objects that describe the
 * outcome.
 */
using UnityEngine;

namespace Zalritor {
    public class GameEditor : MonoBehaviour {
        /// <summary>
        /// When true, Update sets the controlled entity's turboJuiceBurnRate to zero on every
        /// editor frame; Shift-T flips it through ToggleInfiniTurbo.
        /// </summary>
        [Tooltip("Shift-T")]
        public bool infiniTurbo;
        public bool debugGuns;
        /// <summary>
        /// Starts true and holds the state last set by ToggleBots, which flips it before applying
        /// it to the bots.
        /// </summary>
        private bool botsEnabled = true;
        public bool dbResultsScreen;
        /// <summary>
        /// Zero or below leaves Application.targetFrameRate alone, so setting this back to 0 keeps
        /// whatever rate was applied last.
        /// </summary>
        public int targetFPS;
        /// <summary>
        /// Number of square roots spent per Update to slow each frame, e.g. 1000000 adds a million
        /// Mathf.Sqrt calls, timed between db.benchStart and db.benchStop.
        /// </summary>
        public int forceLag;
        private BotManager botManager;
        /// <summary>
        /// Set on the first successful MaxUpgrades and never cleared, so upgrades are maxed at most
        /// once per component lifetime.
        /// </summary>
        private bool upgradesMaxed = false;
        /// <summary>
        /// Unity does not serialize these two fields, so they start false on every run and are not
        /// shown in the Inspector.
        /// </summary>
        [System.NonSerialized]
        public bool disableBotShooting;
        [System.NonSerialized]
        public bool pretendSlowFPS;

        // SING
        public static GameEditor s;


        // EDITOR
        public int editorTestMapID;






        // ----------------------------------------------
        // Awake
        // ----------------------------------------------
        void Awake() {
            // The singleton is assigned before the enable check, so s is set even in builds where
            // the component disables itself.
            s = this;

            // No Editor? Don't be slow.
            if(!Application.isEditor && !Application.productName.Contains("TEST")) {
                // A disabled component gets no Update calls, and its Start waits until it is
                // enabled, so botManager stays null and the bot methods return early; other public
                // methods can still be called through s.
                this.enabled = false;
            }
        }


        // ----------------------------------------------
        // Start
        // ----------------------------------------------
        void Start() {
            botManager = GameObject.FindObjectOfType<BotManager>();
        }


        // ----------------------------------------------
        // Update
        // ----------------------------------------------
        void Update() {
            // A build whose product name contains "TEST" keeps the component enabled, but this
            // guard still stops all toggles and hotkeys outside the editor.
            if(!Application.isEditor)
                return;

            // Reapplied every frame, so a new entity or a reset rate is zeroed again; turning
            // infiniTurbo off does not restore the previous rate.
            if(infiniTurbo && null != Game.s && null != Game.s.client && null != Game.s.client.curEntity) {
                Game.s.client.curEntity.turboJuiceBurnRate = 0;
            }





            // LAG
            if(forceLag > 0) {
                db.benchStart();
                for(int i = 0; i < forceLag; i++) {
                    // The result is thrown away; the loop only uses up CPU time.
                    Mathf.Sqrt(i);
                }
                db.benchStop("");
            }






            // TARGET FPS
            if(targetFPS > 0 && Application.targetFrameRate != targetFPS) {
                // Compared first so the rate is written only when it differs.
                Application.targetFrameRate = targetFPS;
            }









            // Are we typing a message? If so, don't listen for hotkeys.
            if(null != Game.s && Game.s.isChatFocused)
                return;


            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
            // Either Shift or Alt counts as the command modifier, but some keys need a specific
            // one: H needs Alt, F, T and M need Shift, and X needs none.
            bool cmdKey = shift || alt;


            // Kill client
            if(Input.GetKeyDown(KeyCode.K) && cmdKey) {
                KillClient();
            }


            // Kinematicize
            if(Input.GetKeyDown(KeyCode.L) && cmdKey) {
                ToggleClientKinematic();
            }


            // Hurt client
            if(Input.GetKeyDown(KeyCode.H) && alt) {
                HurtClient();
            }


            // HURT LOTS
            if(Input.GetKeyDown(KeyCode.I) && cmdKey) {
                MakeClientInvincible();
            }


            // BOTS Toggle
            if(Input.GetKeyDown(KeyCode.B) && cmdKey) {
                ToggleBots();
            }


            // Fake slow FPS
            if(Input.GetKeyDown(KeyCode.F) && shift) {
                TogglePretendSlowFPS();
            }


            // DISABLE BOT SHOOTING
            if(Input.GetKeyDown(KeyCode.X)) {
                // With no modifier, every X press outside chat flips bot shooting.
                ToggleBotShooting();
            }


            // END ROUND
            if(Input.GetKeyDown(KeyCode.Q) && cmdKey) {
                ForceEndRound();
            }


            // GRAB FLAG
            if(Input.GetKeyDown(KeyCode.G) && cmdKey) {
                GrabEnemyFlag();
            }


            // INFINI TURBO
            if(Input.GetKeyDown(KeyCode.T) && shift) {
                ToggleInfiniTurbo();
            }


            // MAX UPGRADES
            if(Input.GetKeyDown(KeyCode.M) && shift) {
                MaxUpgrades();
            }


            // TOGGLE CONSOLE
            if(Input.GetKeyDown(KeyCode.C) && cmdKey) {
                ToggleConsole();
            }


            // CLEAR CONSOLE
            if((Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.C)) && shift) {
                // Ctrl+Shift+C also meets the console-toggle test above, because Shift counts as
                // cmdKey, so the same frame toggles the console first and then clears it; only
                // Left Control is checked.
                ClearConsole();
            }
        }




        public void KillClient() {
            if(null == Game.s || null == Game.s.client || null == Game.s.client.curEntity)
                return;
            // Removes 100 health with no injury cause.
            Game.s.client.curEntity.addHealth(-100, PlayerEntity.InjuryCause.None);
        }










        public void ToggleClientKinematic() {
            if(null == Game.s || null == Game.s.client || null == Game.s.client.curEntity)
                return;
            // Flips the rigidbody between kinematic and physics-driven on each call.
            Game.s.client.curEntity.rb.isKinematic = !Game.s.client.curEntity.rb.isKinematic;
        }










        public void HurtClient() {
            if(null == Game.s || null == Game.s.client || null == Game.s.client.curEntity)
                return;
            Game.s.client.curEntity.addHealth(-25, PlayerEntity.InjuryCause.None);
        }










        public void MakeClientInvincible() {
            if(null == Game.s || null == Game.s.client || null == Game.s.client.curEntity)
                return;
            print("GameEditor: Invincible Client");
            // Sets armorCoef to 0; no method here sets it back.
            Game.s.client.curEntity.armorCoef = 0;
        }










        public void ToggleBots() {
            if(null == botManager || null == botManager.bots)
                return;

            // The flag is flipped first, so every bot object and BotManager.s.isActive receive the
            // same new value.
            botsEnabled = !botsEnabled;
            print("GameEditor: botsEnabled=" + botsEnabled);

            foreach(var bot in botManager.bots) {
                bot.curEntity.gameObject.SetActive(botsEnabled);
            }

            BotManager.s.isActive = botsEnabled;
        }










        public void TogglePretendSlowFPS() {
            pretendSlowFPS = !pretendSlowFPS;
            print("pretendSlowFPS: " + pretendSlowFPS);
        }










        public void ToggleBotShooting() {
            disableBotShooting = !disableBotShooting;
            print("disableBotShooting: " + disableBotShooting);
        }










        public void ForceEndRound() {
            if(null == Game.s || null == Game.s.gameManager)
                return;
            print("GameEditor: Force End-Round");
            // The remaining time is set to zero before endRound is called, and masterClientIsReady
            // is cleared only after it returns.
            Game.s.curTimeLeft = 0;
            Game.s.endRound();
            Game.s.gameManager.masterClientIsReady = false;
        }










        public void GrabEnemyFlag() {
            if(null == Game.s || null == Game.s.client || null == Game.s.client.curEntity)
                return;

            if(null == FlagManager.s)
                return;

            // An enemy team name of "blue" selects flagBlue; any other value, including null,
            // selects flagRed.
            Game.s.client.curEntity.grabFlag(Game.s.client.enemyTeamName == "blue" ? FlagManager.s.flagBlue : FlagManager.s.flagRed);
        }









        public void ToggleInfiniTurbo() {
            infiniTurbo = !infiniTurbo;
        }









        public void MaxUpgrades() {
            if(null == Game.s || null == Game.s.client || null == Game.s.client.curEntity)
                return;
            if(null == GameData.s)
                return;
            if(upgradesMaxed == false) {
                upgradesMaxed = true;

                // Rather than muck with our own array, we'll cheat a bit:                
                int lvl = GameData.s.settings.maxUpgradeLevelPerStat;
                // Passes a new array of seven equal levels, e.g. a per-stat maximum of 5 gives
                // {5,5,5,5,5,5,5}.
                Game.s.client.curEntity.assignUpgrades(new int[] { lvl, lvl, lvl, lvl, lvl, lvl, lvl });

                print("EDITOR: Maximized Upgrades");
            }
        }









        public void ToggleConsole() {
            if(null == Admin.s)
                return;
            print("GameEditor: Toggle Console");
            Admin.s.toggleConsole();
        }









        public void ClearConsole() {
            if(null == Admin.s)
                return;
            print("GameEditor: Clear Console");
            Admin.s.clearConsole();
        }






        // ----------------------------------------------
        // Queries!
        // ----------------------------------------------

        // Used in QA tests.
        public void TeleportToEnemyBase() {
            if(null == Game.s || null == Game.s.client || null == Game.s.client.curEntity)
                return;
            if(null == FlagManager.s)
                return;

            // Picks the flag the same way as GrabEnemyFlag, but returns early if that flag is
            // null.
            Flag enemyFlag = Game.s.client.enemyTeamName == "blue" ? FlagManager.s.flagBlue : FlagManager.s.flagRed;
            if(null == enemyFlag)
                return;

            // Moves the transform directly to the flag's position and leaves rotation and the
            // rigidbody unchanged.
            Game.s.client.curEntity.transform.position = enemyFlag.transform.position;
            print("GameEditor: Teleported client to enemy base");
        }











        // Used in QA tests.
        public void KillAllBots() {
            if(null == botManager || null == botManager.bots)
                return;

            foreach(var bot in botManager.bots) {
                if(null != bot && null != bot.curEntity) {
                    // Bots that are null or have no entity are skipped.
                    bot.curEntity.addHealth(-9999, PlayerEntity.InjuryCause.None);
                }
            }
            print("GameEditor: Killed all bots");
        }





    













        // Used in QA tests. Instantiates a networked player.
        // Returns an anonymous result object with spawned=true/false and details or reason.
        public object SpawnNetworkBotCheat() {
            // Failures return spawned=false with a reason, checked in this order: no-game,
            // not-in-room, no-player-prefab.
            if(null == Game.s || null == Game.s.gameManager) {
                return new { spawned = false, reason = "no-game" };
            }
            if(!PhotonNetwork.inRoom) {
                return new { spawned = false, reason = "not-in-room" };
            }

            GameObject prefab = Game.s.gameManager.playerPrefab;
            if(null == prefab) {
                return new { spawned = false, reason = "no-player-prefab" };
            }

            Vector3 spawnPos;
            Quaternion spawnRot;

            // Prefer spawning near the local player
            if(null != Game.s.client && null != Game.s.client.curEntity) {
                Transform clientTf = Game.s.client.curEntity.tf;
                // Places the bot 8 units to the client's right and 2 units up, e.g. a client at
                // the origin facing +Z gives (8, 2, 0), with the client's rotation.
                spawnPos = clientTf.position + clientTf.right * 8f + Vector3.up * 2f;
                spawnRot = clientTf.rotation;
            } else if(null != botManager && null != botManager.redSpawnTF) {
                // Without a local entity, uses the red spawn transform, and if that is missing, a
                // point 5 units above the origin.
                spawnPos = botManager.redSpawnTF.position;
                spawnRot = botManager.redSpawnTF.rotation;
            } else {
                spawnPos = Vector3.up * 5f;
                spawnRot = Quaternion.identity;
            }

            // Instantiate the player prefab
            var go = PhotonNetwork.Instantiate(prefab.name, spawnPos, spawnRot, 0, null);
            print("GameEditor: SpawnNetworkBotCheat instantiated " + prefab.name);

            // instance is null when PhotonNetwork.Instantiate returns no object, and pos repeats
            // the chosen spawn point.
            return new {
                spawned = true,
                cmd = "spawnNetworkBot",
                prefab = prefab.name,
                instance = null != go ? go.name : null,
                pos = new { x = spawnPos.x, y = spawnPos.y, z = spawnPos.z }
            };
        }












        // Used in QA tests. Request a measured ping from the peer.
        public object PingPeerCheat() {
            if(!PhotonNetwork.inRoom) {
                return new { ok = false, cmd = "pingPeer", reason = "not-in-room" };
            }

            int ts = PhotonNetwork.ServerTimestamp;
            // Broadcast ping timestamp to all peers.
            NetworkProvider.Current.RaiseEvent(199, ts, RaiseEventTarget.All, false);
            // timestamp is the server-clock value sent with event 199, while sent_at is the local
            // UTC time as an ISO 8601 string, so the two come from different clocks.
            return new { ok = true, cmd = "pingPeer", timestamp = ts, sent_at = System.DateTime.UtcNow.ToString("o") };
        }






    }
}
