/*
 * Runs slash commands typed into chat and returns true when a command was recognised. Anyone can
 * toggle or clear the console. The other commands need phpLogin.isAdmin; they teleport the
 * player's entity to a team spawn or flag, or flip GameManager recording. The static accessor
 * creates an Admin object on first use if none has been assigned.
 */
using UnityEngine;

namespace Zalritor
{

    public class Admin : MonoBehaviour
    {
        private static Admin _s;
        public static Admin s
        {
            get
            {
                if (_s == null) { _s = new GameObject("Admin").AddComponent<Admin>(); }
                return _s;
            }
            set
            {
                _s = value;
            }
        }

        public bool processChatCmd(string cmd)
        {
            if (cmd == "/c") { toggleConsole(); return true; }
            if (cmd == "/cc") { clearConsole(); return true; }

            // For non-admins, every command past this point returns false, the same result as an
            // unknown command.
            if (!phpLogin.isAdmin) { return false; }

            if (cmd == "/tbr")
            {
                Game.s.client.curEntity.tf.position = GameObject.Find("spawnPos_red").transform.position;
                // Teleporting to a team spawn also deactivates that team's force field object when
                // it is found by name.
                GameObject.Find("ForceField-red")?.gameObject.SetActive(false);
                return true;
            }
            if (cmd == "/tbb")
            {
                Game.s.client.curEntity.tf.position = GameObject.Find("spawnPos_blue").transform.position;
                GameObject.Find("ForceField-blue")?.gameObject.SetActive(false);
                return true;
            }
            if (cmd == "/tfb")
            {
                Game.s.client.curEntity.tf.position = FlagManager.s.flagBlue.tf.position;
                return true;
            }
            if (cmd == "/tfr")
            {
                Game.s.client.curEntity.tf.position = FlagManager.s.flagRed.tf.position;
                return true;
            }
            if (cmd == "/rec")
            {
                GameManager.s.isRecording = !GameManager.s.isRecording;
                print("isRecording = " + GameManager.s.isRecording);
                return true;
            }

            return false;
        }
        public void toggleConsole() { CanvasGame.s.dbPanel.SetActive(!CanvasGame.s.dbPanel.GetActive()); }
        public void clearConsole() { CanvasGame.s.dbLogTxt.text = ""; }
    }

}
