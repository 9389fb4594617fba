/*
 * Garage start button that swaps its texture on hover and, each frame, reads the lock state
 * published by btn_garage_Arrow2 to show a locked texture and a lock message. A click on an
 * unlocked choice plays a sound, hides the arrows, the button itself and the upgrades panel, and
 * shows the loading object. Two seconds later it asks MainMenu to load the chosen map. OnGUI draws
 * the current message in layered colours, and a null message draws nothing.
 */
using UnityEngine;
using Zalritor;

class btn_garage_Go : MonoBehaviour
{
    /// <summary>
    /// When true, Start turns off the main camera and at once sends loadChosenMap to the object
    /// named "Photon", skipping the garage.
    /// </summary>
    private bool debugMode = false;

    Zalritor.Game g;
    public AudioClip clickSnd;
    public Texture btnTexture;
    public Texture btnTextureOV;
    public Texture btnTextureLocked;
    public GameObject leftArrow;
    public GameObject rightArrow;
    public GameObject hideOnClick;
    public GUISkin customSkin;

    /// <summary>
    /// Starts empty rather than null, so OnGUI draws empty labels until a locked choice has been
    /// shown and then cleared.
    /// </summary>
    string msg = "";

    void Start()
    {
        GetComponent<Renderer>().material.mainTexture = btnTexture;
        g = Game.s;
        
        if (debugMode)
        {
            Camera.main.enabled = false;
            GameObject.Find("Photon").SendMessage("loadChosenMap");
        } else
        {
            //hide the pre-made logo that was in the corner
            if (GameObject.Find("screen_bg")) { GameObject.Find("screen_bg").GetComponent<Renderer>().enabled = false; }
            
        }
    }

    void OnMouseEnter()
    {
        GetComponent<Renderer>().material.mainTexture = btnTextureOV;
    }

    void OnMouseExit()
    {
        GetComponent<Renderer>().material.mainTexture = btnTexture;
    }

    void Update()
    {

        //you're locked
        if (btn_garage_Arrow2.curChoiceLocked)
        {
            GetComponent<Renderer>().material.mainTexture = btnTextureLocked;

            // curChosenNum is one-based, so choice 3 reads element 2 of the settings arrays.
            int reqLevelThisCar = GameData.s.settings.reqLevelCars[btn_garage_Arrow2.curChosenNum - 1];  
            if (btn_garage_Arrow2.curChoiceLockedRank) {
                msg = "Locked Until Rank " + GameData.s.settings.reqRankCars[btn_garage_Arrow2.curChosenNum - 1].ToString();
            } else {
                msg = "Locked Until Level " + reqLevelThisCar.ToString();
            }

            // A required level of exactly 999999 overrides either lock message with the
            // coming-soon text.
            if (GameData.s.settings.reqLevelCars[btn_garage_Arrow2.curChosenNum - 1] == 999999)
            {
                msg = "Coming Soon!";
            }


        } else if (GetComponent<Renderer>().material.mainTexture == btnTextureLocked )
        {
            GetComponent<Renderer>().material.mainTexture = btnTexture;
            msg = null;
        }
    }   
    
    void OnMouseUp()
    {
        // Clicks on a locked choice do nothing.
        if (!btn_garage_Arrow2.curChoiceLocked)
        {
            if (clickSnd != null)
            {
                AudioSource.PlayClipAtPoint(clickSnd, Camera.main.transform.position);
            }
            GetComponent<Renderer>().material.mainTexture = btnTexture;

            GarageUI.s.loadingObj.SetActive(true);
            leftArrow.GetComponent<Renderer>().enabled = false;
            leftArrow.GetComponent<Collider>().enabled = false;
            rightArrow.GetComponent<Renderer>().enabled = false;
            rightArrow.GetComponent<Collider>().enabled = false;
            gameObject.GetComponent<Renderer>().enabled = false;
            gameObject.GetComponent<Collider>().enabled = false;
            if (hideOnClick) { hideOnClick.SetActive(false); }
            GarageUI.s.upgradesPanel.SetActive(false);

            // Invoke finds the method by its string name, so renaming loadChosenMap breaks the
            // load without any compile error.
            Invoke("loadChosenMap", 2f);
        }


    }

    void loadChosenMap() { MainMenu.s.loadChosenMap(); }

    void OnGUI()
    {
        if (msg == null) { return; }
        GUI.skin = customSkin;
        // The "huge" style must exist in customSkin, and its text colour is changed in place, so
        // it keeps the last colour set here.
        GUIStyle style = GUI.skin.GetStyle("huge");
        float centerx = Screen.width * 0.1f + 0;
        float centery = Screen.height * 0.6f + 0;

        // The dark copy is offset by +2 and the light copy by -2, then the red copy is drawn on
        // top at the centre, which gives a shadow and highlight edge.
        Rect r = new Rect(centerx + 2, centery + 2, Screen.width, Screen.height);
        style.normal.textColor = new Color(0.15f, 0.1f, 0.1f);
        GUI.Label(r, msg, style);

        Rect r2 = new Rect(centerx - 2, centery - 2, Screen.width, Screen.height);
        style.normal.textColor = new Color(1, 0.6f, 0.6f);
        GUI.Label(r2, msg, style);

        Rect r3 = new Rect(centerx, centery, Screen.width, Screen.height);
        style.normal.textColor = new Color(1f, 0.2f, 0.2f);
        GUI.Label(r3, msg, style);
    }
}
