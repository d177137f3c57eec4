// Stand-in for Photon PUN 1's PhotonNetwork (classic static API), as a client of the stand-in relay.
// The server comes from the "PhotonServerSettings" asset (src/Resources/PhotonServerSettings.json:
// ServerAddress, ServerPort); the setting STUBS_PHOTON_SERVER=host:port overrides it.
using System;
using System.IO;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    /// <summary>Called on the main thread for every event raised in the room.</summary>
    public static EventCallback OnEventCall;

    public static readonly NetworkingPeer networkingPeer = new NetworkingPeer();

    static ServerSettings _settings;

    static PhotonNetwork()
    {
        EngineLoop.EarlyTick += networkingPeer.Dispatch;
        EngineLoop.ResetHooks += () =>
        {
            networkingPeer.Reset();
            OnEventCall = null;
            _settings = null;
            EngineLoop.EarlyTick += networkingPeer.Dispatch;
        };
    }

    public static ServerSettings PhotonServerSettings
    {
        get
        {
            if (_settings == null) _settings = LoadSettings();
            return _settings;
        }
    }

    /// <summary>The asset through Resources; until the data-file loader gives it, the same data file read directly.</summary>
    static ServerSettings LoadSettings()
    {
        var s = Resources.Load<ServerSettings>("PhotonServerSettings");
        if (s != null) return s;
        s = ScriptableObject.CreateInstance<ServerSettings>();
        var file = Path.Combine(AppContext.BaseDirectory, "Resources", "PhotonServerSettings.json");
        if (File.Exists(file)) JsonConvert.PopulateObject(JObject.Parse(File.ReadAllText(file))["fields"].ToString(), s);
        else Debug.LogError("PhotonServerSettings: no data file " + file);
        return s;
    }

    public static AuthenticationValues AuthValues { get; set; }

    public static string playerName
    {
        get => networkingPeer.localPlayer.NickName;
        set => networkingPeer.localPlayer.NickName = value;
    }

    public static PhotonPlayer player => networkingPeer.localPlayer;
    public static PhotonPlayer[] playerList => networkingPeer.room != null ? networkingPeer.room.PlayersById : new PhotonPlayer[0];
    public static Room room => networkingPeer.room;
    public static bool isMasterClient => networkingPeer.room != null && networkingPeer.masterId == player.ID;

    public static bool connected => networkingPeer.PeerState == PeerStateValue.Connected && !networkingPeer.connecting;
    public static bool connecting => networkingPeer.connecting;
    public static bool connectedAndReady => connected && networkingPeer.IsReady;
    public static ClientState connectionStateDetailed => networkingPeer.State;

    public static ConnectionState connectionState
    {
        get
        {
            switch (networkingPeer.PeerState)
            {
                case PeerStateValue.Connecting: return ConnectionState.Connecting;
                case PeerStateValue.Connected: return ConnectionState.Connected;
                case PeerStateValue.Disconnecting: return ConnectionState.Disconnecting;
                case PeerStateValue.InitializingApplication: return ConnectionState.InitializingApplication;
                default: return ConnectionState.Disconnected;
            }
        }
    }

    /// <summary>Connects to the server of the settings; OnConnectedToPhoton, then OnConnectedToMaster.</summary>
    public static bool ConnectUsingSettings(string gameVersion) => networkingPeer.Connect(gameVersion, false);

    /// <summary>Leaves the room (OnLeftRoom) and the server (OnDisconnectedFromPhoton).</summary>
    public static void Disconnect() => networkingPeer.Disconnect();

    /// <summary>After a lost connection: back into the last room as the same (inactive) player, within its time-to-live.</summary>
    public static bool ReconnectAndRejoin() => networkingPeer.ReconnectAndRejoin();

    public static bool JoinRandomRoom() => JoinRandomRoom(null, 0);
    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers) =>
        networkingPeer.EnterRoom("random", null, null, expectedCustomRoomProperties, expectedMaxPlayers);

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby) =>
        networkingPeer.EnterRoom("create", roomName, roomOptions ?? new RoomOptions(), null, 0);

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (string.IsNullOrEmpty(roomName)) { Debug.LogError("JoinOrCreateRoom failed. A roomname is required."); return false; }
        return networkingPeer.EnterRoom("joinOrCreate", roomName, roomOptions ?? new RoomOptions(), null, 0);
    }

    public static bool JoinRoom(string roomName)
    {
        if (string.IsNullOrEmpty(roomName)) { Debug.LogError("JoinRoom failed. A roomname is required."); return false; }
        return networkingPeer.EnterRoom("join", roomName, null, null, 0);
    }

    /// <summary>becomeInactive: the player stays in the room inactive for the player time-to-live.</summary>
    public static bool LeaveRoom(bool becomeInactive = true) => networkingPeer.LeaveRoom(becomeInactive);

    /// <summary>Sends an event to the room (the server passes it on, to the sender too for ReceiverGroup.All).</summary>
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options) =>
        networkingPeer.RaiseEvent(eventCode, eventContent, options ?? RaiseEventOptions.Default);
}
