/*
 * Covers the whole screen with a 75%-opaque black overlay and draws labelText centred on it in
 * white, 18-point text.
 */
using CrazyGames;
using UnityEngine;

public class CrazyAdPreview : MonoBehaviour
{
    public string labelText;

    readonly GUIStyle guiStyle = new GUIStyle();

    void Start()
    {
        guiStyle.alignment = TextAnchor.MiddleCenter;
        guiStyle.normal.textColor = Color.white;
        guiStyle.fontSize = 18;
    }

    private void OnGUI()
    {
        GUI.color = new Color(0f, 0f, 0f, 0.75f);
        GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Texture2D.whiteTexture);
        // GUI.color is reset to white so the label is not tinted by the overlay colour.
        GUI.color = Color.white;
        GUI.Label(new Rect(0f, 0f, Screen.width, Screen.height), this.labelText, guiStyle);
    }
}
