/*
 * Lets a player report another. showMainPanel lists one button per non-bot other player. A click
 * on an unreported player switches to a confirm view with a single button, and confirming sends
 * the report to that player's object and raises OnClose. The cancel button also raises OnClose,
 * which the owner uses to hide the panel. Both views build their buttons in btnsContainer, which
 * is emptied before each rebuild.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Zalritor
{
    public class ReportPanel : MonoBehaviour
    {

        public GameObject panel;
        public GameObject selectPlayerPanel;
        public GameObject confirmPanel;
        public Transform btnsContainer;

        public Button btnCancel;
        public Button reportPlayerBtnPrefab;
        public Button confirmPlayerBtnPrefab;

        [NonSerialized]
        public UnityEvent OnClose = new UnityEvent();

        private void Awake(){
            btnCancel.onClick.AddListener(() => {
                OnClose.Invoke();
            });
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so old buttons still sit under the
        /// container while the new ones are added.
        /// </summary>
        private void clearBtnsContainer(){
            foreach (Transform child in btnsContainer) {
                Destroy(child.gameObject);
            }
        }


        public void showMainPanel(){

            panel.SetActive(true);
            confirmPanel.SetActive(false);
            selectPlayerPanel.SetActive(true);

            clearBtnsContainer();

            foreach(Player p in Game.s.otherPlayers){
                // Declared inside the loop so each click handler captures its own player.
                Player confirmPlayer;
                if(!p.isBot) {
                    Button btn = Instantiate(reportPlayerBtnPrefab);
                    btn.transform.parent = btnsContainer;
                    // Reported players show a marker instead of their level and are not
                    // interactable, so they can't be picked again from this list.
                    btn.GetComponentInChildren<Text>().text = p.nickname + ((!p.reported)? " - [" + p.curLevel + "]" : "  [REPORTED]");
                    btn.interactable = !p.reported;

                    confirmPlayer = p;
                    btn.GetComponentInChildren<BlockChatBtn>().assignOffender(confirmPlayer);
                    if(btn.interactable){
                        btn.onClick.AddListener(() => {
                            showConfirmPanel(confirmPlayer);
                        });
                    }

                    AnalyzePlayerBtn analyzeBtn = btn.GetComponentInChildren<AnalyzePlayerBtn>();
                    if(analyzeBtn){
                        // The analyze control stays visible only for moderators.
                        if(SuperChat.s.isMod) {
                            analyzeBtn.assignPlayer(confirmPlayer);
                        } else {
                            analyzeBtn.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }


        private void showConfirmPanel(Player confirmPlayer) {
            selectPlayerPanel.SetActive(false);
            confirmPanel.SetActive(true);

            clearBtnsContainer();
            Button btn = Instantiate(confirmPlayerBtnPrefab);
            btn.transform.parent = btnsContainer;
            btn.GetComponentInChildren<Text>().text = confirmPlayer.nickname + " - [" + confirmPlayer.curLevel + "]" + "\nIs Causing Trouble";

            btn.onClick.AddListener(() => {
                sendReport(confirmPlayer);
            });
        }


        private void sendReport(Player reportPlayer){
            Game.s.inform("Reporting " + reportPlayer.nickname);
            // Delivered through SendMessage to components on the player's object that have a
            // sendReport method taking a string.
            reportPlayer.gameObject.SendMessage("sendReport", "cheating");
            // Marks the player so the next listing shows them as reported.
            reportPlayer.reported = true;
            OnClose.Invoke();
        }


    }
}
