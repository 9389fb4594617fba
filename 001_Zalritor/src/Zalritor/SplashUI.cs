/*
 * Handles the main menu's splash screen. ReqLevelInput clamps the room level limits typed into two
 * input fields. It parses each edit one frame late, bounds it by 999, the player's level and the
 * other limit, passes the result to MainMenu and writes MainMenu's answer back into the field.
 * SplashUI wires the menu buttons to tab switching, logout, quit, fullscreen and a resolution
 * dropdown, and it edits the nickname. It also shows the login view or the lobby, depending on
 * whether phpLogin reports the player logged in, and fills the player's level, rank and XP
 * display.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Zalritor
{
  using Core.Keys;

  public class ReqLevelInput : MonoBehaviour
  {
    /// <summary>
    /// Both limits are static, so all instances share them; 0 means no limit is set.
    /// </summary>
    protected static int roomMinLevel;
    protected static int roomMaxLevel;

    private void OnEnable ()
    {
      // Each enable clears both limits.
      roomMinLevel = 0;
      roomMaxLevel = 0;
    }

    public void setRoomMinLevel (InputField inputTxt)
    {
      // Empty text and disabled components are ignored, so clearing the field does not reset the
      // limit.
      if (inputTxt.text.Length > 0 && this.enabled)
      {
        StartCoroutine (updateRoomMinLevel (inputTxt));
      }
    }

    IEnumerator updateRoomMinLevel (InputField inputTxt)
    {
      // Reads the field's displayed text component after the frame ends, not inputTxt.text. Text
      // that is not an integer makes int.Parse throw, which ends the coroutine before the field is
      // rewritten.
      yield return new WaitForEndOfFrame();
      roomMinLevel = int.Parse(inputTxt.textComponent.text);
      if (roomMinLevel >= 0)
      {
        if (roomMinLevel > 999)
        {
          roomMinLevel = 999;
        }
        // The minimum can't exceed the player's own level. For example, with curLevel 20 an entry
        // of 50 becomes 20, and a maximum of 10 is raised to 20 below.
        if (roomMinLevel > phpLogin.curLevel)
        {
          roomMinLevel = phpLogin.curLevel;
        }
        if (roomMaxLevel > 0 && roomMinLevel > roomMaxLevel)
        {
          roomMaxLevel = roomMinLevel;
        }
      }
      else
      {
        roomMinLevel = 0;
      }

      // MainMenu has the final say, and its returned value is what the field shows.
      roomMinLevel = MainMenu.s.SetRoomMinLevel (roomMinLevel);
      inputTxt.text = roomMinLevel + "";
    }

    public void setRoomMaxLevel (InputField inputTxt)
    {
      if (inputTxt.text.Length > 0 && this.enabled)
      {
        StartCoroutine (updateRoomMaxLevel (inputTxt));
      }
    }

    IEnumerator updateRoomMaxLevel (InputField inputTxt)
    {
      yield return new WaitForEndOfFrame();
      roomMaxLevel = int.Parse(inputTxt.textComponent.text);
      // Zero or a negative entry clears the maximum to 0, meaning no limit.
      if (roomMaxLevel > 0)
      {
        if (roomMaxLevel > 999)
        {
          roomMaxLevel = 999;
        }
        // A maximum below a set minimum is raised to it, so 5 with a minimum of 12 becomes 12. The
        // maximum is not capped by the player's level.
        if (roomMinLevel > 0 && roomMaxLevel < roomMinLevel)
        {
          roomMaxLevel = roomMinLevel;
        }
      }
      else
      {
        roomMaxLevel = 0;
      }
      roomMaxLevel = MainMenu.s.SetRoomMaxLevel (roomMaxLevel);
      inputTxt.text = roomMaxLevel + "";
    }
  }

  public class SplashUI : MonoBehaviour
  {
    public GameObject canvasSingleplayer;
    public GameObject panel_PlayerInfo;
    public GameObject panel_Tabs;
    public GameObject countryFlagDisplay;
    public GameObject inputField_NewNickname;
    public Button bEditNickname;
    public Slider slider_XP;
    public GameObject panel_RoomListing;
    public GameObject panel_leaders;
    public GameObject panel_news;
    public GameObject panel_createRoom;
    public GameObject roomBtnPrefab;
    public Transform roomBtnsParentTF;
    public GameObject leaderBtnPrefab;
    public Transform leaderBtnsParentTF;
    public Sprite btnActiveSprite;
    public Sprite btnOffSprite;
    public Button bLobby;
    public Button bFind;
    public Button bLeaders;
    public Button bNews;
    public Button bSingleplayer;
    public Button bMultiplayer;
    public Button bFullscreen;
    public Button bBack;
    public Button bQuit;
    public Button bRegisterIDNET;
    public Button bLoginIDNET;
    public Button bPlayAsGuest;
    public GameObject imgInstructions;
    public GameObject loadingObj;
    public Text tProg;
    public Text tNickname;
    public Text tLevel;
    public Text tXP;
    public Text tNeed;
    public Text tRank;
    public Text tLobbyNicknames;
    public Text tabTextColor;
    public Text newNicknameField;
    public Text tVersion;
    public Text playersRoomsTxt;

    public Text newsText;

    /// <summary>
    /// Colour that unselected tab labels return to in setTab, taken from tabTextColor or white when
    /// that is not assigned.
    /// </summary>
    Color origTxtColor;

    public Text dbText;

    Game g;

    /// <summary>
    /// Last cleaned nickname text, as typed before padding.
    /// </summary>
    private string assignNickname = "";

    public static SplashUI s;

#region Screen Resolution
    public Dropdown ResolutionD;

    string ResToString(Resolution res) {
        return res.width + "x" + res.height;
    }
#endregion Screen Resolution

    void Awake() {
      s = this;
    }

    void Start ()
    {
      // In the garage none of the menu wiring runs.
      if(Game.s.isInGarage) return;

      g = Game.s;

      origTxtColor = tabTextColor ? tabTextColor.color : Color.white;
      tVersion.text = "v"+Game.displayVersion;

      bBack.onClick.AddListener(
        () => {
        phpLogin.logout();
      }
      );

      if (bQuit)
      {
        bQuit.onClick.AddListener(
          () => {
          Application.Quit();
        }
        );
      }

      bLobby.onClick.AddListener(
        () => {
        setTab("Lobby");
      }
      );

      bFind.onClick.AddListener(
        () => {
        setTab("Find");
      }
      );

      bLeaders.onClick.AddListener(
        () => {
        setTab("Leaders");
      }
      );

      if (bNews)
      {
        bNews.onClick.AddListener(
          () => {
          setTab("News");
        }
        );
      }

      if (bMultiplayer)
      {
        bMultiplayer.onClick.AddListener(
          () => {
          // bMultiplayer opens the "Singleplayer" tab and bSingleplayer the "Multiplayer" one.
          // setTab then hides the pressed button and shows the other, so one button is visible at
          // a time.
          setTab("Singleplayer");
        }
        );

        bSingleplayer.onClick.AddListener(
          () => {
          setTab("Multiplayer");
        }
        );
      }

      bFullscreen.onClick.AddListener( // also when slowUpdate shows it later, once windowed
        () => {
        g.applyPlayerPreferredScreenResolutionToFullScreen();
        bFullscreen.gameObject.SetActive (false);
      }
      );
      // Hidden when the game disables the button or the window is already fullscreen; slowUpdate
      // shows it again once the window is windowed.
      if (!Game.s.fullscreenBtnEnabled || Screen.fullScreen)
      {
        bFullscreen.gameObject.SetActive (false);
      }

      if (g == null)
      {
          return;
      }
      // Adds one option per available resolution, formatted by ResToString as for example
      // "1920x1080". The value ends on the last one unless a preference replaces it below.
      for (int i = 0; i < g.screenResolutions.Length; i++)
      {
          ResolutionD.options.Add(new Dropdown.OptionData(ResToString(g.screenResolutions[i])));
          ResolutionD.value = i;
      }

      // The listener is attached before the preferred index is set, so a change of value at this
      // point already runs updateResolutionPref.
      ResolutionD.onValueChanged.AddListener(a => updateResolutionPref());

      // The preference is stored 1-based, so 0 means none. For example, a stored 3 selects
      // dropdown entry 2.
      if (g.playerPreferredScreenResolutionIndexPlusOne > 0)
      {
          ResolutionD.value = g.playerPreferredScreenResolutionIndexPlusOne - 1;
      }
      else
      {
          Debug.LogError("OOPS! playerPreferredScreenResolutionIndexPlusOne is ZERO!");
      }

      // Passing true also includes buttons on inactive objects, so hidden panels get the component
      // too.
      foreach (Button b in this.gameObject.GetComponentsInChildren<Button>(true))
      {
          b.gameObject.AddComponent<PointerEventsController>();
      }

      this.inputField_NewNickname.GetComponent<InputField> ().characterLimit = GameData.s.settings.nicknameMaxChars;

      if (phpLogin.logged == false)
      {
        // Go to login.
        init ();
      }
      else
      {
        showLobby ();
      }

      // slowUpdate runs immediately and then once a second for the life of this component.
      InvokeRepeating ("slowUpdate", 0, 1);

      updateUI ();
    }

    private void updateResolutionPref() {
        // Clamps to a valid resolution index, then stores it 1-based to match
        // playerPreferredScreenResolutionIndexPlusOne.
        int newResIndex = Mathf.Clamp(ResolutionD.value, 0, g.screenResolutions.Length - 1);
        g.setPlayerPreferredScreenResolutionIndex(newResIndex + 1);

        // Only fullscreen applies the change at once; in windowed mode the choice waits until the
        // fullscreen button is pressed.
        if (Screen.fullScreen) {
            g.applyPlayerPreferredScreenResolutionToFullScreen(); // Sets to display
        }
    }

    public void showdbTxt (string txt)
    {
      if (dbText)
      {
        // Appends each message on its own line and always prints it to the console, even without
        // dbText.
        dbText.text += "\n" + txt;
      }
      print (txt);
    }

    void slowUpdate ()
    {
      if (Game.s.fullscreenBtnEnabled && Screen.fullScreen == false)
      {
        bFullscreen.gameObject.SetActive (true);
      }
    }

    public void userPressedEsc ()
    {
      Cursor.lockState = CursorLockMode.None;
      Game.s.setCursor (true);
    }

    public void init ()
    {
      // Returns the menu to its logged-out state: all panels hidden, player text cleared and the
      // nickname editor closed.
      panel_PlayerInfo.SetActive(false);
      panel_Tabs.SetActive(false);
      panel_RoomListing.SetActive(false);
      panel_leaders.SetActive(false);
      panel_news.SetActive(false);
      panel_createRoom.SetActive(false);

      tNickname.text = "";
      tLevel.text = "";
      tRank.text = "";
      tXP.text = "";
      inputField_NewNickname.SetActive(false);
      bEditNickname.gameObject.SetActive(true);
      inputField_NewNickname.GetComponent<InputField> ().text = "";
      if (phpLogin.logged == false)
      {
        tLobbyNicknames.text = "";
        if (bQuit) bQuit.gameObject.SetActive (true);
      }
    }

    public void restoreCursor ()
    {
      Game.s.setCursor (true);
    }

    public void newNicknameFieldOnChange ()
    {
      this.assignNickname = inputField_NewNickname.GetComponent<InputField>().text;
      // CleanNickname runs first, so the length check and padding act on the cleaned text.
      this.assignNickname = this.assignNickname.CleanNickname();
      if (this.assignNickname.Length == 0)
      {
        inputField_NewNickname.GetComponent<InputField>().text = "";
        tNickname.text = phpLogin.formNickname;
      } else {
        string newNickname = this.assignNickname.Trim();

        // Pad out too short a name with '-' chars either side.
        if (newNickname.Length < 3) {
          // Padding wraps the untrimmed cleaned text, so "ab" becomes "-ab-".
          newNickname = "-" + this.assignNickname + "-";
        }
        phpLogin.formNickname = newNickname;
        PlayerPrefs.SetString ("nickname", newNickname);
        // The input field keeps the cleaned text without padding, while the label and the saved
        // nickname get the padded form.
        inputField_NewNickname.GetComponent<InputField>().text = this.assignNickname;
        tNickname.text = newNickname;
      }
    }

    public void submitNickname ()
    {
      inputField_NewNickname.SetActive(false);
      bEditNickname.gameObject.SetActive(true);
    }

    public void showLobby ()
    {
      if (phpLogin.logged)
      {
        panel_PlayerInfo.SetActive(true);
        panel_Tabs.SetActive(true);
        if (countryFlagDisplay) countryFlagDisplay.SetActive(true);
        if (phpLogin.formNickname.Length <= 1)
        {
          // A nickname of zero or one character is replaced with "Noob " and a number from 1 to
          // 9998, since Unity's integer Random.Range excludes its maximum.
          phpLogin.formNickname = "Noob " + Random.Range (1, 9999);
        }
      }
      else
      {
        panel_PlayerInfo.SetActive(false);
        panel_Tabs.SetActive(false);
        panel_RoomListing.SetActive(false);
        panel_leaders.SetActive(false);
        panel_news.SetActive(false);
        // Unlike the other objects in this method, countryFlagDisplay is not null-checked in this
        // branch.
        countryFlagDisplay.SetActive(false);
      }

      (GameObject.FindObjectOfType(typeof(UnityEngine.EventSystems.EventSystem)) as UnityEngine.EventSystems.EventSystem).SetSelectedGameObject(bLobby.gameObject);

      setTab("Lobby");
    }

    public void openURL (string url)
    {
      Application.OpenURL(url);
    }

    void setTab (string tabName)
    {
      if (btnOffSprite)
      {
        bLobby.GetComponent<Image>().sprite = btnOffSprite;
        bFind.GetComponent<Image>().sprite = btnOffSprite;
        bLeaders.GetComponent<Image>().sprite = btnOffSprite;
        if (bNews) bNews.GetComponent<Image>().sprite = btnOffSprite;
      }

      // MainMenu gets every tab name, including ones that have no case below.
      MainMenu.s.setTab (tabName);

      // Names that match no case, and "PlayAsGuest", leave the Lobby button highlighted.
      Button b = bLobby;
      switch (tabName)
      {
        case "Lobby": b = bLobby; break;
        case "Find": b = bFind; break;
        case "Leaders": b = bLeaders; break;
        case "News": b = bNews; break;
        case "Singleplayer": b = bSingleplayer;
          bSingleplayer.gameObject.SetActive(true);
          bMultiplayer.gameObject.SetActive(false);
          canvasSingleplayer.SetActive (true);
          break;
        case "Multiplayer": b = bMultiplayer;
          bSingleplayer.gameObject.SetActive(false);
          bMultiplayer.gameObject.SetActive(true);
          canvasSingleplayer.SetActive (false);

          break;
        case "PlayAsGuest":
          phpLogin.s.playAsGuest();
          break;
      }

      if (btnActiveSprite)
      {
        b.GetComponent<Image>().sprite = btnActiveSprite;
      }

      // Resets every label under the tab panel, then makes the chosen button's "Text" child white.
      foreach (Text t in panel_Tabs.transform.GetComponentsInChildren<Text>())
      {
        t.color = origTxtColor;
      }

      b.transform.Find("Text").GetComponent<Text>().color = new Color (1f, 1f, 1f);
      MainMenu.s.updateGUI ();

    }

    public void createRoom(int mapIndex)
    {
      MainMenu.s.createRoom (mapIndex);
    }

    public void updateUI ()
    {
      // With a quit button present, a logged-out player sees only that button and the stats below
      // are skipped.
      if (bQuit)
      {
        // if playing game - dissapear quit btn
        if (phpLogin.logged == false)
        {
          bQuit.gameObject.SetActive (true);
          return;
        }
        else bQuit.gameObject.SetActive (false);
      }

      panel_PlayerInfo.SetActive(true);
      tNickname.text = phpLogin.formNickname;
      // The "#,#" format gives an empty string for 0, so the next line puts "0" in its place.
      string showCurLevel = phpLogin.curLevel.ToString("#,#");
      if (phpLogin.curLevel == 0) showCurLevel = "0";
      tLevel.text = "Level: " + showCurLevel;
      tRank.text =  "Rank: " + phpLogin.curRank.Commas();

      // keep XP local.
      int xp = Mathf.FloorToInt (phpLogin.xp);
      string showXP = "0";
      if (xp > 0)
        {
            // Displayed XP is the stored XP scaled by Game.xpCoef; the stored values themselves
            // are not changed.
            showXP = Mathf.FloorToInt (xp * Game.xpCoef).Commas ();
        }
      tXP.text = "XP: " + showXP;


      // Make local and calc
      int needed = Mathf.FloorToInt (phpLogin.xpNeeded - phpLogin.xp);
      tNeed.text = "Need: " + Mathf.FloorToInt(needed * Game.xpCoef).Commas ();

      // Progress is measured within the current level. With 1000 XP needed to reach it, 1500 XP
      // held and 3000 needed for the next level, the slider shows 500 / 2000 = 0.25.
      int thisLevelXP = Game.calcXPNeededForLevel (phpLogin.curLevel);
      int levelProgXP = phpLogin.xp - thisLevelXP;
      int totalNeeded = phpLogin.xpNeeded - thisLevelXP;

      if (slider_XP)
        {
            slider_XP.gameObject.SetActive(true);
            slider_XP.value = (float) levelProgXP / totalNeeded;
        }

    }
  }
}
