// The project's Photon-shaped views, RPC attribute, message info, stream and Photon base behaviours (PUN classic names).
using System;
using System.Collections.Generic;
using UnityEngine;
using Zalritor;

/// <summary>A networked object's identity: view id, owner actor, instantiation data, observed components.</summary>
public class PhotonView : MonoBehaviour
{
    [SerializeField] int viewIdField;
    public int ownerId;
    public Component[] ObservedComponents;

    public int viewID { get => viewIdField; set => viewIdField = value; }
    public object[] instantiationData { get; set; }
    /// <summary>The owner, looked up in the current players each time (scene views have none).</summary>
    public PhotonPlayer owner => NetworkProvider.Current?.GetPlayerById(ownerId);
    /// <summary>Owned by the local player; a scene view (owner 0) belongs to the master.</summary>
    public bool isMine => ownerId == 0 ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player?.ID;

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
        => NetworkProvider.Current?.SendRpc(this, methodName, target, parameters);
    public void RPC(string methodName, PhotonPlayer targetPlayer, params object[] parameters)
        => NetworkProvider.Current?.SendRpcToPlayer(this, methodName, targetPlayer, parameters);
}

/// <summary>Marks a method callable by PhotonView.RPC.</summary>
[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public struct PhotonMessageInfo
{
    public readonly PhotonPlayer sender;
    public readonly PhotonView photonView;
    /// <summary>Local time when the message was taken in (there is no shared clock).</summary>
    public readonly double timestamp;

    public PhotonMessageInfo(PhotonPlayer player, int timestamp, PhotonView view)
    {
        sender = player; photonView = view; this.timestamp = PhotonNetwork.time;
    }
}

/// <summary>The values one OnPhotonSerializeView writes or reads, in order.</summary>
public class PhotonStream
{
    readonly List<object> data;
    int readIndex;

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get; }

    public void SendNext(object obj) { if (isWriting) data.Add(obj); }
    public object ReceiveNext() => !isWriting && readIndex < data.Count ? data[readIndex++] : null;
    public object[] ToArray() => data.ToArray();
}

public static class Extensions
{
    public static PhotonView GetPhotonView(this GameObject go) => go.GetComponent<PhotonView>();
}

namespace Photon
{
    /// <summary>A MonoBehaviour with its PhotonView at hand.</summary>
    public class PhotonMonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    /// <summary>The network callbacks as overridable methods (called by SendMessage on SendMonoMessageTargets).</summary>
    public class PunBehaviour : PhotonMonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnCreatedRoom() { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnDisconnectedFromPhoton() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnPhotonCustomRoomPropertiesChanged(ExitGames.Client.Photon.Hashtable propertiesThatChanged) { }
    }
}
