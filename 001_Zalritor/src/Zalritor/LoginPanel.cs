/*
 * Drives the login and new-account panels. Awake subscribes to network status changes, so a
 * NotConnected status reopens the panel in Connecting mode, and OnDestroy unsubscribes. Start
 * wires the buttons, which check the password length on phpLogin.formPassword and then hand off to
 * phpLogin. SetMode switches subpanels and sets phpLogin's mode string and prompt. Return always
 * runs the login button's handler.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Zalritor {
public class LoginPanel : MonoBehaviour {

	public static LoginPanel s;

	public GameObject panelInfoBox;

	public GameObject panelLogin;
	public GameObject panelNewAccount;

	public Button btnRegister, btnLogin, btnPlayAsGuest,
	btnCancelNewAccount, btnCreateNewAccount;

	public InputField inputNickname;

	public GameObject panelInputLogin, panelInputPass;

	public InputField inputLogin, inputPass;

	public Text txtInfo;

    public GameObject lockFormsObj;
    
	void Awake() {
		s = this;
		
        // This is a static event, so the handler must be removed in OnDestroy. Otherwise it would
        // still be called after this panel is destroyed.
        NetworkStatus.onStatusChange += showPanelIfNotLogged;
	
	}

    void showPanelIfNotLogged(NetStatus newNetStatus)
    {
        // Only NotConnected reacts; any other status leaves the panel as it is.
        if (newNetStatus == NetStatus.NotConnected)
        {
	        GetComponent<Image>().enabled = true;
            panelInfoBox.SetActive(true);
	        SetMode(LoginPanelMode.Connecting);
        }
    }
    void OnDestroy()
    {
        NetworkStatus.onStatusChange -= showPanelIfNotLogged;       
    }

	public enum LoginPanelMode
	{
		None,
		Connecting,
		Login,
		NewAccount
	}
	
	/// <summary>
	/// Minimum password length in characters: a 4-character password gives 4 &lt; 5 and is
	/// rejected, while 5 passes.
	/// </summary>
	int minPasswordLength = 5;
	void Start() {
		btnLogin.onClick.AddListener (delegate {
			// The password is read from the static phpLogin field, but the prompt is written to
			// the phpLogin.s instance. A short password only changes the prompt and starts no
			// request.
			if (phpLogin.formPassword.ToCharArray().Length < minPasswordLength) {
				phpLogin.s.formText = "Please enter your Password!";
				return;
			}
			phpLogin.s.startLogin();
		});
		btnRegister.onClick.AddListener (delegate {
			SetMode(LoginPanelMode.NewAccount);
		});
		btnCancelNewAccount.onClick.AddListener (delegate {
			SetMode(LoginPanelMode.Login);
		});


		// Same check as the login button, but the prompt states the rule. Both buttons call the
		// same startLogin, and only the guiMode string stored by SetMode tells them apart here.
		btnCreateNewAccount.onClick.AddListener (delegate {
			if (phpLogin.formPassword.ToCharArray().Length < minPasswordLength) {
				phpLogin.s.formText = "PROBLEM!\nPassword must be at least " + minPasswordLength + " characters!";
				return;
			}
			phpLogin.s.startLogin();
		});

		btnPlayAsGuest.onClick.AddListener(delegate {
			phpLogin.s.playAsGuest();
		});

	
	}

	public void SetMode(LoginPanelMode newMode)
	{
		// Every mode change clears the password, including None.
		inputPass.text = "";
		switch(newMode)
		{
			case LoginPanelMode.None:
			default:
				break;
			// Connecting hides all four subpanels, leaving only the info box that
			// showPanelIfNotLogged turned on.
			case LoginPanelMode.Connecting:
				panelInputLogin.SetActive(false);
				panelInputPass.SetActive(false);
				panelLogin.SetActive(false);
				panelNewAccount.SetActive(false);
				break;
			case LoginPanelMode.Login:
				panelLogin.SetActive(true);
				panelInputLogin.SetActive(true);
				panelInputPass.SetActive(true);
				panelNewAccount.SetActive(false);
				phpLogin.s.guiMode = "login";
				phpLogin.s.formText = "Please Login or Create an Account";
				break;
			// NewAccount leaves panelInputLogin and panelInputPass in whatever state the previous
			// mode left them.
			case LoginPanelMode.NewAccount:
				panelLogin.SetActive(false);
				panelNewAccount.SetActive(true);
				phpLogin.s.guiMode = "newAccount";
				phpLogin.s.formText = "Enter a new Login and Password.";
				break;
		}
	}

		void Update() {
			// Enter goes through the login button's listener in every mode, so in NewAccount mode
			// a short password gets the login prompt text.
			if (Input.GetKeyDown (KeyCode.Return)) {
				btnLogin.onClick.Invoke();
			}
		}
	}
}
