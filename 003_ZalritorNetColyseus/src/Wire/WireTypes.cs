/*
 * Plain data shapes for the JSON messages exchanged with the room server: the Out classes are
 * written by the client and the In classes are read back from the server. Vec3 and Quat carry
 * Unity vectors and rotations as flat float fields, with From converting a Unity value into them
 * and ToUnity converting back. Networked objects are keyed by an integer viewId and players by
 * integer actor ids, so spawn, despawn, RPC, stream and ownership messages all point at the same
 * view through that one number.
 */
using System;
using System.Collections.Generic;

namespace Zalritor.Net.Colyseus.Wire
{
    // -----------------------------------------------------------------
    // Outgoing messages (client → server)
    //
    // Field names on these classes ARE the wire property names. Newtonsoft
    // serializes them 1:1 to JSON.
    // -----------------------------------------------------------------

    [Serializable]
    public struct Vec3
    {
        public float x;
        public float y;
        public float z;

        /// <summary>
        /// From and ToUnity copy the three components unchanged, so a round trip returns an equal
        /// Vector3.
        /// </summary>
        public static Vec3 From(UnityEngine.Vector3 v) => new Vec3 { x = v.x, y = v.y, z = v.z };
        public UnityEngine.Vector3 ToUnity() => new UnityEngine.Vector3(x, y, z);
    }

    [Serializable]
    public struct Quat
    {
        public float x;
        public float y;
        public float z;
        public float w;

        /// <summary>
        /// All four components are copied as they are, with no normalization, so a non-unit
        /// quaternion arrives as the same four numbers.
        /// </summary>
        public static Quat From(UnityEngine.Quaternion q) =>
            new Quat { x = q.x, y = q.y, z = q.z, w = q.w };
        public UnityEngine.Quaternion ToUnity() => new UnityEngine.Quaternion(x, y, z, w);
    }

    [Serializable]
    public class InstantiateOut
    {
        public string prefabName;
        public Vec3 position;
        public Quat rotation;
        /// <summary>
        /// Because data is typed object, any value Newtonsoft can serialize may be placed here; the
        /// receiver gets it back as a JToken or primitive, not as the sender's type.
        /// </summary>
        public object data;
    }

    [Serializable]
    public class DestroyOut
    {
        public int viewId;
    }

    [Serializable]
    public class RpcOut
    {
        public int viewId;
        public string methodName;
        public string target;
        /// <summary>
        /// Nullable so the message can carry no actor id at all; with default Newtonsoft settings a
        /// null here is written as JSON null.
        /// </summary>
        public int? targetActorId;
        public object[] args;
    }

    [Serializable]
    public class StreamOut
    {
        public int viewId;
        public string payload;   // base64-encoded object[]
    }

    [Serializable]
    public class SetRoomPropsOut
    {
        public Dictionary<string, object> props;
    }

    [Serializable]
    public class SetPlayerPropsOut
    {
        public int actorId;
        public Dictionary<string, object> props;
    }

    [Serializable]
    public class RaiseEventOut
    {
        public int code;
        public object content;
        public string target;
        public bool cache;
    }

    [Serializable]
    public class TransferOwnershipOut
    {
        public int viewId;
        public int newOwnerActorId;
    }

    // -----------------------------------------------------------------
    // Incoming messages (server → client)
    // -----------------------------------------------------------------

    /// <summary>First message after joining — local actor id, full roster,
    /// every view currently alive in the room and the cached events.</summary>
    [Serializable]
    public class WelcomeIn
    {
        public int actorNumber;
        public bool isMaster;
        /// <summary>
        /// Values in object-typed dictionaries come back from Newtonsoft as long for whole numbers
        /// and double for fractions, so a prop sent as int 5 is read as long 5.
        /// </summary>
        public Dictionary<string, object> roomProps;
        public int maxPlayers;
        public RosterEntry[] roster;
        /// <summary>
        /// Nullable so the message can state that no master actor id is set.
        /// </summary>
        public int? master;
        public ViewBacklogEntry[] viewBacklog;
        public CachedEventIn[] cachedEvents;
    }

    [Serializable]
    public class RosterEntry
    {
        public int actorId;
        public string sessionId;
        public string nickname;
        public Dictionary<string, object> props;
    }

    [Serializable]
    public class RosterIn
    {
        public RosterEntry[] players;
        public int? master;
        public int playerCount;
    }

    [Serializable]
    public class RoomStateIn
    {
        public Dictionary<string, object> props;
    }

    [Serializable]
    public class ViewBacklogEntry
    {
        /// <summary>
        /// Same fields as SpawnIn; each entry describes one view that was already alive in the room
        /// when the local client joined.
        /// </summary>
        public int viewId;
        public int ownerActorId;
        public string prefabName;
        public Vec3 position;
        public Quat rotation;
        public object data;
    }

    [Serializable]
    public class SpawnIn
    {
        public int viewId;
        public int ownerActorId;
        public string prefabName;
        public Vec3 position;
        public Quat rotation;
        /// <summary>
        /// When deserialized, this object field holds a Newtonsoft JToken such as a JObject for a
        /// JSON object, or a primitive value.
        /// </summary>
        public object data;
    }

    [Serializable]
    public class DespawnIn
    {
        public int viewId;
    }

    [Serializable]
    public class RpcIn
    {
        public int viewId;
        public string methodName;
        public object[] args;
        public int senderActorId;
    }

    [Serializable]
    public class StreamIn
    {
        public int viewId;
        public string payload;
        public int senderActorId;
    }

    /// <summary>A cached custom event, delivered to a fresh joiner inside
    /// <see cref="WelcomeIn"/>.</summary>
    [Serializable]
    public class CachedEventIn
    {
        /// <summary>
        /// Same fields as EventIn.
        /// </summary>
        public int code;
        public object content;
        public int senderActorId;
    }

    [Serializable]
    public class EventIn
    {
        public int code;
        public object content;
        public int senderActorId;
    }

    [Serializable]
    public class OwnershipIn
    {
        public int viewId;
        public int newOwnerActorId;
    }

    [Serializable]
    public class MasterSwitchedIn
    {
        public int newMasterActorId;
    }
}
