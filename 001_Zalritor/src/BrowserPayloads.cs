/*
 * Payloads of BrowserEventManager's events for the hosting web page: the mode and map of the match
 * being played, and the room a player joined with whether others may still join it.
 */
[System.Serializable]
public class GameContextPayload
{
    public string mode;
    public string map;
}

[System.Serializable]
public class RoomJoinedPayload
{
    public string roomName;
    public bool isJoinable;
}
