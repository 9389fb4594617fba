/*
 * Sends one "SpeedHack" report about the local player when a speed hack is signalled, then loads
 * the "Banned" scene. OnSpeedHackDetected goes through sendReport, which sets reported so later
 * signals do nothing. The sendingReport coroutine waits for a local client before it builds the
 * form. The local player is named as both reporter and reported.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace Zalritor
{   
	public class HackOffSpeed : Photon.PhotonMonoBehaviour
    {
        public bool reported;
        Game g;
        bool isSendingReport;

        void Start()
        {
            g = Game.s;
        }

        public void OnSpeedHackDetected()
        {
            if(!reported)
                sendReport("SpeedHack");
        }

        public void sendReport(string type)
        {
            if (isSendingReport)
                return;

            if(gameObject == null)
            {
                print("Speed report ignored because the gameObject HackOffSPeed is attached to does not exist!");
                return;
            }

            isSendingReport = true;
            StartCoroutine(sendingReport(type));
            // Set just after the coroutine starts, so repeated signals are dropped even before the
            // request finishes.
            reported = true;
        }
        
        IEnumerator sendingReport(string type)
        {
            if (g == null)
                yield return new WaitForSeconds(0.5f);

            // Polls every half second until a local client exists, because the form reads its
            // nickname, level and XP.
            while (!g.hasClient)
                yield return new WaitForSeconds(0.5f);

            WWWForm form = new WWWForm();
            form.AddField("login", phpLogin.formLogin);
            form.AddField("reportLogin", phpLogin.formLogin);
            form.AddField("type", type);
            form.AddField("nickname", g.client.nickname);
            form.AddField("level", g.client.curLevel);
            // Outside multiplayer there is no HackOff speed and no Photon upgrades to read, so
            // "N/A" is sent instead.
            form.AddField("reportSpeed", Game.isMultiplayer ? g.client.GetComponent<HackOff>().topAvgSpeed.ToString(): "N/A");
            form.AddField("reportLevel", g.client.curLevel);
            form.AddField("reportXP", g.client.curXP);
            form.AddField("game", GameData.s.settings.title);
            if(PhotonNetwork.room != null)
                form.AddField("room", PhotonNetwork.room.name);
            string reportUpgrades = "N/A";
            if(Game.isMultiplayer)
                reportUpgrades = g.client.netPlayer.photonView.owner.customProperties["upgrades"].ToString();
            form.AddField("reportUpgrades", reportUpgrades);
            form.AddField("reportNickname", g.client.nickname);
            // Sends the login stored under "PL" by an earlier report on this device, then stores
            // the current login for the next one.
            form.AddField("previousLogin", PlayerPrefs.GetString("PL"));
            PlayerPrefs.SetString("PL", phpLogin.formLogin);
            string chatStr = "";
            for(int i = mgChat.s.messages.Count -1; i >= 0; i--)
                chatStr += mgChat.s.messages[i];
            form.AddField("chat", chatStr);

            UnityWebRequest www = UnityWebRequest.Post(GameData.s.settings.host + "/g/" + GameData.s.settings.title + "/" + GameData.s.settings.phpFolder + "/" + "reportPlayer.php", form);
            yield return www.SendWebRequest();
            isSendingReport = false;

            // The scene is loaded once the request completes, whether or not it succeeded.
            SceneManager.LoadScene("Banned");
        }
    }
}
