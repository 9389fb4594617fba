/*
 * Lobby chat client that posts form requests to the chat script at phpLogin.phpChatPath plus
 * phpLogin.phpChat. Start launches a loop that, while logged in, fetches new messages and the
 * lobby nickname list every few seconds. Fetched messages become MsgBtn objects kept in msgBtns,
 * and logout destroys them and resets the message counter. On login it checks moderator status,
 * and modCmd sends delete, kick, ban or block for a chosen message. Update holds the scroll view
 * in place and sends typed text on Return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Zalritor {

public class SuperChat : MonoBehaviour {

	public static SuperChat s;
	public GameObject msgBtnContainer;
	public GameObject msgBtnPrefab;
	public GameObject chatPanel;
	public ScrollRect scrollRect;
	public InputField inputField;

	[NonSerialized]
	public List<MsgBtn> msgBtns = new List<MsgBtn>();

	[NonSerialized]
	public bool isMod = false;

	/// <summary>
	/// Id of the newest message received, sent with each getLobbyChat request. Logout sets it back
	/// to 0.
	/// </summary>
	int lastMsgID;
	string myMsg = "";
	/// <summary>
	/// isGettingLobbyChat stops two fetches from running at once. isRemovedFromLobby makes lobby
	/// removal happen only once.
	/// </summary>
	bool isGettingLobbyChat,
		isRemovedFromLobby;
	/// <summary>
	/// Seconds between polls; the loop reads it before each wait.
	/// </summary>
	float chatUpdateDelay;
	bool inputHadText;

	/// <summary>
	/// Last normalized scroll position seen below the top, restored by constrainScrollbar.
	/// </summary>
	float lastScrollPos;

	void Awake() {
		s = this;
	}

	void Start() {
		// Polls every 5 seconds in the lobby and every 10 elsewhere.
		chatUpdateDelay = Game.s.isInLobby ? 5 : 10;
		StartCoroutine(startLobbyChatUpdater());

		// The input stays hidden until the first logged-in poll, when startGetLobbyChat shows it.
		inputField.gameObject.SetActive(false);
		if (phpLogin.logged) {
			StartCoroutine(checkIfMod());
		}

		phpLogin.s.OnBecameLogged.AddListener(delegate {
			chatPanel.SetActive(true);
			StartCoroutine(checkIfMod());
		});

		phpLogin.OnLoggedOut.AddListener(delegate {
			lastMsgID = 0;
			foreach (MsgBtn msgBtn in msgBtns) {
				if (msgBtn) Destroy (msgBtn.gameObject);	// fetched again from the first message on the next login
			}
			msgBtns.Clear ();
			chatPanel.SetActive(false);
		});
	}

	void enableLobbyInputField() {
		inputField.gameObject.SetActive(true);
		inputField.Select();
		inputField.ActivateInputField();
	}
		
	/// <summary>
	/// Runs for as long as this component does; each pass starts both requests and then waits
	/// chatUpdateDelay.
	/// </summary>
	IEnumerator startLobbyChatUpdater() {
		while (true) {
			if (phpLogin.logged && phpLogin.s) {
				startGetLobbyChat();

				startGetLobbyNicknames();
			} else if (SplashUI.s) {
				SplashUI.s.tLobbyNicknames.text = "";
			}
			yield return new WaitForSeconds(chatUpdateDelay);
		}
	}

	/// <summary>
	/// Skips the request once isMod is set. A reply of "true" makes the user a moderator,
	/// "chatBanned" sets the ban flag, and any other text clears both; a failed request changes
	/// neither.
	/// </summary>
	IEnumerator checkIfMod() {
		if (isMod) {
			yield break;
		}

		WWWForm form = new WWWForm ();
		form.AddField ("formLogin", phpLogin.formLogin);
		form.AddField ("formPassword", phpLogin.formPassword);
		form.AddField ("command", "checkIfAdmin");
		UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpChatPath+phpLogin.phpChat, form);
		yield return www.SendWebRequest ();
		if (www.hasError()) {
			print (www.error);
			www.Dispose ();
			yield break;
		}
		string modStatus = www.text();
		isMod = modStatus == "true";
		phpLogin.chatBanned = modStatus == "chatBanned";
	}

	/// <summary>
	/// A block adds the login to blockedLogins before sending, so fetches already in flight skip
	/// that sender, and a failed request takes it out again. An unknown command logs an error but
	/// is still posted.
	/// </summary>
	public IEnumerator modCmd(MsgBtn msgBtn, string command) {
		string url = phpLogin.phpChatPath+phpLogin.phpChat;
		WWWForm form = new WWWForm ();
		form.AddField ("formLogin", phpLogin.formLogin);
		form.AddField ("formPassword", phpLogin.formPassword);
		form.AddField ("command", command);
		form.AddField ("msgID", msgBtn.id);
		form.AddField ("msgLogin", msgBtn.login);
		form.AddField ("msgNickname", msgBtn.nickname);
		form.AddField ("msgText", msgBtn.msgText);
		print ("formLogin=" + phpLogin.formLogin);
		print ("command: " + command);
		print ("msgID=" + msgBtn.id.ToString());
		print ("msgLogin=" + msgBtn.login);
		print ("msgNickname=" + msgBtn.nickname);
		print ("msgText=" + msgBtn.msgText);
		switch (command) {
		case "delete": {
			// "1" when deleting a message whose login is the current user's own.
			form.AddField ("fromOwner", msgBtn.login == phpLogin.formLogin ? "1" : "0");
			print ("DELETE .. fromOwner=" + (msgBtn.login == phpLogin.formLogin).ToString ());
			break;
		}
		case "kick": 
		case "ban": 
		case "block": {
			if (command == "block") {
				phpLogin.blockedLogins.Add (msgBtn.login);
			}
			break;
		}
		default: 
			Debug.LogError ("command not recognized: " + command);
			break;
		}
		UnityWebRequest www = UnityWebRequest.Post(url, form);
		yield return www.SendWebRequest ();
		if (www.hasError()) {
			print (url + " : " + www.error + " : " + www.downloadHandler.text);
			if (command == "block") {
				phpLogin.blockedLogins.Remove (msgBtn.login);
			}
		} else {
			switch (command) {
			case "delete":
				Destroy (msgBtn.gameObject);
				print ("DELETED: " + msgBtn.id.ToString () + "   msg=" + msgBtn.msgText);
				break;
			case "kick":
			case "ban":
			case "block":
				// Destroys every button from the same login. The destroyed entries stay in
				// msgBtns, and the logout handler's null check skips them.
				for (int i = 0; i < msgBtns.Count; i++) {
					if (msgBtns [i].login == msgBtn.login) {
						Destroy (msgBtns [i].gameObject);
					}
				}
				print (command.ToUpper() + "ED: " + msgBtn.id.ToString () + "   msg=" + msgBtn.msgText);
				break;
			}
		}
	}

	/// <summary>
	/// Shows the input field on the first logged-in poll, and skips the fetch while one is already
	/// running.
	/// </summary>
	public void startGetLobbyChat() { // for other scripts to use
		if (!inputField.isActiveAndEnabled) {
			enableLobbyInputField ();
		}
		if (!isGettingLobbyChat) {
			StartCoroutine (getLobbyChat ());
		}
	}
	IEnumerator getLobbyChat() {
		// Works as a plain if: when chat is disabled the fetch ends before setting the busy flag.
		while (!Game.chatEnabled) {
			yield break;
		}
		// sendLobbyChat starts this coroutine without checking the flag, so here a second fetch
		// waits for the one in flight instead of overlapping it.
		while (isGettingLobbyChat) {
			yield return null;
		}
		isGettingLobbyChat = true;

		WWWForm form = new WWWForm ();
		form.AddField ("formLogin", phpLogin.formLogin);
		form.AddField ("formNickname", phpLogin.formNickname);
		form.AddField ("command", "getLobbyChat");
		form.AddField ("lastMsgID", lastMsgID);
		UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpChatPath+phpLogin.phpChat, form);
		yield return www.SendWebRequest ();
		if (www.hasError()) {
			print (www.error + ":" + www.downloadHandler.text);
		} else {
			// The literal "Nothing New" reply means there is nothing to add.
			if (www.text() != "Nothing New") {
				string thisChat = www.text();
				ChatData[] newChatData = null;
				// On a parse failure the raw reply is printed. The flag is cleared and the request
				// disposed here, because the early exit skips the cleanup at the end.
				try {
					newChatData = JsonHelper.FromJson<ChatData> (thisChat);
				} catch (Exception) {
					print (thisChat);
					isGettingLobbyChat = false;
					www.Dispose();
					yield break;
				}
				foreach (var d in newChatData) {
					// Advances even for blocked senders. For ids 41, 42 and 43 it ends at 43, the
					// last element of the reply.
					lastMsgID = d.id;
					if (!phpLogin.blockedLogins.Contains(d.login)) {
						GameObject msgBtnObj = Instantiate (msgBtnPrefab);
						// Passing false keeps the prefab's local layout under the container
						// instead of its world position.
						msgBtnObj.transform.SetParent (msgBtnContainer.transform, false);
						msgBtnObj.transform.localScale = Vector3.one;
						msgBtnObj.transform.Find ("Msg").GetComponent<Text> ().text = d.msg;
						MsgBtn msgBtn = msgBtnObj.GetComponent<MsgBtn> ();
						msgBtns.Add (msgBtn);
						msgBtn.id = d.id;
						msgBtn.login = d.login;
						msgBtn.nickname = d.nickname;
						msgBtn.msgText = d.msg;
						msgBtn.ban = d.ban;
					}
				}
			}
		}
		www.Dispose ();
		isGettingLobbyChat = false;
	}

	/// <summary>
	/// Posts the text that SendChat stored in myMsg, then fetches the chat whether or not the post
	/// failed.
	/// </summary>
	IEnumerator sendLobbyChat() {
		WWWForm form = new WWWForm ();
		form.AddField ("command", "sendLobbyChat");
		form.AddField ("formLogin", phpLogin.formLogin);
		form.AddField ("formNickname", phpLogin.formNickname);
		// Always true, so gameVersion is always "PC-" plus Game.displayVersion.
		bool isLocalEditor = true;
		form.AddField ("gameVersion", (isLocalEditor ? "PC" : "WebGL") + "-" + Game.displayVersion);
		form.AddField ("myMessagesTxt", myMsg);
		UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpChatPath+phpLogin.phpChat, form);
		yield return www.SendWebRequest ();
		if (www.hasError()) {
			print (www.error + ":" + www.text());
		}
		StartCoroutine(getLobbyChat ());
	}

	public void startAddLobbyPlayer() {
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a
		// stale reference returns here instead of starting a coroutine.
		if (this == null) {
			print ("WARNING: mgChat does not exist!");
			return; // may not exist yet
		}
		if (Game.chatEnabled) {
			StartCoroutine (addLobbyPlayer ());
		}
	}
	IEnumerator addLobbyPlayer() {
		WWWForm form = new WWWForm ();
		form.AddField ("formLogin", phpLogin.formLogin);
		form.AddField ("formNickname", phpLogin.formNickname);
		form.AddField ("command", "addLobbyPlayer");
		UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpChatPath+phpLogin.phpChat, form);
		yield return www.SendWebRequest ();
		if (www.hasError()) {
			print ("www.error:" + www.error + " : " + www.text());
			www.Dispose ();
			yield break;
		}
		// Once registered, the player list and chat are refreshed at once instead of waiting for
		// the next poll.
		startGetLobbyNicknames ();
		startGetLobbyChat ();
	}

	public void startGetLobbyNicknames() {
		StartCoroutine (getLobbyNicknames ());
	}
	public string[] lobbyNicknames;
	IEnumerator getLobbyNicknames() {
		WWWForm form = new WWWForm ();
		form.AddField ("formLogin", phpLogin.formLogin);
		form.AddField ("formNickname", phpLogin.formNickname);
		form.AddField ("command", "getLobbyNicknames");
		UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpChatPath+phpLogin.phpChat, form);
		yield return www.SendWebRequest ();
		if (www.hasError()) {
			print ("www.error:" + www.error);
			www.Dispose ();
			yield break;
		}
		string nicknames = www.text();
		www.Dispose ();
		// The reply is a list split on '~'. Empty entries are dropped, spaces become underscores,
		// and each name goes on its own line, so "Ann Lee~Bo~" shows as "Ann_Lee" and "Bo".
		lobbyNicknames = nicknames.Split ("~"[0]);
		string display = "";
		if (lobbyNicknames.Length > 0) {
			for (int i = 0; i < lobbyNicknames.Length; i++) {
				if (lobbyNicknames [i].Length > 0) {
					display += Regex.Replace (lobbyNicknames [i], " ", "_") + "\n";
				}
			}
		}
		SplashUI.s.tLobbyNicknames.text = display;
	}

	public void startRemoveLobbyPlayer() {
		if (!isRemovedFromLobby) {
			// The flag is set before sending, so later calls do nothing, even if that request
			// fails.
			isRemovedFromLobby = true;
			if (this != null) {
				StartCoroutine (removeLobbyPlayer ());
			}
		}
	}
	IEnumerator removeLobbyPlayer() {
		WWWForm form = new WWWForm ();
		form.AddField ("formLogin", phpLogin.formLogin);
		form.AddField ("command", "removeLobbyPlayer");
		UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpChatPath+phpLogin.phpChat, form);
		yield return www.SendWebRequest ();
		if (www.hasError()) {
			print ("www.error:" + www.error);
			www.Dispose ();
			yield break;
		}
	}

	void SendChat() {
		string txt = inputField.text;
		inputField.text = "";
		if (txt.Length > 0) {
			txt = Regex.Replace(txt, "~", "-");
			txt = txt.Clean("♥");
			// This one login gets a fixed prefix in place of its level and nickname.
			if (phpLogin.formLogin == "siteadmin") { // hide true identity of the admin
				myMsg = "[ADMIN] [Shade] " + txt;
			} else {
				// For example, curLevel 3, nickname Bo and text hi give "[3] [Bo] hi".
				myMsg = "[" + phpLogin.curLevel.ToString() + "] [" + phpLogin.formNickname + "] " + txt;
			}
			StartCoroutine(sendLobbyChat ());
			txt = "";
		}
	}

	/// <summary>
	/// A normalized position of 1 is the top. At 0.999 or above the view is put back to the last
	/// remembered position; anywhere lower, that position is remembered. The first canvas update
	/// makes the position reflect new content, and the second applies the change.
	/// </summary>
	public void constrainScrollbar() {
		Canvas.ForceUpdateCanvases();
		if (scrollRect.verticalNormalizedPosition >= 0.999f) {
			scrollRect.verticalNormalizedPosition = lastScrollPos;
		} else {
			lastScrollPos = scrollRect.verticalNormalizedPosition;
		}
		Canvas.ForceUpdateCanvases();
	}

	/// <summary>
	/// Constrains now and again at the end of the frame, after that frame's layout.
	/// </summary>
	IEnumerator delayedConstrainScrollbar() {
		constrainScrollbar ();
		yield return new WaitForEndOfFrame ();
		constrainScrollbar ();
	}

	public void startDelayedConstrainScrollbar() {
		StartCoroutine(delayedConstrainScrollbar ());
	}

	/// <summary>
	/// Starts a new delayed constrain every frame.
	/// </summary>
	void Update() {
		startDelayedConstrainScrollbar ();

		// Return focuses the field if needed and sends only when it has text. Game.s.isChatFocused
		// mirrors the field's focus every frame.
		if (Input.GetKeyDown (KeyCode.Return)) {
			if (!inputField.isFocused) {
				inputField.Select ();
				inputField.ActivateInputField ();
			}
			inputHadText = inputField.text.Length > 0;
			if (inputHadText) {
				SendChat ();
			}
		}
		Game.s.isChatFocused = inputField.isFocused;
	}
}
}
