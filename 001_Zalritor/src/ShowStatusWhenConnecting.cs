/*
 * Shows a centred box with a connecting message and Photon's detailed connection state while a
 * networked session is starting, and stops drawing once a room is joined.
 */
using UnityEngine;

public class ShowStatusWhenConnecting : MonoBehaviour
{
    public GUISkin Skin;

    void Start()
    {
        // In single-player only this component is removed, so the box never appears.
        if (Zalritor.Game.isSinglePlayer)
        {
            Destroy(this);
        }
    }

    void OnGUI()
    {
        if (Skin != null)
        {
            GUI.skin = Skin;
        }

        float width = 400f;
        float height = 100f;
        GUILayout.BeginArea(new Rect((Screen.width - width) / 2, (Screen.height - height) / 2, width, height), GUI.skin.box);
        GUILayout.Label("Connecting" + GetConnectingDots(), GUI.skin.customStyles[0]);
        GUILayout.Label("Status: " + PhotonNetwork.connectionStateDetailed.ToString());
        GUILayout.EndArea();

        // Disabling stops further OnGUI calls, so the box is hidden for good once the client is in
        // a room.
        if (PhotonNetwork.inRoom)
        {
            enabled = false;
        }
    }

    private string GetConnectingDots()
    {
        string s = "";

        // dots every thrid of a second
        int dots = Mathf.FloorToInt((Time.timeSinceLevelLoad * 3f) % 4);

        for (int i = 0; i < dots; i++)
        {
            s += " .";
        }
        return s;
    }


}
