/*
 * Keeps the chat log shown in the HUD and sends typed lines over Photon. AddMessage and
 * removeMsgsWithNick change the messages list, and updateMessagesDisplay rebuilds the text and
 * scrolls down through the messagesTxt setter. Update turns the Return key into focusing and
 * sending. SendChat passes text to admin commands, or adds the nickname and sends it by RPC on the
 * local player's view. The static s is set in Awake unless networking is off.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System; 

namespace Zalritor
{
	public class mgChat : MonoBehaviour
	{
		public static mgChat s;
		Game g;
		public UnityEngine.UI.Text chatText;
		public UnityEngine.UI.ScrollRect scrollRect;	
		public UnityEngine.UI.InputField inputField;
		public List<string> messages = new List<string>();
		public bool isEnabled = true;

		/// <summary>
		/// Setting this also updates chatText and scrolls to the bottom, but only when chatText is
		/// assigned.
		/// </summary>
		public string messagesTxt {
			set { _messagesTxt = value;
				if(chatText) {
					chatText.text = _messagesTxt;
					forceScrollbarToBottom();
				}}
			get { return _messagesTxt; }}
		private string _messagesTxt;

		void Awake ()
		{
			if(Game.netOff) return;

			g = Game.s;
			s = this;
			messagesTxt = "";

			if(!isEnabled)
			{
				this.enabled = false;
				return;
			}
		}

		void Start()
		{
		}

		void OnEnable()
		{
			Invoke("forceScrollbarToBottom", 1);
		}

		//Remove and block everything from a user
		public void removeMsgsWithNick(string nick)
		{
			// The block list is static, so it outlives this component; matching uses the "[nick]"
			// prefix that SendChat adds.
			blockedNicks.Add(nick);

			for(int i = 0; i < messages.Count; i ++)
			{
				if(messages[i].Contains("[" + nick + "]"))
				{
					messages[i] = "[REMOVED]";
				}
			}

			updateMessagesDisplay();
		}

		void forceScrollbarToBottom()
		{
			// The canvases are updated before and after, so the scroll position applies to the new
			// layout.
			Canvas.ForceUpdateCanvases();
			scrollRect.verticalScrollbar.value = 0;
			scrollRect.verticalNormalizedPosition = 0f;
			Canvas.ForceUpdateCanvases();
		}


		private static List<string> blockedNicks = new List<string>();
		
		public void AddMessage(string msg)
		{
			foreach (string v in blockedNicks)
			{          
				if(msg.Contains("[" + v + "]"))
				{
					Debug.Log("BLOCKED: " + msg);
					return;
				}
			}
	
			messages.Add(msg);
			
			// Keeps the newest 25 lines: the 26th message pushes out the oldest.
			if(messages.Count > 25)
			{
				messages.RemoveAt(0);
			}

			updateMessagesDisplay();
		}
		
		public static string myMessagesTxt = "";
		
		void updateMessagesDisplay()
		{
			string str = "";
			for(int i = 0; i < messages.Count; i ++)
			{
				str += messages[i] + "\n";	
			}
			
			messagesTxt = str;		
			forceScrollbarToBottom();
		}

		void SendChat(PhotonTargets target)
		{
			string msg = inputField.text;
			inputField.text = "";

			if(msg.Length > 0)
			{
				// A line handled as an admin command is never sent as chat.
				if (Admin.s.processChatCmd(msg))
				{
					print ("Processed Cmd: " + msg);
				}
				else
				{
					msg = System.Text.RegularExpressions.Regex.Replace(msg, "~", "-");
					msg = StringExtensions.Clean(msg, "♥");	// remove banned characters from entering chat

					if(PhotonNetwork.connected)
					{
						string nickMsg = "[" + phpLogin.formNickname + "] " + msg;

						// A chat-banned player sees their own line locally, but nothing is sent;
						// when not connected the line is dropped.
						if (!phpLogin.chatBanned)
						{
							g.client.netPlayer.photonView.RPC("ReceiveProtectedChatMessage", target, new object[] { nickMsg, phpLogin.formLogin, phpLogin.loggedWithIP });
						}
						else
						{
							s.AddMessage(nickMsg);
						}	
					}
				}

				msg = "";
			}	
		}
		
		/// <summary>
		/// Disabled outside a room, which stops Update's Return handling.
		/// </summary>
		void OnLeftRoom()
		{
			this.enabled = false;
		}
		
		void OnJoinedRoom()
		{
			this.enabled = true;
		}
		
		void OnCreatedRoom()
		{
			this.enabled = true;
		}

		bool inputHadText;
		bool focusAllowed;
		
		void Update()
		{
			if(Input.GetKeyDown(KeyCode.Return))
			{	
				if(!inputField.isFocused)
				{
					inputField.Select();
					inputField.ActivateInputField();
					focusAllowed = true;
				}

				// Return on an empty field only focuses it; with text it sends, and releasing the
				// key then closes the field.
				inputHadText = inputField.text.Length > 0;

				if(inputHadText)
				{
					SendChat(PhotonTargets.All);
				}
			}
			else if(Input.GetKeyUp(KeyCode.Return) && inputHadText)
			{
				inputHadText = false;
				inputField.DeactivateInputField();
				focusAllowed = false;
			}


			//Disable mnav when chat is focused
			Game.s.isChatFocused = inputField.isFocused;

			//Clear Text if it tried to all of it's own
			if(Game.s.isChatFocused && !focusAllowed)
			{
				// Focus gained without Return leaves focusAllowed false, so the field is emptied
				// and closed.
				inputField.text = "";
				inputField.DeactivateInputField();
			}
		}
	}
}
