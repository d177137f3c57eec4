// Stand-in for Photon PUN 1 (classic API): the option, settings, player and room types, the enums and
// the callback interface that src names. The connection itself is in NetworkingPeer.cs.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

public enum ClientState
{
    Uninitialized, PeerCreated, Queued, Authenticated, JoinedLobby, DisconnectingFromMasterserver,
    ConnectingToGameserver, ConnectedToGameserver, Joining, Joined, Leaving, DisconnectingFromGameserver,
    ConnectingToMasterserver, QueuedComingFromGameserver, Disconnecting, Disconnected, ConnectedToMaster,
    ConnectingToNameServer, ConnectedToNameServer, DisconnectingFromNameServer, Authenticating
}

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }

/// <summary>The values are the client status codes, which the game shows as "pun_error_&lt;code&gt;".</summary>
public enum DisconnectCause
{
    ExceptionOnConnect = 1023, SecurityExceptionOnConnect = 1022, Exception = 1026, DisconnectByServerTimeout = 1041,
    DisconnectByServerLogic = 1043, DisconnectByServerUserLimit = 1042, DisconnectByClientTimeout = 1040,
    InternalReceiveException = 1039, InvalidAuthentication = 32767, MaxCcuReached = 32757, InvalidRegion = 32756
}

public enum EventCaching : byte { DoNotCache = 0, MergeCache = 1, ReplaceCache = 2, RemoveCache = 3, AddToRoomCache = 4, AddToRoomCacheGlobal = 5, RemoveFromRoomCache = 6 }

public enum ReceiverGroup : byte { Others = 0, All = 1, MasterClient = 2 }

public enum PhotonLogLevel { ErrorsOnly, Informational, Full }

/// <summary>The byte keys of the well-known room properties.</summary>
public class GamePropertyKey
{
    public const byte MaxPlayers = 255;
    public const byte IsVisible = 254;
    public const byte IsOpen = 253;
    public const byte PlayerCount = 252;
    public const byte PlayerTtl = 246;
    public const byte EmptyRoomTtl = 245;
}

public class RoomOptions
{
    public bool IsVisible = true;
    public bool IsOpen = true;
    public byte MaxPlayers;
    /// <summary>Milliseconds a dropped player stays inactive in the room (0: leaves at once, -1: forever).</summary>
    public int PlayerTtl;
    public Hashtable CustomRoomProperties;
}

public class RaiseEventOptions
{
    public static readonly RaiseEventOptions Default = new RaiseEventOptions();
    public EventCaching CachingOption;
    public ReceiverGroup Receivers;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
    public string Name = string.Empty;
}

public class AuthenticationValues
{
    public AuthenticationValues() { }
    public AuthenticationValues(string userId) { UserId = userId; }
    /// <summary>Set by the server when it was empty on connect.</summary>
    public string UserId { get; set; }
}

/// <summary>The "PhotonServerSettings" asset; ServerAddress and ServerPort name the relay.</summary>
public class ServerSettings : ScriptableObject
{
    public string AppID = string.Empty;
    public string ServerAddress = string.Empty;
    public int ServerPort;
    public bool RunInBackground = true;
    public DebugLevel NetworkLogging = DebugLevel.ERROR;
    public PhotonLogLevel PunLogging = PhotonLogLevel.ErrorsOnly;
}

public class PhotonMessageInfo
{
    public PhotonPlayer sender;
    public double timestamp;
}

public class PhotonPlayer
{
    internal PhotonPlayer(int id, string nickName) { ID = id; NickName = nickName; }

    /// <summary>The actor number in the room (-1 outside one).</summary>
    public int ID { get; internal set; }
    public string NickName { get; set; }
    /// <summary>True while a dropped player may still rejoin (player time-to-live).</summary>
    public bool IsInactive { get; internal set; }
    internal string UserId;

    public override string ToString() => $"#{ID:00} '{NickName}'" + (IsInactive ? " (inactive)" : "");
}

/// <summary>The room the client is in. Setting IsOpen, IsVisible or MaxPlayers sends the change to the room.</summary>
public class Room
{
    internal bool isOpen, isVisible;
    internal int maxPlayers;
    internal readonly Dictionary<int, PhotonPlayer> players = new Dictionary<int, PhotonPlayer>();

    internal Room(string name) { Name = name; }

    public string Name { get; private set; }
    public Hashtable CustomProperties { get; } = new Hashtable();
    public int PlayerCount => players.Count;

    public bool IsOpen
    {
        get => isOpen;
        set { if (value != isOpen) PhotonNetwork.networkingPeer.OpSetPropertiesOfRoom(new Hashtable { { GamePropertyKey.IsOpen, value } }); isOpen = value; }
    }

    public bool IsVisible
    {
        get => isVisible;
        set { if (value != isVisible) PhotonNetwork.networkingPeer.OpSetPropertiesOfRoom(new Hashtable { { GamePropertyKey.IsVisible, value } }); isVisible = value; }
    }

    public int MaxPlayers
    {
        get => maxPlayers;
        set { if (value != maxPlayers) PhotonNetwork.networkingPeer.OpSetPropertiesOfRoom(new Hashtable { { GamePropertyKey.MaxPlayers, (byte)value } }); maxPlayers = value; }
    }

    internal PhotonPlayer[] PlayersById => players.Values.OrderBy(p => p.ID).ToArray();

    public override string ToString() => $"Room: '{Name}' {(isVisible ? "visible" : "hidden")},{(isOpen ? "open" : "closed")} {PlayerCount}/{maxPlayers} players.";
}

/// <summary>PUN's callbacks. PUN calls them by name on every MonoBehaviour in the loaded scenes.</summary>
public interface IPunCallbacks
{
    void OnConnectedToPhoton();
    void OnLeftRoom();
    void OnMasterClientSwitched(PhotonPlayer newMasterClient);
    void OnPhotonCreateRoomFailed(object[] codeAndMsg);
    void OnPhotonJoinRoomFailed(object[] codeAndMsg);
    void OnCreatedRoom();
    void OnJoinedLobby();
    void OnLeftLobby();
    void OnFailedToConnectToPhoton(DisconnectCause cause);
    void OnConnectionFail(DisconnectCause cause);
    void OnDisconnectedFromPhoton();
    void OnPhotonInstantiate(PhotonMessageInfo info);
    void OnReceivedRoomListUpdate();
    void OnJoinedRoom();
    void OnPhotonPlayerConnected(PhotonPlayer newPlayer);
    void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer);
    void OnPhotonRandomJoinFailed(object[] codeAndMsg);
    void OnConnectedToMaster();
    void OnPhotonMaxCccuReached();
    void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged);
    void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps);
    void OnUpdatedFriendList();
    void OnCustomAuthenticationFailed(string debugMessage);
    void OnCustomAuthenticationResponse(Dictionary<string, object> data);
    void OnWebRpcResponse(OperationResponse response);
    void OnOwnershipRequest(object[] viewAndPlayer);
    void OnLobbyStatisticsUpdate();
    void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer);
    void OnOwnershipTransfered(object[] viewAndPlayers);
}

namespace Photon
{
    /// <summary>PUN's MonoBehaviour base for scripts that receive its callbacks.</summary>
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
    }
}
