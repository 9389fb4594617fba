using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Zalritor;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Zalritor
{
public class phpLogin : MonoBehaviour
{
    public UnityEvent OnBecameLogged = new UnityEvent();
    public static UnityEvent OnLoggedOut = new UnityEvent();
    
    public static string phpPath;
    public static string phpChatPath;
    private static bool _logged = false;

    public static bool logged
    {
        get { return _logged; }
        private set
        {
            if(!value && _logged)
                OnLoggedOut.Invoke();
            _logged = value;
            NetworkStatus.curStatus = _logged ? NetStatus.Connected : NetStatus.Offline;
        }
    }
    public static string loggedWithIP = "";
    public static bool isGuest = false;
    public static bool isAdmin { get { return false; } }
    public static bool lockForms = false;

    public static int curXP = 0;
    public static int initXP = 0;
    public static int updateXPstats_prevXP = -1;

    public static bool chatBanned = false;
    public static string scoreKey = "";
    public static int scoreKeyExp;
	int cPhotonConnectAttempt = 0;
	public static string URL_reportPlayer;
    public static string URL_analyzePlayer;
    public static string URL_getPhotonAppID;

    bool waitingForPhotonConnect = false;
    public static string URL_playerUpdate;
    public static string URL_getLeaders;
   
    public static string URL_getRank;

    public static string URL_playerSetCountryCode;

    public string guiMode = "login";

    [HideInInspector]
    public string formText = "";

    string assignNickname = "";

    public static SplashUI splashUI;

    public static string formLogin = "";
    public static string formNickname = "";
    public static string formPassword = "";
    public static string savedLogin = "";
    public static int curLevel = 0;
    public static int curRank = 0;
    public static int xp = 0;
    public static int xpNeeded = 0;
    
    public static int curMotorBucks = 0;
    public static int totalMotorBucks = 0;

    public static int playerIDnum = 0;

    public static string disconnectCause = "";
    public static phpLogin s;

    [System.NonSerialized]
    public PlayerLoginData playerLoginData;

	public static string phpChat;

    /// List of players blocked by this client
	public static List<string> blockedLogins = new List<string>();

    public static string fullGameURL = "";

	private bool hasPhotonAppID = false;

	internal const string MartianRtSentinel = "MARTIAN_RT~";

    private Game g
    {
        get { return Game.s; }
    }

    void updateURLpaths()
    {
        phpPath = GameData.s.settings.host + "/g/" + GameData.s.settings.title + "/" +
                  GameData.s.settings.phpFolder + "/";
        phpChatPath = phpPath;
        phpChat = "chat.php";
        URL_getPhotonAppID = phpPath + "getPhotonAppIDregion.php";
        URL_reportPlayer = phpPath + "reportPlayer.php";
        URL_analyzePlayer = phpPath + "analyzePlayer.php";
        URL_playerUpdate = phpPath + "playerUpdate.php";
        URL_getLeaders = phpPath + "getLeaders.php";
        URL_getRank = phpPath + "getRank.php";
        URL_playerSetCountryCode = phpPath + "playerSetCountryCode.php";
    }

    void Awake()
    {
        s = this;
        updateURLpaths();
        guiMode = "login";
        splashUI = FindObjectOfType(typeof(SplashUI)) as SplashUI;
    }

    void Start()
    {
        if (!logged)
            logged = false;
        StartCoroutine(getPhotonAppID());
    }

    IEnumerator getPhotonAppID()
    {
        byte[] key = hex2bin("0000000000000000000000000000000000000000000000000000000000000000");
        byte[] iv = hex2bin("00000000000000000000000000000000");
        
        WWW www = new WWW(URL_getPhotonAppID);
        yield return www;
        string dataStr = www.text();
        if (dataStr.Contains("inform-"))
        {
            dataStr = dataStr.Replace("inform-","");
            isUnableToConnect = true;
            LoginPanel.s.txtInfo.text = dataStr;
            www.Dispose();
            yield break;
        }
        if (www.hasError())
        {
            Debug.LogError("www error: " + www.error + ":" + www.text());
            unableToConnect(www.error);
            www.Dispose();
            yield break;
        }

        string[] parts = www.text().Split("~"[0]);
        if (parts.Length <= 2)
        {
	        unableToConnect("Malformed photon region data");
	        www.Dispose();
			yield break;
        }

        string encryptedMessage = parts[0];
        DecryptMessage(encryptedMessage, key, iv);
        PhotonNetwork.PhotonServerSettings.PreferredRegion = getCloudRegionByName(parts[1]);
        
		int appVersion = int.Parse(GameData.s.settings.pcVersion);
		int caVersion = int.Parse(parts[2]);
		
		if (parts.Length >= 4)
		{
			fullGameURL = parts[3];
		}
		
		if (appVersion < caVersion)
		{
			isUnableToConnect = true;
			if (WrongVersionPanel.s && fullGameURL.Length > 0)
			{
				WrongVersionPanel.s.HandleWrongVersion (appVersion, caVersion, fullGameURL);
			}
			else
			{
				LoginPanel.s.txtInfo.text = "You are using version: " + appVersion + "\nPlease download version: " + caVersion + " from:\n\nQuadaRia.com";
			}
			www.Dispose();
            yield break;
		}
		
        hasPhotonAppID = true;
        init();

        www.Dispose();
    }

    void DecryptMessage(string encryptedMessage, byte[] key, byte[] iv)
    {
        try
        {
            byte[] encryptedBytes = System.Convert.FromBase64String(encryptedMessage);
            string decryptedMessage = DecryptStringFromBytes_Aes(encryptedBytes, key, iv);
            ApplyDecryptedAppIdOrSentinel(decryptedMessage);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Decryption failed: " + e.Message);
            unableToConnect("Failed to decrypt server data");
        }
    }

    internal static void ApplyDecryptedAppIdOrSentinel(string decrypted)
    {
        if (!string.IsNullOrEmpty(decrypted) && decrypted.StartsWith(MartianRtSentinel))
        {
            string[] fields = decrypted.Substring(MartianRtSentinel.Length).Split('~');
            string endpoint = fields.Length >= 1 ? fields[0] : "";
            string roomName = fields.Length >= 2 && fields[1].Length > 0 ? fields[1] : "martian";
            if (string.IsNullOrEmpty(endpoint))
            {
                Debug.LogError("[phpLogin] MARTIAN_RT sentinel had empty endpoint; ignoring and staying on Photon path.");
                return;
            }

            SOA.StringVar endpointVar = Resources.Load<SOA.StringVar>("Net/MartianRtEndpoint");
            SOA.StringVar roomNameVar = Resources.Load<SOA.StringVar>("Net/MartianRtRoomName");
            SOA.BoolVar useColyseusVar = Resources.Load<SOA.BoolVar>("Net/UseColyseusProvider");
            if (endpointVar == null || roomNameVar == null || useColyseusVar == null)
            {
                Debug.LogError("[phpLogin] MARTIAN_RT sentinel received but SOA assets missing under Resources/Net/; aborting cutover route.");
                return;
            }

            endpointVar.Value = endpoint;
            roomNameVar.Value = roomName;
            useColyseusVar.SetValue(true);
            NetworkProvider.Current = new Zalritor.Net.Colyseus.ColyseusProvider(endpointVar.Value,
                Resources.Load<Zalritor.Net.Colyseus.NetworkPrefabRegistry>("Net/NetworkPrefabRegistry"), Resources.Load<SOA.IntVar>("Net/SendRate"));
            Debug.Log("[phpLogin] cutover→martian-rt endpoint=" + endpoint + " room=" + roomName);
            return;
        }

        PhotonNetwork.PhotonServerSettings.AppID = decrypted;
    }
    
    string DecryptStringFromBytes_Aes(byte[] cipherBytes, byte[] key, byte[] iv)
    {
        try
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;
                aesAlg.Mode = CipherMode.CBC;
                aesAlg.Padding = PaddingMode.PKCS7;
                
                // Create a decryptor to perform the stream transform
                using (ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV))
                {
                    // Decrypt the bytes
                    byte[] decryptedBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);
                    
                    // Convert the decrypted bytes to a string
                    return System.Text.Encoding.UTF8.GetString(decryptedBytes);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("AES Decryption error: " + e.Message);
            return "";
        }
    }
    
    byte[] hex2bin(string hexString)
    {
        if (hexString.Length % 2 != 0)
            throw new System.ArgumentException("Hex string must have even number of characters");
        
        byte[] bytes = new byte[hexString.Length / 2];
        for (int i = 0; i < hexString.Length; i += 2)
        {
            bytes[i / 2] = System.Convert.ToByte(hexString.Substring(i, 2), 16);
        }
        return bytes;
    }

    bool isUnableToConnect = false;
	public void unableToConnect(string cause)
    {
        isUnableToConnect = true;
        LoginPanel.s.txtInfo.text = "Cannot connect!\nContact: QuadaRia@gmail.com\nCause: "+cause;
        Invoke ("reloadScene", 7);
    }

    void reloadScene()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Lobby");
    }

    private bool loggingDisconnect = false;

    //old global ~ photon regions
    CloudRegionCode getCloudRegionByName(string regionName)
    {
        CloudRegionCode r;
        switch (regionName)
        {
            case "eu": r = CloudRegionCode.eu;
                break;
            case "us": r = CloudRegionCode.us;
                break;
            case "asia": r = CloudRegionCode.asia;
                break;
            case "jp": r = CloudRegionCode.jp;
                break;
            case "au": r = CloudRegionCode.au;
                break;
            case "usw": r = CloudRegionCode.usw;
                break;
            case "sa": r = CloudRegionCode.sa;
                break;
			case "cae": r = CloudRegionCode.cae;
				break;
			case "kr": r = CloudRegionCode.kr;
				break;
            default: r = CloudRegionCode.us;
                break;
        }
        return r;
    }


    void becomeLogged()
    {
        logged = true;
        if (splashUI)
        {
            splashUI.updateUI();
            splashUI.showLobby();
        }
        OnBecameLogged.Invoke();
        Zalritor.QA.GameEventRaiser.s?.RaiseLoggedIn();
    }

    public void init()
    {
        if (Game.isSinglePlayer)
        {
            logged = true;
            isGuest = true;
        }
        else
            showWelcome();

        formLogin = PlayerPrefs.GetString("savedLogin");
        LoginPanel.s.inputLogin.text = formLogin;

        assignNickname = "Noob " + UnityEngine.Random.Range(1000, 9999);
        PhotonNetwork.playerName = assignNickname;
        LoginPanel.s.inputNickname.text = assignNickname;


        if (logged)
        {
            SuperChat.s.startAddLobbyPlayer();
        }
    }


    void showWelcome()
    {
        LoginPanel.s.SetMode(LoginPanel.LoginPanelMode.Login);
        formText = "Welcome to " + GameData.s.settings.displayTitle + " !";
    }


    IEnumerator LogDisconnect()
    {
        loggingDisconnect = true;
        print("LOGGING DISCONNECT: " + disconnectCause);

        WWWForm form = new WWWForm();

#if UNITY_STANDALONE_WIN || UNITY_EDITOR_WIN
        bool isPC = true;
#else
        bool isPC = false;
		#endif
        string platformStr = isPC ? "PC" : "WebGL";

        form.AddField("gameVersion", platformStr + "-" + Game.displayVersion);

        form.AddField("formLogin", formLogin);
        form.AddField("formNickname", formNickname);
        form.AddField("cause", disconnectCause);

        var www = UnityWebRequest.Post(phpPath + "log.php", form);
        yield return www.SendWebRequest();

        string data = www.text();

        if (www.hasError())
        {
            print("www.error=" + www.error + "   :   response=" + data);
        }
        else
        {
            print("SUCCESSFULLY LOGGED DISCONNECT: " + disconnectCause);
            disconnectCause = "";
        }

        yield return new WaitForSeconds(1);

        loggingDisconnect = false;
    }


    float timeOfLastLoginAttempt;

    void FixedUpdate()
    {
        if (Game.isSinglePlayer)
            return;
        
        if(isUnableToConnect)
            return;

        //LOGGING DISCONNECT
        if (!loggingDisconnect && disconnectCause.Length > 0)
        {
            StartCoroutine(LogDisconnect());
            return;
        }

        if (PhotonNetwork.inRoom)
        {
            PhotonNetwork.Disconnect();
            print("Photon thinks we are still in a room, so disconnecting...");
        }


        //  AUTO PHOTON CONNECTION
        if (hasPhotonAppID && !PhotonNetwork.connected)
        {
            cPhotonConnectAttempt++;

            if (cPhotonConnectAttempt == 700)
            {
				if(PhotonNetwork.connectionState != ConnectionState.Connected){
					PhotonNetwork.Disconnect ();
				}
				
				reloadScene ();
                return;
            }

			if(PhotonNetwork.connectionState != ConnectionState.ConnectingToMasterserver
				&& PhotonNetwork.connectionState != ConnectionState.DisconnectingFromMasterserver
				&& PhotonNetwork.connectionState != ConnectionState.Connected)
			{
				if(cPhotonConnectAttempt <= 1 || cPhotonConnectAttempt % 120  == 0)
				{
					if(PhotonNetwork.connectionState == ConnectionState.Disconnected)
					{
						PhotonNetwork.ConnectUsingSettings (Game.gameVersion);
						return;
					}
				}
			}
        }
        else
            cPhotonConnectAttempt = 0;
    }

    private void Update()
    {
        if(isUnableToConnect)
            return;
        
        bool isOnline = logged == true;
        bool isSingleplayer = Game.isSinglePlayer;
        bool needsPanelHide = isOnline || isSingleplayer;
        
        
        if (needsPanelHide)
        {
            if (LoginPanel.s.gameObject.activeSelf)
            {
	            LoginPanel.s.gameObject.SetActive(false);
            }
            return;   
        }
        else
        {
	        if (!LoginPanel.s.gameObject.activeSelf)
	        {
		        LoginPanel.s.gameObject.SetActive(true);
	        }
        }

		  LoginPanel.s.txtInfo.text = formText;

            if (!PhotonNetwork.connected)
            {
                waitingForPhotonConnect = true;
			formText = "" + PhotonNetwork.connectionState;
                return;
            }
            
            cPhotonConnectAttempt = 0;
            if (waitingForPhotonConnect)
            {
                waitingForPhotonConnect = false;
                showWelcome();
            }


            if (lockForms)
            {
                LoginPanel.s.lockFormsObj.SetActive(true);
            }
            else
            {

                LoginPanel.s.lockFormsObj.SetActive(false);
                switch (guiMode)
                {
                    case "login":

                        formLogin = LoginPanel.s.inputLogin.text;
                        LoginPanel.s.inputLogin.text = formLogin.AlphaNum();

                        formPassword = LoginPanel.s.inputPass.text;
                        LoginPanel.s.inputPass.text = formPassword.AlphaNum();

                        break;
                    case "newAccount":

                        formLogin = LoginPanel.s.inputLogin.text;
                        LoginPanel.s.inputLogin.text = formLogin.AlphaNum();

                        formPassword = LoginPanel.s.inputPass.text;
                        LoginPanel.s.inputPass.text = formPassword.AlphaNum();

                        assignNickname = LoginPanel.s.inputNickname.text;
                        if (assignNickname.Length > 1)
                        {
                            assignNickname = assignNickname.CleanNickname();
                            LoginPanel.s.inputNickname.text = assignNickname;

                            if (assignNickname.Length == 0)
                                assignNickname = "";
                            else
                            {
                                string nicknameTrimmed = assignNickname.Trim();
                                if (nicknameTrimmed.Length < 3)
                                    nicknameTrimmed = "-" + assignNickname + "-";

                                formNickname = nicknameTrimmed;
                                PlayerPrefs.SetString("nickname", nicknameTrimmed);
                            }
                        }

                        LoginPanel.s.inputNickname.text = assignNickname;
                        break;
                }
            }
        

    }

    public void playAsGuest()
    {
        curXP = 0;
        formLogin = "";
        formPassword = "";
        lockForms = true;
        isGuest = true;

        startLogin();
    }
    
    public void startLogin()
    {
        StartCoroutine(Login());
    }

    IEnumerator Login()
    {
        print("Login()");


        formText = "...Connecting...";

        if (logged)
        {
            print("WARNING:  Already logged in!  (ABORT)");
            splashUI.updateUI();
            splashUI.showLobby();
            yield break;
        }

        lockForms = true;
        if (guiMode != "newAccount")
        {
            //NETWORK has to disconnect after each login...so we must wait till photon PLAYER LEAVES us
            while (timeOfLastLoginAttempt > 0 && Time.time - timeOfLastLoginAttempt < 3f)
            {
                print("WAITING FOR 3 SECONDS BEFORE CALLING ANOTHER LOGIN()...");
                formText = "...Connecting...";
                yield return new WaitForSeconds(1);
            }
        }
        timeOfLastLoginAttempt = Time.time;
        //OK, let's login now
        WWWForm form = new WWWForm();

#if UNITY_STANDALONE_WIN || UNITY_EDITOR_WIN
        bool isPC = true;
#else
        bool isPC = false;
#endif
        string platformStr = isPC ? "PC" : "WebGL";
        form.AddField("gameVersion", platformStr + "-" + Game.displayVersion);


        if (isGuest)
        {
            form.AddField("formLogin", "Guest");
            form.AddField("formPassword", "Guest");
            form.AddField("requestNickname", "1");
        }
        else
        {
            form.AddField("formLogin", formLogin);
            form.AddField("formPassword", formPassword);
            form.AddField("formNickname", formNickname);
            print("AddField:formNickname=" + formNickname);
        }

        form.AddField("guiMode", guiMode);
        form.AddField("crazyUserId", Zalritor.Core.CrazyIdentityForLogin.GetCrazyUserIdForLoginForm());
        form.AddField("crazyUserToken", Zalritor.Core.CrazyIdentityForLogin.GetCrazyUserTokenForLoginForm());

        print(phpPath + "playerLogin.php");
        var www = UnityWebRequest.Post(phpPath + "playerLogin.php", form);
        yield return www.SendWebRequest();


        lockForms = false;

        string wwwText = www.text();
        
        if (wwwText.Contains("inform-"))
        {
            wwwText = wwwText.Replace("inform-","");
            
            formText = wwwText;
            
            www.Dispose();
            yield break;
        }

        if (www.hasError())
        {
            print("www.error=" + www.error + "   :   www.text()=" + www.text());
            formText = "Cannot Connect! (Sorry)\nEmail support at: QuadaRia@gmail.com\n";
            www.Dispose();
            yield break;
        }
		else
        {
			if (readSavedPlayerData(www.text()))
            {
                if (alreadyLoggedIn())
                {
                    www.Dispose();
                    yield break;
                }

                if (loggedWithIP.Length == 0)
                    PlayerPrefs.SetString("savedLogin", formLogin);

                if (formNickname.Length > 0)
                    formText = "Welcome Back, " + formNickname + "!";
                else
                    formText = "";

                formText += "\n...Connecting...";

                lockForms = true;

                yield return new WaitForSeconds(1);

                if (isGuest)
                {
                    if (www.text().Length >= 7)
                    {
                        www.Dispose();

                        //we can join this guest ID account
                        formLogin = loggedWithIP;
                        formPassword = loggedWithIP;
                        Game.login = loggedWithIP;
                        becomeLogged();
                        isGuest = false;
                        
                        // We need to manually update the timeOfLastLoginAttempt to force wait 3 seconds to prevent
                        // mass sending requests for some users if request fails for some reason.
                        timeOfLastLoginAttempt = 0;
                    }
                    else
                    {
                        if (www.text() == "banned")
                        {
                            formText = "PROBLEM!\nYou have been banned!\nContact: QuadaRia@gmail.com";
                            isGuest = false;
                            logged = false;
                            loggedWithIP = "";
                            lockForms = true;
                            yield break;
                        }
                        else
                        {
                            print("WARNING: www.text()==" + www.text());
                        }
                        loggedWithIP = "";
                    }
                }
                else
                {
                    becomeLogged();
                    isGuest = false;
                    Game.login = formLogin;
                }
                updateXPstats();
                StartCoroutine(savePlayerCountryCode());

                SuperChat.s.startAddLobbyPlayer();

                yield break;
            }
            print("readSavedPlayerData returned false!");


            switch (www.text())
            {
                case "banned":
                    formText = "PROBLEM!\nYou have been banned!\nContact: QuadaRia@gmail.com";
                    isGuest = false;
                    logged = false;
                    loggedWithIP = "";
                    lockForms = true;
                    yield break;
                case "crazyTokenInvalid":
                    formText = "Crazygames sign-in expired.\nPlease reload the page and try again.";
                    formPassword = "";
                    break;
                case "missingLoginOrPass":
                    formText = "PROBLEM!\nYou must enter your Login and Password!";
                    break;
                case "wrongPassword":
                    formText = "PROBLEM!\nYour Login or Password is wrong!";
                    formPassword = "";
                    break;
                case "noAccount":
                    formPassword = "";
                    formText = "PROBLEM!\nWe cannot find that Login.\nHave you created an account?";
                    break;
                case "createdIPAccount":
                    guiMode = "login";
                    isGuest = false;
                    www.Dispose();
                    StartCoroutine(Login());
                    yield break;
                case "createdAccount":

                    formText = "Welcome To " + GameData.s.settings.displayTitle + "!";

                    PlayerPrefs.SetString("savedLogin", formLogin);
                    PlayerPrefs.SetString("nickname", formNickname.Trim());

                    curXP = 0;
                    if (formLogin != null && formLogin.Length > 0)
                        PhotonNetwork.playerName = formLogin;

                    lockForms = true;

                    yield return new WaitForSeconds(1);
                    // log in to the new account: its session (scoreKey), Game.login and lobby presence come with the login
                    guiMode = "login";
                    www.Dispose();
                    StartCoroutine(Login());
                    yield break;
                case "accountAlreadyExists":
                    formText = "PROBLEM!\nThat Login ID already exists!\n(Please choose another)";
                    break;
                case "nicknameTaken":
                    formText = "PROBLEM!\nNickname \"" + formNickname + "\" already exists!\n(Please choose another)";
                    formNickname = "";
                    LoginPanel.s.inputNickname.text = "";
                    PlayerPrefs.SetString("nickname", "");
                    break;
            }
        }
        www.Dispose();
    }

    bool readSavedPlayerData(string webdata)
    {
        curXP = 0;
        xp = 0;
        xpNeeded = 0;
        initXP = 0;
        curRank = 0;
        Game.curRank = curRank;
        curLevel = 0;
        Game.curPlayerLevel = curLevel;
        updateXPstats_prevXP = -1;
        scoreKey = "";
        scoreKeyExp = 0;
        PhotonNetwork.playerName = formLogin;

        // Json parsing
        try
        {
            playerLoginData = JsonUtility.FromJson<PlayerLoginData>(webdata);
        }
        catch
        {
            return false;
        }


        //  parse blocked logins list
        string[] block_logins = playerLoginData.blockedLogins.Split('~');

        foreach (string block_login in block_logins)
        {
            if(block_login.Length == 0)
                continue;

            if (!blockedLogins.Contains(block_login))
                blockedLogins.Add(block_login);
        }

        assignNickname = playerLoginData.nickname;
        chatBanned = playerLoginData.chatBanned;
        scoreKey = playerLoginData.scoreKey ?? "";
        scoreKeyExp = playerLoginData.scoreKeyExp;

        initXP = playerLoginData.xp;
        curXP = initXP;

        if (isGuest)
        {
            loggedWithIP = playerLoginData.ip;
            formNickname = assignNickname;
            PlayerPrefs.SetString("nickname", assignNickname);
            print("IS GUEST!  loggedWithIP=" + loggedWithIP + " assignNickname=" + assignNickname);
        }
        else
        {
            PlayerPrefs.SetString("nickname", assignNickname);
            formNickname = assignNickname;
        }

        updateXPstats();

        return true;
    }


    public bool alreadyLoggedIn()
    {
        return false;
    }


    IEnumerator showDelayedMsg(string msg)
    {
        yield return null;
        formText = msg;
    }

    public static IEnumerator UpdateRank()
    {
        WWWForm form = new WWWForm();

        if (formLogin.Length == 0 && loggedWithIP.Length > 0)
            form.AddField("loginName", loggedWithIP);
        else
            form.AddField("loginName", formLogin);
        
        var www = UnityWebRequest.Post(URL_getRank, form);
        yield return www.SendWebRequest();
        
        if (www.hasError())
            print(www.error);
        else
        {
            int curNewRank = int.Parse(www.text());
            
            www.Dispose();
            
            curRank = curNewRank;
            Game.curRank = curRank;
            if (splashUI)
                splashUI.updateUI();
        }
    }

    /// Logout of Photon room and reset login/game attributes
    public static void logout()
    {
        if (PhotonNetwork.room != null)
            PhotonNetwork.LeaveRoom();
        
        PhotonNetwork.Disconnect();

        formPassword = "";
        isGuest = false;
        logged = false;
        lockForms = false;
        initXP = 0;

        s.updateURLpaths();


        if (loggedWithIP.Length > 0)
        {
            loggedWithIP = "";
            formLogin = "";
            savedLogin = null;
        }

        LoginPanel.s.inputPass.text = "";
        LoginPanel.s.inputLogin.text = "";

        LoginPanel.s.inputNickname.text = "";

        Game.login = "";
        s.init();
        splashUI.init();
        s.guiMode = "login";
    }

    public static void updateXPstats()
    {
        if (formLogin == "Guest")
        {
            print("ABORT updateXPstats, waiting for formLogin...");
            return;
        }
        xp = curXP;

        xpNeeded = Game.calcXPNeededForNextLevel();
        curLevel = Game.calcLevel(xp);

        if (Game.isMultiplayer && curXP != updateXPstats_prevXP && s)
            s.StartCoroutine(UpdateRank());

        updateXPstats_prevXP = xp;

        int clampedLevel = curLevel;
        if (GameData.s.choices.chosenRoomMaxLevel > -1 && clampedLevel > GameData.s.choices.chosenRoomMaxLevel)
        {
            print("Clamping Level to: MainMenu.chosenRoomMaxLevel: " + GameData.s.choices.chosenRoomMaxLevel);
            clampedLevel = GameData.s.choices.chosenRoomMaxLevel;

            if (Game.s.isInGarage)
                resetCurUpgrades();
        }


        totalMotorBucks = GameData.s.settings.startCash + Mathf.FloorToInt(clampedLevel * (clampedLevel + 1) / 2f) * GameData.s.settings.bucksPerLevel;
        curMotorBucks = totalMotorBucks - getTotalBucksSpent();

        //MUST RESET curUpgrades because we clamped this player (Low-level Room)
        if (curMotorBucks < 0)
        {
            Debug.LogError("OOPS: curMotorBucks = " + curMotorBucks);
            resetCurUpgrades();
        }


        Game.curPlayerLevel = curLevel;

        var game = Game.s;
        if (game && game.hasClient)
        {
            game.client.assignLevel(xp);
        }


        if (splashUI)
            splashUI.updateUI();
    }

    public static int getUpgradePref(int carNum, int upgradeNum)
    {
        var key = formLogin + "." + carNum + "." + upgradeNum;
        var value = PlayerPrefs.GetInt(key);

        if (value > GameData.s.settings.maxUpgradeLevelPerStat)
        {
            value = GameData.s.settings.maxUpgradeLevelPerStat;
            PlayerPrefs.SetInt(key, value);
        }

        return value;
    }

    public static int getTotalBucksSpent()
    {
        int sum = 0;
        for (int u = 1; u <= Game.totalUpgrades; u++)
        {
            for (int i = getUpgradePref(Game.chosenCarNum, u); i > 0; i--)
            {
                sum += Game.costForUpgrade(i - 1);
            }
        }
        return sum;
    }


    public static void resetCurUpgrades()
    {
        print(">>>>>>>>>>>> resetCurUpgrades <<<<<<<<<<<<<<");
        for (int u = 1; u <= Game.totalUpgrades; u++)
        {
            for (int i = 0; i <= GameData.s.settings.carPrefabs.Length; i++)
            {
                string lvlPrefName = formLogin + "." + i + "." + u;
                PlayerPrefs.SetInt(lvlPrefName, 0);
            }
        }
    }

    public static string getUpgradesTxt()
    {
        updateXPstats();
        string u = "";
        for (int i = 1; i <= Game.totalUpgrades; i++)
        {
            int lvlPref = getUpgradePref(Game.chosenCarNum, i);
            u += lvlPref + ".";
        }
        return u;
    }

    public static int[] getUpgradesList(string upgradesTxt)
    {
        int[] upgradesList = new int[Game.totalUpgrades];
        for (int i = 1; i <= Game.totalUpgrades; i++)
        {
            string us = upgradesTxt.Split("."[0])[i - 1];
            upgradesList[i - 1] = int.Parse(us);
        }
        return upgradesList;
    }


    IEnumerator savePlayerCountryCode()
    {
        string countryCodeTxt = PlayerPrefs.GetString("CountryCode").Trim();

        if (countryCodeTxt.Length != 2)
        {
            print("WARNING: countryCodeTxt:" + countryCodeTxt + " is missing.  (ABORT)");
            yield break;
        }

        WWWForm form = new WWWForm();

        if (loggedWithIP.Length > 0)
            form.AddField("login", loggedWithIP);
        else
            form.AddField("login", formLogin);

        form.AddField("countryCode", countryCodeTxt);

        var www = UnityWebRequest.Post(URL_playerSetCountryCode, form);
        yield return www.SendWebRequest();
        
        if (www.hasError())
        {
            print("countryCode DB ERROR:" + www.error + ":" + www.text());
        }
    }

    [System.Serializable]
    public struct PlayerLoginData
    {
        public string ip;
        public int xp;
        public string nickname;
        public int timeSinceLastLogin;
        public bool chatBanned;
        public string blockedLogins;
        public string blockedIPs;
        public bool useOldGameLogin;
        public string scoreKey;
        public int scoreKeyExp;
    }
}
}
