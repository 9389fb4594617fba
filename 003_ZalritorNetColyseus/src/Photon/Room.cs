// The project's Photon-shaped rooms, players and property tables (PUN classic names, both casings the game uses).
using System.Collections;
using Zalritor;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's property table: a System.Collections.Hashtable (a missing key reads as null).</summary>
    public class Hashtable : System.Collections.Hashtable
    {
    }
}

public class RoomInfo
{
    public string Name { get; set; } = "";
    public int PlayerCount { get; set; }
    public int MaxPlayers { get; set; }
    public bool IsOpen { get; set; } = true;
    public bool IsVisible { get; set; } = true;
    public Hashtable CustomProperties { get; } = new Hashtable();

    public string name => Name;
    public int playerCount => PlayerCount;
    public int maxPlayers => MaxPlayers;
}

public class Room : RoomInfo
{
    public Room(string roomName, int maxPlayers) { Name = roomName; MaxPlayers = maxPlayers; }

    /// <summary>Merges the props into the local copy at once, then sends them.</summary>
    public void SetCustomProperties(Hashtable propsToSet)
    {
        if (propsToSet == null) return;
        if (propsToSet != CustomProperties)
            foreach (DictionaryEntry de in propsToSet) CustomProperties[de.Key] = de.Value;
        NetworkProvider.Current?.SetRoomProperties(propsToSet);
    }
}

public class PhotonPlayer
{
    public PhotonPlayer(int actorId, string name, bool isLocal) { ID = actorId; NickName = name; }

    public int ID { get; }
    public string NickName { get; }
    public string UserId { get; }
    public bool IsMasterClient { get; set; }
    public Hashtable CustomProperties { get; } = new Hashtable();
    public Hashtable customProperties => CustomProperties;

    /// <summary>Merges the props into the local copy at once, then sends them.</summary>
    public void SetCustomProperties(Hashtable propsToSet)
    {
        if (propsToSet == null) return;
        if (propsToSet != CustomProperties)
            foreach (DictionaryEntry de in propsToSet) CustomProperties[de.Key] = de.Value;
        NetworkProvider.Current?.SetPlayerProperties(ID, propsToSet);
    }

    public override string ToString() => $"#{ID:00} '{NickName}'";
}
