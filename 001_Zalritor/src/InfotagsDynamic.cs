/*
 * Stacks player info text tags in a red and a blue team panel, one row per tag, with each new row
 * placed ySep lower than the one before. addTag creates and places a tag, and removeTag deletes
 * one and calls realignTags, which renumbers the rest so no gaps remain. Start fills both panels
 * with sample tags and then removes one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InfotagsDynamic : MonoBehaviour
{
    public Transform panelRedTeam;
    public Transform panelBlueTeam;
    public GameObject playerInfoTxtObjRed;
    public GameObject playerInfoTxtObjBlue;

    public float ySep = 40;

    /// <summary>
    /// Holds the tags of both teams in creation order; realignTags walks this list to place them
    /// again.
    /// </summary>
    private List<UnityEngine.UI.Text> playerInfoTxts;
    /// <summary>
    /// Row counters per team; each new tag takes the next row.
    /// </summary>
    private int cInfoTxtRed = 0;
    private int cInfoTxtBlue = 0;

    private float borderX;
    private float borderY;
	// Use this for initialization
	void Start()
    {
        borderX = 50;
        borderY = 20;

        playerInfoTxts = new List<UnityEngine.UI.Text>();

        UnityEngine.UI.Text infoTxt = addTag("red");
        infoTxt.text = "Sample Player\nK:123  F:123";
        UnityEngine.UI.Text infoTxt2 = addTag("blue");
        infoTxt2.text = "TEST\nK:123  F:123";

        addTag("red").text = "Sample Player3\nK:123  F:123";
        addTag("blue").text = "Sample Player4\nK:123  F:123";
        addTag("blue").text = "Sample Player5\nK:123  F:123";
        addTag("blue").text = "Sample Player6\nK:123  F:123";
        addTag("blue").text = "Sample Player7\nK:123  F:123";
        addTag("blue").text = "Sample Player8\nK:123  F:123";
        addTag("blue").text = "Sample Player9\nK:123  F:123";
        addTag("blue").text = "Sample Player10\nK:123  F:123";

        removeTag(infoTxt2);
    }

    public UnityEngine.UI.Text addTag(string _teamName)
    {
        GameObject infoGO;

        // Any team name other than "red" gets the blue prefab and the blue panel.
        if (_teamName == "red")
            infoGO = Instantiate(playerInfoTxtObjRed);
        else
            infoGO = Instantiate(playerInfoTxtObjBlue);

        UnityEngine.UI.Text playerInfoTxt = infoGO.GetComponent<UnityEngine.UI.Text>();
        playerInfoTxts.Add(playerInfoTxt);

        if (_teamName == "red")
            playerInfoTxt.transform.SetParent(panelRedTeam);
        else
            playerInfoTxt.transform.SetParent(panelBlueTeam);

        // anchor to the bottom edge, stretched horizontally
        playerInfoTxt.rectTransform.anchorMin = new Vector2(0, 0);
        playerInfoTxt.rectTransform.anchorMax = new Vector2(1, 0);

        if (_teamName == "red")
        {
            cInfoTxtRed++;

            playerInfoTxt.rectTransform.offsetMin = new Vector2(borderX, 0);

            // The top edge sits at Screen.height - borderY - row * ySep above the bottom anchor:
            // with height 1080, borderY 20 and ySep 40, the third red tag tops out at 940. Red
            // tags use borderX for x and blue tags use -borderX.
            playerInfoTxt.rectTransform.offsetMax = new Vector2(borderX, Screen.height - borderY - (cInfoTxtRed * ySep));
        }
        else
        {
            cInfoTxtBlue++;

            playerInfoTxt.rectTransform.offsetMin = new Vector2(-borderX, 0);

            playerInfoTxt.rectTransform.offsetMax = new Vector2(-borderX, Screen.height - borderY - (cInfoTxtBlue * ySep));
        }

        return playerInfoTxt;
    }

    public void removeTag(UnityEngine.UI.Text _playerInfoTxt)
    {
        playerInfoTxts.Remove(_playerInfoTxt);

        // The list entry is dropped first, so the tag no longer counts in the realign, even though
        // Destroy only happens at the end of the frame.
        if (_playerInfoTxt) Destroy(_playerInfoTxt.gameObject);
        realignTags();
    }

    private void realignTags()
    {
        cInfoTxtRed = 0;
        cInfoTxtBlue = 0;
        foreach (UnityEngine.UI.Text infoTxt in playerInfoTxts)
        {
            // Team is judged by the panel addTag put the tag in.
            if (infoTxt.transform.parent == panelRedTeam)
            {
                cInfoTxtRed++;

                infoTxt.rectTransform.offsetMax = new Vector2(borderX, Screen.height - borderY - (cInfoTxtRed * ySep));
            }
            else
            {
                cInfoTxtBlue++;
                // Only offsetMax changes here, so rows move up while the offsetMin set in addTag
                // stays as it was.
                infoTxt.rectTransform.offsetMax = new Vector2(-borderX, Screen.height - borderY - (cInfoTxtBlue * ySep));
            }
        }
    }

   
}
