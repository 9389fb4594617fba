/*
 * One chat message entry, holding its sender data and a menu of moderation actions. Clicking the
 * entry toggles the options and admin panels, and moving the pointer off it closes them. Start
 * decides which actions appear: Block only on other users' messages, Delete on your own messages
 * or for moderators, and Kick and Ban only for moderators on other users' messages. Each action
 * starts SuperChat.modCmd with this entry. The entry removes itself from SuperChat.msgBtns when
 * destroyed.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Zalritor
{
    public class MsgBtn : MonoBehaviour, IPointerExitHandler
    {
        public GameObject optionsPanel;
        public GameObject adminPanel;
        public Button delBtn;
        public Button kickBtn;
        public Button banBtn;
        public Button blockBtn;
        /// <summary>
        /// These fields are filled at runtime, not in the inspector; login must be set before Start
        /// reads it.
        /// </summary>
        [NonSerialized] public int id;
        [NonSerialized] public string login;
        [NonSerialized] public string nickname;
        [NonSerialized] public int ban;

        private string _msgTxt;

        public string msgText
        {
            get { return _msgTxt; }
            set
            {
                _msgTxt = value;
                inputField.text = value;
                inputField.enabled = true;
                // Turns the field off again one second later; each new set queues another delayed
                // call.
                Invoke("disableInputField", 1);
            }
        }

        private bool inAdminMode;
        private bool inOptionsMode;
        private Button btn;
        public InputField inputField;

        void Awake()
        {
            btn = GetComponent<Button>();
            // This listener is added in Awake, so on each click it runs before handleBtnClicked,
            // which Start adds.
            btn.onClick.AddListener(() =>
            {
                inputField.enabled = true;
            });
        }

        // Start is called before the first frame update
        void Start()
        {
            bool isMyMsgBtn = (login == phpLogin.formLogin);

            btn.onClick.AddListener(handleBtnClicked);

            if (!isMyMsgBtn)
            {
                blockBtn.onClick.AddListener(() => { StartCoroutine(SuperChat.s.modCmd(this, "block")); });
            }
            else
            {
                blockBtn.gameObject.SetActive(false);
            }

            // The single | gives the same result as || here, because both sides are plain bools.
            if (SuperChat.s.isMod | isMyMsgBtn)
            {
                delBtn.onClick.AddListener(() =>
                {
                    StartCoroutine(SuperChat.s.modCmd(this, "delete"));
                });
            }
            else
            {
                delBtn.gameObject.SetActive(false);
            }

            // Moderators never get Kick or Ban on their own messages, and non-moderators never get
            // them at all.
            if (!SuperChat.s.isMod | isMyMsgBtn)
            {
                kickBtn.gameObject.SetActive(false);
                banBtn.gameObject.SetActive(false);
                return;
            }

            kickBtn.onClick.AddListener(() => { StartCoroutine(SuperChat.s.modCmd(this, "kick")); });
            banBtn.onClick.AddListener(() => { StartCoroutine(SuperChat.s.modCmd(this, "ban")); });
        }

        private void disableInputField()
        {
            inputField.enabled = false;
        }

        private void handleBtnClicked()
        {
            // Both flags flip together, so the two panels open and close as a pair.
            setAdminMode(!inAdminMode);
            setOptionsMode(!inOptionsMode);
        }

        private void setOptionsMode(bool isActive)
        {
            inOptionsMode = isActive;
            optionsPanel.SetActive(isActive);
        }

        private void setAdminMode(bool isActive)
        {
            inAdminMode = isActive;
            adminPanel.SetActive(isActive);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (inAdminMode)
            {
                setAdminMode(false);
            }

            if (inOptionsMode)
            {
                setOptionsMode(false);
            }

            // Leaving the entry also switches off the field that a click enabled.
            inputField.enabled = false;
        }

        private void OnDestroy()
        {
            SuperChat.s.msgBtns.Remove(this);
        }
    }

    /// <summary>
    /// A [Serializable] record with public fields, which Unity serializers such as JsonUtility can
    /// fill; it carries the same sender fields as MsgBtn plus ip and msg.
    /// </summary>
    [Serializable]
    internal class ChatData
    {
        public int id;
        public string ip;
        public string login;
        public string nickname;
        public string msg;
        public int ban;
    }
}
