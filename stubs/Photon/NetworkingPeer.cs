// Stand-in for Photon PUN 1's NetworkingPeer: the client of the stand-in relay (stubs/Server/Relay.cs),
// one WebSocket to ws://<address>/photon carrying JSON messages. The socket runs on background tasks;
// what arrives is queued and handled on the main thread each frame (EngineLoop.EarlyTick), where the
// PUN callbacks go out by name to the MonoBehaviours in the loaded scenes, as PUN sends them.
// One server plays master and game server; a join or leave keeps the one connection.
using System;
using IEnumerable = System.Collections.IEnumerable;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class NetworkingPeer
{
    sealed class Link
    {
        public readonly ClientWebSocket ws = new ClientWebSocket();
        public readonly CancellationTokenSource cts = new CancellationTokenSource();
        public readonly Channel<string> outbox = Channel.CreateUnbounded<string>();
        public bool rejoin, ready, closing;
    }

    readonly ConcurrentQueue<Action> _inbox = new ConcurrentQueue<Action>();
    Link _link;
    string _gameVersion;

    internal readonly PhotonPlayer localPlayer = new PhotonPlayer(-1, string.Empty);
    internal Room room;
    internal int masterId;
    /// <summary>True from a connect (or rejoin) until the client is ready or the attempt failed.</summary>
    internal bool connecting;
    string _lastRoomName;

    public PeerStateValue PeerState { get; private set; } = PeerStateValue.Disconnected;
    internal ClientState State { get; private set; } = ClientState.PeerCreated;

    internal bool IsReady => State == ClientState.ConnectedToMaster || State == ClientState.Joining
        || State == ClientState.Joined || State == ClientState.Leaving;

    /// <summary>Sends the room's new properties (byte keys: GamePropertyKey; string keys: custom ones) to the room.</summary>
    public bool OpSetPropertiesOfRoom(Hashtable gameProperties)
    {
        if (room == null) return false;
        return Send(new JObject { ["op"] = "props", ["props"] = ToWire(gameProperties) });
    }

    // ---- operations (main thread) ----

    internal bool Connect(string gameVersion, bool rejoin)
    {
        if (PeerState != PeerStateValue.Disconnected)
        {
            Debug.LogWarning("Connect failed. Can only connect while in state 'Disconnected'. Current state: " + PeerState);
            return false;
        }
        _gameVersion = gameVersion;
        var link = _link = new Link { rejoin = rejoin };
        PeerState = PeerStateValue.Connecting;
        State = rejoin ? ClientState.ConnectingToGameserver : ClientState.ConnectingToMasterserver;
        connecting = true;
        var address = Environment.GetEnvironmentVariable("STUBS_PHOTON_SERVER");
        if (string.IsNullOrEmpty(address))
            address = PhotonNetwork.PhotonServerSettings.ServerAddress + ":" + PhotonNetwork.PhotonServerSettings.ServerPort;
        Task.Run(() => Run(link, address));
        return true;
    }

    internal bool ReconnectAndRejoin()
    {
        if (_lastRoomName == null) { Debug.LogWarning("ReconnectAndRejoin failed: there is no room to rejoin."); return false; }
        return Connect(_gameVersion, true);
    }

    internal void Disconnect()
    {
        if (PeerState == PeerStateValue.Disconnected) return;
        bool wasInRoom = room != null;
        Close();
        _inbox.Enqueue(() =>
        {
            if (wasInRoom) SendMonoMessage("OnLeftRoom");
            SendMonoMessage("OnDisconnectedFromPhoton");
        });
    }

    internal bool EnterRoom(string mode, string roomName, RoomOptions options, Hashtable expected, byte expectedMaxPlayers)
    {
        if (_link == null || State != ClientState.ConnectedToMaster)
        {
            Debug.LogError("Can't join or create a room now. Client is not on the master server (state: " + State + ").");
            return false;
        }
        var op = new JObject { ["op"] = "join", ["mode"] = mode, ["room"] = roomName, ["nick"] = localPlayer.NickName };
        // Only visibility, openness, MaxPlayers, PlayerTtl and CustomRoomProperties go to the
        // server here; other RoomOptions fields that PUN sends with a create, such as
        // CustomRoomPropertiesForLobby and CleanupCacheOnLeave, are dropped.
        if (options != null)
            op["options"] = new JObject
            {
                ["visible"] = options.IsVisible, ["open"] = options.IsOpen, ["maxPlayers"] = options.MaxPlayers,
                ["playerTtl"] = options.PlayerTtl, ["custom"] = ToWire(options.CustomRoomProperties)
            };
        if (mode == "random") { op["expected"] = ToWire(expected); op["maxPlayers"] = expectedMaxPlayers; }
        State = ClientState.Joining;
        return Send(op);
    }

    internal bool LeaveRoom(bool becomeInactive)
    {
        if (room == null) { Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one."); return false; }
        State = ClientState.Leaving;
        return Send(new JObject { ["op"] = "leave", ["inactive"] = becomeInactive });
    }

    internal bool RaiseEvent(byte eventCode, object content, RaiseEventOptions options)
    {
        if (room == null || State != ClientState.Joined) { Debug.LogWarning("RaiseEvent() failed. Your event is not being sent! Check if your are in a Room."); return false; }
        // Only Receivers and CachingOption of the options are sent; TargetActors, InterestGroup
        // and the other RaiseEventOptions fields that PUN passes on are ignored in this stub.
        return Send(new JObject
        {
            ["op"] = "raise", ["code"] = eventCode, ["content"] = ToToken(content),
            ["receivers"] = (int)options.Receivers, ["cache"] = (int)options.CachingOption
        });
    }

    /// <summary>Handles what arrived, on the main thread (each frame).</summary>
    internal void Dispatch()
    {
        while (_inbox.TryDequeue(out var action))
        {
            try { action(); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    internal void Reset()
    {
        if (_link != null) Close();
        while (_inbox.TryDequeue(out _)) { }
        State = ClientState.PeerCreated;
        _lastRoomName = null;
        localPlayer.NickName = string.Empty;
        PhotonNetwork.AuthValues = null;
    }

    // ---- the connection (background tasks) ----

    async Task Run(Link link, string address)
    {
        try
        {
            await link.ws.ConnectAsync(new Uri("ws://" + address + "/photon"), link.cts.Token);
        }
        catch (Exception e)
        {
            Post(link, () => OnLost(link, DisconnectCause.ExceptionOnConnect, e.Message));
            return;
        }
        Post(link, () => OnOpen(link));
        _ = SendLoop(link);
        var cause = DisconnectCause.DisconnectByServerLogic;
        string reason = "closed by the server";
        var buffer = new byte[16384];
        var text = new MemoryStream();
        try
        {
            while (true)
            {
                var r = await link.ws.ReceiveAsync(new ArraySegment<byte>(buffer), link.cts.Token);
                if (r.MessageType == WebSocketMessageType.Close) break;
                text.Write(buffer, 0, r.Count);
                if (!r.EndOfMessage) continue;
                var msg = JObject.Parse(Encoding.UTF8.GetString(text.ToArray()));
                text.SetLength(0);
                Post(link, () => Handle(link, msg));
            }
        }
        catch (Exception e) { cause = DisconnectCause.Exception; reason = e.Message; }
        link.outbox.Writer.TryComplete();
        Post(link, () => OnLost(link, cause, reason));
    }

    async Task SendLoop(Link link)
    {
        try
        {
            await foreach (var s in link.outbox.Reader.ReadAllAsync())
                await link.ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(s)), WebSocketMessageType.Text, true, link.cts.Token);
            if (link.closing) await link.ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "disconnect", link.cts.Token);
        }
        catch (Exception) { }
        if (link.closing)
        {
            await Task.Delay(2000);
            link.cts.Cancel();
            link.ws.Dispose();
        }
    }

    /// <summary>Queues the handling for the main thread, dropped when the link is no longer the current one.</summary>
    void Post(Link link, Action action) => _inbox.Enqueue(() => { if (link == _link) action(); });

    bool Send(JObject op) => _link != null && _link.outbox.Writer.TryWrite(op.ToString(Formatting.None));

    /// <summary>Ends the current link at once; the socket closes in the background after what was sent.</summary>
    void Close()
    {
        var link = _link;
        _link = null;
        if (link != null) { link.closing = true; link.outbox.Writer.TryComplete(); }
        PeerState = PeerStateValue.Disconnected;
        State = ClientState.Disconnected;
        connecting = false;
        LeftRoom();
    }

    void LeftRoom()
    {
        room = null;
        masterId = 0;
        localPlayer.ID = -1;
        localPlayer.IsInactive = false;
    }

    // ---- what arrives (main thread) ----

    void OnOpen(Link link)
    {
        PeerState = PeerStateValue.Connected;
        if (!link.rejoin) State = ClientState.Authenticating;
        Send(new JObject
        {
            ["op"] = "connect", ["appId"] = PhotonNetwork.PhotonServerSettings.AppID, ["version"] = _gameVersion,
            ["userId"] = PhotonNetwork.AuthValues?.UserId, ["nick"] = localPlayer.NickName
        });
        if (!link.rejoin) SendMonoMessage("OnConnectedToPhoton");
    }

    void OnLost(Link link, DisconnectCause cause, string reason)
    {
        Debug.LogWarning("Photon connection lost: " + reason);
        bool wasReady = link.ready;
        Close();
        if (!wasReady) SendMonoMessage("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
        else SendMonoMessage("OnConnectionFail", cause);
        SendMonoMessage("OnDisconnectedFromPhoton");
    }

    void Handle(Link link, JObject msg)
    {
        switch ((string)msg["type"])
        {
            case "connected":
                link.ready = true;
                if (PhotonNetwork.AuthValues == null) PhotonNetwork.AuthValues = new AuthenticationValues();
                PhotonNetwork.AuthValues.UserId = (string)msg["userId"];
                if (link.rejoin)
                {
                    State = ClientState.ConnectedToGameserver;
                    Send(new JObject { ["op"] = "join", ["mode"] = "rejoin", ["room"] = _lastRoomName, ["nick"] = localPlayer.NickName });
                    State = ClientState.Joining;
                }
                else
                {
                    State = ClientState.ConnectedToMaster;
                    connecting = false;
                    SendMonoMessage("OnConnectedToMaster");
                }
                break;
            case "joined":
                room = ReadRoom((JObject)msg["room"]);
                localPlayer.IsInactive = false;
                State = ClientState.Joined;
                connecting = false;
                _lastRoomName = room.Name;
                if ((bool)msg["created"]) SendMonoMessage("OnCreatedRoom");
                SendMonoMessage("OnJoinedRoom");
                break;
            case "joinFailed":
                JoinFailed((string)msg["mode"], (short)msg["code"], (string)msg["message"]);
                break;
            case "left":
                if (room == null) break;
                LeftRoom();
                State = ClientState.ConnectedToMaster;
                SendMonoMessage("OnLeftRoom");
                SendMonoMessage("OnConnectedToMaster");
                break;
            case "error":
                Debug.LogWarning("Photon server: " + msg["message"]);
                break;
            default:
                if (room != null) HandleRoomMessage(msg);
                break;
        }
    }

    void JoinFailed(string mode, short code, string message)
    {
        var codeAndMsg = new object[] { code, message };
        if (mode == "rejoin")
        {
            // As on a game server: the client goes back to the master server after the failure.
            connecting = false;
            PeerState = PeerStateValue.Connecting;
            State = ClientState.ConnectingToMasterserver;
            SendMonoMessage("OnPhotonJoinRoomFailed", codeAndMsg);
            var link = _link;
            Post(link, () =>
            {
                PeerState = PeerStateValue.Connected;
                State = ClientState.ConnectedToMaster;
                SendMonoMessage("OnConnectedToMaster");
            });
            return;
        }
        State = ClientState.ConnectedToMaster;
        SendMonoMessage(mode == "random" ? "OnPhotonRandomJoinFailed" : mode == "create" ? "OnPhotonCreateRoomFailed" : "OnPhotonJoinRoomFailed", codeAndMsg);
    }

    void HandleRoomMessage(JObject msg)
    {
        PhotonPlayer p;
        switch ((string)msg["type"])
        {
            case "event":
                PhotonNetwork.OnEventCall?.Invoke((byte)msg["code"], FromToken(msg["content"]), (int)msg["sender"]);
                break;
            case "playerJoined":
                p = ReadPlayer((JObject)msg["player"]);
                room.players[p.ID] = p;
                SendMonoMessage("OnPhotonPlayerConnected", p);
                break;
            case "playerActivity":
                if (!room.players.TryGetValue((int)msg["id"], out p)) break;
                p.IsInactive = (bool)msg["inactive"];
                SendMonoMessage("OnPhotonPlayerActivityChanged", p);
                break;
            case "playerLeft":
                if (!room.players.TryGetValue((int)msg["id"], out p)) break;
                room.players.Remove(p.ID);
                SendMonoMessage("OnPhotonPlayerDisconnected", p);
                break;
            case "master":
                masterId = (int)msg["id"];
                room.players.TryGetValue(masterId, out p);
                SendMonoMessage("OnMasterClientSwitched", p);
                break;
            case "props":
                var changed = FromWire((JObject)msg["props"]);
                ApplyProperties(room, changed);
                SendMonoMessage("OnPhotonCustomRoomPropertiesChanged", changed);
                break;
        }
    }

    Room ReadRoom(JObject o)
    {
        var r = new Room((string)o["name"]);
        ApplyProperties(r, FromWire((JObject)o["props"]));
        localPlayer.ID = (int)o["actor"];
        foreach (JObject po in o["players"])
        {
            var p = (int)po["id"] == localPlayer.ID ? localPlayer : ReadPlayer(po);
            p.IsInactive = (bool)po["inactive"];
            r.players[p.ID] = p;
        }
        masterId = (int)o["master"];
        return r;
    }

    static PhotonPlayer ReadPlayer(JObject o) =>
        new PhotonPlayer((int)o["id"], (string)o["nick"]) { IsInactive = (bool)o["inactive"], UserId = (string)o["userId"] };

    static void ApplyProperties(Room r, Hashtable props)
    {
        foreach (var kv in props)
        {
            if (kv.Key is byte key)
            {
                if (key == GamePropertyKey.IsOpen) r.isOpen = Convert.ToBoolean(kv.Value);
                else if (key == GamePropertyKey.IsVisible) r.isVisible = Convert.ToBoolean(kv.Value);
                else if (key == GamePropertyKey.MaxPlayers) r.maxPlayers = Convert.ToInt32(kv.Value);
            }
            else if (kv.Value == null) r.CustomProperties.Remove(kv.Key);
            else r.CustomProperties[kv.Key] = kv.Value;
        }
    }

    // ---- the wire form: byte keys (well-known properties) as "#<n>", values as JSON ----

    static JObject ToWire(Hashtable h)
    {
        var o = new JObject();
        // Keys that are not bytes are sent as their ToString text and come back from FromWire as
        // strings, so an int key 5 returns as "5", unlike Photon's serialization, which keeps the
        // key's type.
        if (h != null) foreach (var kv in h) o[kv.Key is byte b ? "#" + b : kv.Key.ToString()] = ToToken(kv.Value);
        return o;
    }

    static Hashtable FromWire(JObject o)
    {
        var h = new Hashtable();
        if (o != null)
            foreach (var p in o.Properties())
                h[p.Name.StartsWith("#") && byte.TryParse(p.Name.Substring(1), out var b) ? (object)b : p.Name] = FromToken(p.Value);
        return h;
    }

    static JToken ToToken(object v)
    {
        if (v == null) return JValue.CreateNull();
        if (v is JToken t) return t;
        if (v is string || v.GetType().IsPrimitive) return new JValue(v);
        if (v is Hashtable h) return ToWire(h);
        if (v is IEnumerable e) return new JArray(e.Cast<object>().Select(ToToken));
        return JToken.FromObject(v);
    }

    static object FromToken(JToken t)
    {
        switch (t?.Type)
        {
            case null: case JTokenType.Null: return null;
            // Every JSON integer comes back as an int, or as a long when it is too large for an
            // int, so a byte or short that was sent arrives as an int; a float arrives as the
            // double Newtonsoft.Json parses. Photon's own serialization keeps each of these types
            // as sent.
            case JTokenType.Integer: var l = (long)t; return l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l;
            case JTokenType.Object: return FromWire((JObject)t);
            case JTokenType.Array: return t.Select(FromToken).ToArray();
            default: return ((JValue)t).Value;
        }
    }

    /// <summary>Calls the method by name on every MonoBehaviour in the loaded scenes, as PUN does.</summary>
    internal static void SendMonoMessage(string methodName, object arg = null)
    {
        // Unlike PUN, this stub ignores PhotonNetwork.SendMonoMessageTargets and always searches
        // the loaded scenes. It also calls SendMessage without
        // SendMessageOptions.DontRequireReceiver, which PUN passes. With Unity's SendMessage, that
        // default logs an error for each object that has no such method.
        var targets = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().Select(b => b.gameObject).Distinct().ToList();
        foreach (var go in targets)
        {
            if (arg == null) go.SendMessage(methodName);
            else go.SendMessage(methodName, arg);
        }
    }
}
