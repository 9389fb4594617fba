// The project's Photon-shaped network API (PUN classic names): each member forwards to Zalritor.NetworkProvider.Current.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zalritor;
using Zalritor.Net;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Each provider-backed read falls back to a neutral value (false, Disconnected, null, an empty
/// array or 0) while no provider is set, so these members can be polled before the network starts.
/// </summary>
public static class PhotonNetwork
{
    /// <summary>
    /// Read again on every access rather than cached, so replacing NetworkProvider.Current takes
    /// effect on the next call.
    /// </summary>
    static INetworkProvider Provider => NetworkProvider.Current;

    /// <summary>The objects that get the network callbacks by SendMessage; none while null.</summary>
    public static HashSet<GameObject> SendMonoMessageTargets;
    public static ServerSettings PhotonServerSettings = new ServerSettings();

    // Kept by the layer itself: no provider reads them.
    public static string playerName { get; set; } = "";
    public static int sendRate { get; set; } = 20;
    public static int sendRateOnSerialize { get; set; } = 10;

    public static bool connected => Provider?.IsConnected ?? false;
    public static bool connectedAndReady => Provider?.IsConnectedAndReady ?? false;
    public static ConnectionState connectionState => Provider?.ConnectionState ?? ConnectionState.Disconnected;
    public static ClientState connectionStateDetailed => Provider?.ConnectionStateDetailed ?? ClientState.Disconnected;
    public static bool inRoom => Provider?.InRoom ?? false;
    public static bool isMasterClient => Provider?.IsMasterClient ?? false;
    public static Room room => Provider?.CurrentRoom;
    public static PhotonPlayer player => Provider?.LocalPlayer;
    public static PhotonPlayer[] playerList => Provider?.PlayerList ?? Array.Empty<PhotonPlayer>();
    public static PhotonPlayer[] otherPlayers => Provider?.OtherPlayers ?? Array.Empty<PhotonPlayer>();
    /// <summary>
    /// If the local player is master, that player is returned directly; otherwise the first listed
    /// player flagged IsMasterClient, or null when none is flagged or the list is empty.
    /// </summary>
    public static PhotonPlayer masterClient => isMasterClient ? player : playerList.FirstOrDefault(p => p.IsMasterClient);
    /// <summary>Players in the listed rooms (at least those of the own room).</summary>
    public static int countOfPlayers => Math.Max(room?.PlayerCount ?? 0, GetRoomList().Sum(r => r.PlayerCount));
    public static double time => Provider?.Time ?? 0;
    public static int ServerTimestamp => Provider?.ServerTimestamp ?? 0;

    /// <summary>
    /// True only means the request was handed to a provider, not that the connection succeeded;
    /// false means no provider is set.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (Provider == null) return false;
        Provider.ConnectUsingSettings(gameVersion);
        return true;
    }
    public static void Disconnect() => Provider?.Disconnect();
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        // Refused with false when there is no provider, while disconnected or while already in a
        // room; JoinRoom keeps the same guard.
        if (Provider == null || !Provider.IsConnected || Provider.InRoom) return false;
        Provider.CreateRoom(roomName, roomOptions, typedLobby);
        return true;
    }
    public static bool JoinRoom(string roomName)
    {
        if (Provider == null || !Provider.IsConnected || Provider.InRoom) return false;
        Provider.JoinRoom(roomName);
        return true;
    }
    public static bool LeaveRoom()
    {
        // Leaving needs only a current room, not a live connection check.
        if (Provider == null || !Provider.InRoom) return false;
        Provider.LeaveRoom();
        return true;
    }
    /// <summary>
    /// A provider returning null also yields an empty array, so callers can always enumerate the
    /// result.
    /// </summary>
    public static RoomInfo[] GetRoomList() => Provider?.GetRoomList() ?? Array.Empty<RoomInfo>();
    public static int GetPing() => Provider?.GetPing() ?? 0;
    /// <summary>
    /// Returns null when no provider is set, so callers get no object back.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
        => Provider?.Instantiate(prefabName, position, rotation, group, data);
}

/// <summary>
/// Plain settings holder; PreferredRegion defaults to the first CloudRegionCode member.
/// </summary>
public class ServerSettings
{
    public string AppID = "";
    public CloudRegionCode PreferredRegion;
}

public class RoomOptions
{
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
    public byte MaxPlayers;
}

public class TypedLobby
{
    /// <summary>
    /// Shared instance with no state, passed where a lobby is required.
    /// </summary>
    public static readonly TypedLobby Default = new TypedLobby();
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }
public enum ConnectionState { Disconnected, Connecting, Connected, ConnectingToMasterserver, DisconnectingFromMasterserver }
public enum ClientState { Disconnected, Joined }
public enum DisconnectCause { ServerTimeout }
public enum CloudRegionCode { eu, us, asia, jp, au, usw, sa, cae, kr }
