/*
 * What the player chose in the lobby for the next room, kept on GameData across scene loads:
 * the map, whether this client hosts (creates) the room, its name, the level window
 * (chosenRoomMaxLevel -1 = no maximum) and whether it is private.
 */
namespace Zalritor
{
    [System.Serializable]
    public class Choices
    {
        public MapInfo chosenMap;
        public bool isHost;
        public string chosenRoomName = "";
        public int chosenRoomMinLevel = 0;
        public int chosenRoomMaxLevel = -1;
        public bool chosePrivateRoom;
    }
}
