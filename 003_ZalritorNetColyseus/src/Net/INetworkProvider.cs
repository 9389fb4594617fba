// The project's own network contract: the Photon-shaped API (PhotonNetwork, PhotonView, ...) forwards to NetworkProvider.Current.
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Zalritor.Net
{
    /// <summary>What a network provider offers; ColyseusProvider's public surface.</summary>
    public interface INetworkProvider
    {
        void ConnectUsingSettings(string gameVersion);
        void Disconnect();
        bool IsConnected { get; }
        bool IsConnectedAndReady { get; }
        ConnectionState ConnectionState { get; }
        ClientState ConnectionStateDetailed { get; }

        void CreateRoom(string roomName, RoomOptions options, TypedLobby lobby);
        void JoinRoom(string roomName);
        void JoinRandomRoom();
        void JoinOrCreateRoom(string roomName, RoomOptions options, TypedLobby lobby);
        void LeaveRoom();
        RoomInfo[] GetRoomList();

        Room CurrentRoom { get; }
        bool InRoom { get; }
        bool IsMasterClient { get; }
        PhotonPlayer LocalPlayer { get; }
        PhotonPlayer[] OtherPlayers { get; }
        PhotonPlayer[] PlayerList { get; }
        PhotonPlayer GetPlayerById(int actorId);
        int SpawnedViewCount { get; }

        GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data);
        void SendRpc(PhotonView view, string methodName, PhotonTargets target, object[] parameters);
        void SendRpcToPlayer(PhotonView view, string methodName, PhotonPlayer target, object[] parameters);
        void OnOwnershipTransferred(PhotonView view, int newOwnerId);

        void SetRoomProperties(Hashtable propsToSet);
        void SetPlayerProperties(int actorId, Hashtable propsToSet);
        void RaiseEvent(byte eventCode, object content, RaiseEventTarget target, bool cache);

        int ServerTimestamp { get; }
        double Time { get; }
        int GetPing();
    }
}

namespace Zalritor
{
    /// <summary>The provider the Photon-shaped API forwards to (set by whoever starts the network).</summary>
    public static class NetworkProvider
    {
        public static Net.INetworkProvider Current { get; set; }
    }

    /// <summary>Receivers of a raised event; the names travel on the wire.</summary>
    public enum RaiseEventTarget { All, Others, MasterClient }
}
