/*
 * Lets the local user block chat from another player. A click removes that player's existing
 * messages from the chat view, adds their login to phpLogin.blockedLogins and posts a block
 * command to the PHP chat endpoint. The offender is either assigned directly or looked up by
 * offenderPhotonID when the click happens. A failed request takes the login back out of the list.
 * A successful request, or an offender without a login, disables the button and relabels it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Zalritor
{
    public class BlockChatBtn : MonoBehaviour
    {
        /// <summary>
        /// Lookup key, read only when no Player was assigned before the click.
        /// </summary>
        public int offenderPhotonID = -1;
        private Button btn;

        private Player offender;

        private void Awake()
        {
            btn = GetComponent<Button>();

            btn.onClick.AddListener(handleBtnClicked);
        }

        public void assignOffender(Player otherPlayer)
        {
            offender = otherPlayer;
            // A login that is already blocked makes the button start disabled.
            if (phpLogin.blockedLogins.Contains(otherPlayer.netPlayer.login))
            {
                setIsBlocked();
            }
        }

        private void setIsBlocked()
        {
            btn.interactable = false;
            btn.GetComponentInChildren<Text>().text = "blocked";
        }

        private void handleBtnClicked()
        {
            print("btn=" + btn);
            print(GetHashCode() + " offender=" + offender);
            StartCoroutine(blockChatter());
        }

        private IEnumerator blockChatter()
        {
            //take care of null case here
            if (offender == null)
            {
                offender = Game.s.getPlayerWithPhotonID(offenderPhotonID);
            }

            string login = offender.netPlayer.login;

            mgChat.s.removeMsgsWithNick(offender.nickname);

            string url = phpLogin.phpPath + phpLogin.phpChat;

            WWWForm form = new WWWForm();
            form.AddField("formLogin", phpLogin.formLogin);
            form.AddField("command", "block");
            // With an empty login no request is sent, so the block is only the local message
            // removal plus the disabled button.
            if (login.Length > 0)
            {
                form.AddField("msgLogin", login);
                // The login is added before the request, so the list shows the block at once; the
                // error branch below removes it again.
                phpLogin.blockedLogins.Add(login);
            }
            else
            {
                Game.s.informBottom("You will no longer see messages from " + offender.nickname + "!", 2);
                setIsBlocked();
                yield break;
            }

            using UnityWebRequest www = UnityWebRequest.Post(url, form);
            yield return www.SendWebRequest();
            if (www.hasError())
            {
                print(url + " : " + www.error + " : " + www.downloadHandler.text);
                phpLogin.blockedLogins.Remove(login);
                Game.s.inform("OOPS!  The Chat Block Failed!  Please contact:  support@studio.example");
                yield break;
            }
            else
            {
                Game.s.informBottom("You will no longer see messages from " + offender.nickname + "!", 2);
                setIsBlocked();
            }
        }
    }
}
