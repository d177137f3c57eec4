// Stand-in for the Photon cloud: a relay for the Photon stand-in (stubs/Photon) on the WebSocket /photon,
// JSON messages, state in memory. Rooms by name (per app id and game version) with visible, open,
// max players, player time-to-live and custom properties; random join of a visible open room that is not
// full; create, join, join-or-create, leave, rejoin (a dropped player stays inactive for the room's
// player time-to-live and can come back); the master client (the lowest active actor) and its change;
// events to others/all/the master with the room cache (replayed to players who join later; a player's
// cached events go when it leaves for good). Error codes as Photon's. A room with no active player is
// removed. Also GET /photon/rooms (the rooms) and GET /photon/drop?userId=U (drops that user's connection).
using System.Net.WebSockets;
using System.Text;
using System.Threading.Channels;
using System.Text.Json.Nodes;

namespace StubServer
{
    /// <summary>
    /// Each WebSocket becomes a Peer whose unbounded outbox is drained by its own SendLoop, so code
    /// running under _gate only queues messages and never waits on the network. Messages are parsed
    /// and handled one at a time under _gate, which also guards rooms and peers against the drop
    /// route and the 250 ms expiry timer. A lost connection counts as leaving inactive, so the
    /// player can rejoin within the room's time-to-live.
    /// </summary>
    public class Relay : IModule
    {
        // Photon's error codes.
        const short GameIdAlreadyExists = 32766, GameFull = 32765, GameClosed = 32764, NoRandomMatchFound = 32760,
            GameDoesNotExist = 32758, JoinFailedPeerAlreadyJoined = 32750, JoinFailedFoundInactiveJoiner = 32749,
            JoinFailedWithRejoinerNotFound = 32748, JoinFailedFoundActiveJoiner = 32746;

        class Peer
        {
            public WebSocket ws;
            public readonly Channel<string> outbox = Channel.CreateUnbounded<string>();
            public string app, userId, nick;
            public RelayRoom room;
            public Actor actor;
            public void Send(JsonObject msg) => Send(msg.ToJsonString());
            public void Send(string msg) => outbox.Writer.TryWrite(msg);
        }

        class Actor
        {
            public int id;
            public string userId, nick;
            public bool inactive;
            public DateTime? deadline;
            public Peer peer;
            public JsonObject ToJson() => new JsonObject { ["id"] = id, ["nick"] = nick, ["userId"] = userId, ["inactive"] = inactive };
        }

        class RelayRoom
        {
            public string app, name;
            public bool visible = true, open = true;
            public int maxPlayers, playerTtl, master, nextActor = 1;
            public readonly Dictionary<string, JsonNode> custom = new Dictionary<string, JsonNode>();
            public readonly List<Actor> actors = new List<Actor>();
            public readonly List<(int sender, string ev)> cache = new List<(int, string)>();
            public IEnumerable<Actor> Active => actors.Where(a => !a.inactive);
            public bool Full => maxPlayers > 0 && actors.Count >= maxPlayers;
        }

        readonly object _gate = new object();
        readonly List<RelayRoom> _rooms = new List<RelayRoom>();
        readonly List<Peer> _peers = new List<Peer>();
        ILogger _log;
        Timer _expiry;

        public void Map(WebApplication app)
        {
            _log = app.Logger;
            app.Map("/photon", async (HttpContext context) =>
            {
                if (!context.WebSockets.IsWebSocketRequest) { context.Response.StatusCode = 400; return; }
                await Serve(await context.WebSockets.AcceptWebSocketAsync());
            });
            app.MapGet("/photon/rooms", () =>
            {
                lock (_gate)
                    return Results.Text(new JsonArray(_rooms.Select(r => (JsonNode)new JsonObject
                    {
                        ["app"] = r.app, ["name"] = r.name, ["visible"] = r.visible, ["open"] = r.open, ["maxPlayers"] = r.maxPlayers,
                        ["playerTtl"] = r.playerTtl, ["master"] = r.master, ["players"] = new JsonArray(r.actors.Select(a => (JsonNode)a.ToJson()).ToArray())
                    }).ToArray()).ToJsonString(), "application/json");
            });
            app.MapGet("/photon/drop", (string userId) =>
            {
                List<Peer> dropped;
                lock (_gate) dropped = _peers.Where(p => p.userId == userId).ToList();
                foreach (var p in dropped) p.ws.Abort();
                return Results.Text(dropped.Count + " dropped");
            });
            _expiry = new Timer(_ => Expire(), null, 250, 250);
        }

        async Task Serve(WebSocket ws)
        {
            var peer = new Peer { ws = ws };
            lock (_gate) _peers.Add(peer);
            var sending = SendLoop(peer);
            var buffer = new byte[16384];
            var text = new MemoryStream();
            try
            {
                while (true)
                {
                    var r = await ws.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (r.MessageType == WebSocketMessageType.Close) break;
                    text.Write(buffer, 0, r.Count);
                    if (!r.EndOfMessage) continue;
                    var msg = JsonNode.Parse(Encoding.UTF8.GetString(text.ToArray())) as JsonObject;
                    text.SetLength(0);
                    if (msg != null) lock (_gate) Handle(peer, msg);
                }
            }
            catch (Exception e) { _log.LogInformation("photon: {user} connection lost: {reason}", peer.userId, e.Message); }
            lock (_gate)
            {
                _peers.Remove(peer);
                if (peer.room != null) LeaveRoom(peer, true);
            }
            peer.outbox.Writer.TryComplete();
            await sending;
            try { if (ws.State == WebSocketState.CloseReceived) await ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None); }
            catch (Exception) { }
        }

        static async Task SendLoop(Peer peer)
        {
            try
            {
                await foreach (var s in peer.outbox.Reader.ReadAllAsync())
                    await peer.ws.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(s)), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception) { }
        }

        void Handle(Peer peer, JsonObject msg)
        {
            switch ((string)msg["op"])
            {
                case "connect":
                    peer.app = msg["appId"] + "|" + msg["version"];
                    peer.userId = string.IsNullOrEmpty((string)msg["userId"]) ? Guid.NewGuid().ToString() : (string)msg["userId"];
                    peer.nick = (string)msg["nick"] ?? "";
                    _log.LogInformation("photon: {user} connected ({app})", peer.userId, peer.app);
                    peer.Send(new JsonObject { ["type"] = "connected", ["userId"] = peer.userId });
                    break;
                case "join":
                    if (peer.app == null) { peer.Send(new JsonObject { ["type"] = "error", ["message"] = "not connected" }); break; }
                    peer.nick = (string)msg["nick"] ?? peer.nick;
                    Join(peer, (string)msg["mode"], (string)msg["room"], msg["options"] as JsonObject, msg);
                    break;
                case "leave":
                    if (peer.room == null) { peer.Send(new JsonObject { ["type"] = "error", ["message"] = "leave: not in a room" }); break; }
                    LeaveRoom(peer, (bool?)msg["inactive"] ?? true);
                    peer.Send(new JsonObject { ["type"] = "left" });
                    break;
                case "raise":
                    if (peer.room != null) Raise(peer, msg);
                    break;
                case "props":
                    if (peer.room != null) SetProperties(peer.room, (JsonObject)msg["props"]);
                    break;
            }
        }

        void Join(Peer peer, string mode, string name, JsonObject options, JsonObject msg)
        {
            void Fail(short code, string message) =>
                peer.Send(new JsonObject { ["type"] = "joinFailed", ["mode"] = mode, ["code"] = code, ["message"] = message });

            if (peer.room != null) { Fail(JoinFailedPeerAlreadyJoined, "Peer already joined a game."); return; }
            var room = name == null ? null : _rooms.FirstOrDefault(r => r.app == peer.app && r.name == name);
            switch (mode)
            {
                case "random":
                    var expected = msg["expected"] as JsonObject ?? new JsonObject();
                    int expectedMax = (int?)msg["maxPlayers"] ?? 0;
                    // Photon matches expected properties only against those the room lists for the
                    // lobby, but here every custom property of the room can be matched.
                    room = _rooms.FirstOrDefault(r => r.app == peer.app && r.visible && r.open && !r.Full
                        && (expectedMax == 0 || r.maxPlayers == expectedMax)
                        && expected.All(p => r.custom.TryGetValue(p.Key, out var v) && JsonNode.DeepEquals(v, p.Value)));
                    if (room == null) { Fail(NoRandomMatchFound, "No match found"); return; }
                    break;
                case "create":
                    if (room != null) { Fail(GameIdAlreadyExists, "A game with the specified id already exist."); return; }
                    room = Create(peer.app, name ?? Guid.NewGuid().ToString(), options);
                    break;
                case "joinOrCreate":
                    if (room == null) room = Create(peer.app, name, options);
                    break;
                case "join":
                case "rejoin":
                    if (room == null) { Fail(GameDoesNotExist, "Game does not exist"); return; }
                    break;
                default:
                    Fail(GameDoesNotExist, "Unknown join mode " + mode);
                    return;
            }

            var known = room.actors.FirstOrDefault(a => a.userId == peer.userId);
            bool created = room.actors.Count == 0;
            if (mode == "rejoin")
            {
                if (known == null) { Fail(JoinFailedWithRejoinerNotFound, "Rejoin failed: the player is not in the room (time-to-live over?)."); return; }
                if (!known.inactive) { Fail(JoinFailedFoundActiveJoiner, "Rejoin failed: the player is active in the room."); return; }
                known.inactive = false;
                known.deadline = null;
                known.nick = peer.nick;
                Enter(peer, room, known, false);
                foreach (var a in room.Active.Where(a => a != known))
                    a.peer.Send(new JsonObject { ["type"] = "playerActivity", ["id"] = known.id, ["inactive"] = false });
                _log.LogInformation("photon: room {room}: {user} rejoined as actor {id}", room.name, peer.userId, known.id);
            }
            else
            {
                if (known != null && !known.inactive) { Fail(JoinFailedPeerAlreadyJoined, "Join failed: a player with this user id is already in the room."); return; }
                if (known != null) { Fail(JoinFailedFoundInactiveJoiner, "Join failed: this user id is inactive in the room; rejoin instead."); return; }
                if (!room.open) { Fail(GameClosed, "Game closed"); return; }
                if (room.Full) { Fail(GameFull, "Game full"); return; }
                var actor = new Actor { id = room.nextActor++, userId = peer.userId, nick = peer.nick };
                room.actors.Add(actor);
                if (room.master == 0) room.master = actor.id;
                Enter(peer, room, actor, created);
                foreach (var a in room.Active.Where(a => a != actor))
                    a.peer.Send(new JsonObject { ["type"] = "playerJoined", ["player"] = actor.ToJson() });
                _log.LogInformation("photon: room {room}: {user} joined as actor {id} ({count} players)", room.name, peer.userId, actor.id, room.actors.Count);
            }
            if (room.master == 0) ElectMaster(room);
        }

        RelayRoom Create(string app, string name, JsonObject options)
        {
            var room = new RelayRoom { app = app, name = name };
            if (options != null)
            {
                room.visible = (bool?)options["visible"] ?? true;
                room.open = (bool?)options["open"] ?? true;
                room.maxPlayers = (int?)options["maxPlayers"] ?? 0;
                room.playerTtl = (int?)options["playerTtl"] ?? 0;
                // Only visible, open, maxPlayers, playerTtl and custom are read. Photon's
                // empty-room time-to-live has no counterpart, so a room is removed as soon as no
                // player is active instead of after that time.
                if (options["custom"] is JsonObject custom) foreach (var p in custom) room.custom[p.Key] = p.Value?.DeepClone();
            }
            _rooms.Add(room);
            _log.LogInformation("photon: room {room} created ({visible}, max {max}, player ttl {ttl} ms)", name, room.visible ? "visible" : "hidden", room.maxPlayers, room.playerTtl);
            return room;
        }

        /// <summary>Seats the peer as the actor: the join reply with the room, then the room cache.</summary>
        void Enter(Peer peer, RelayRoom room, Actor actor, bool created)
        {
            actor.peer = peer;
            peer.room = room;
            peer.actor = actor;
            peer.Send(new JsonObject
            {
                ["type"] = "joined", ["created"] = created,
                ["room"] = new JsonObject
                {
                    ["name"] = room.name, ["actor"] = actor.id, ["master"] = room.master, ["props"] = Properties(room),
                    ["players"] = new JsonArray(room.actors.Select(a => (JsonNode)a.ToJson()).ToArray())
                }
            });
            foreach (var (_, ev) in room.cache) peer.Send(ev);
        }

        static JsonObject Properties(RelayRoom room)
        {
            var props = new JsonObject { ["#255"] = room.maxPlayers, ["#254"] = room.visible, ["#253"] = room.open, ["#246"] = room.playerTtl };
            foreach (var kv in room.custom) props[kv.Key] = kv.Value?.DeepClone();
            return props;
        }

        /// <summary>The peer leaves its room: inactive (for the room's player time-to-live) or for good.</summary>
        void LeaveRoom(Peer peer, bool becomeInactive)
        {
            var room = peer.room;
            var actor = peer.actor;
            peer.room = null;
            peer.actor = null;
            if (becomeInactive && room.playerTtl != 0)
            {
                actor.inactive = true;
                actor.peer = null;
                actor.deadline = room.playerTtl < 0 ? (DateTime?)null : DateTime.UtcNow.AddMilliseconds(room.playerTtl);
                foreach (var a in room.Active) a.peer.Send(new JsonObject { ["type"] = "playerActivity", ["id"] = actor.id, ["inactive"] = true });
                _log.LogInformation("photon: room {room}: actor {id} inactive for {ttl} ms", room.name, actor.id, room.playerTtl);
                AfterLeave(room, actor);
            }
            else RemoveActor(room, actor);
        }

        void RemoveActor(RelayRoom room, Actor actor)
        {
            room.actors.Remove(actor);
            // Photon drops a leaver's cached events only when the room cleans up its cache on
            // leave (the default), and it keeps events added to the global room cache. Here every
            // event this actor cached goes, whichever of the two add options it used.
            room.cache.RemoveAll(c => c.sender == actor.id);
            foreach (var a in room.Active) a.peer.Send(new JsonObject { ["type"] = "playerLeft", ["id"] = actor.id });
            _log.LogInformation("photon: room {room}: actor {id} left", room.name, actor.id);
            AfterLeave(room, actor);
        }

        void AfterLeave(RelayRoom room, Actor actor)
        {
            if (!room.Active.Any())
            {
                _rooms.Remove(room);
                _log.LogInformation("photon: room {room} removed (no active player)", room.name);
                return;
            }
            if (room.master == actor.id) ElectMaster(room);
        }

        void ElectMaster(RelayRoom room)
        {
            int master = room.Active.Select(a => a.id).DefaultIfEmpty(0).Min();
            if (master == room.master) return;
            room.master = master;
            foreach (var a in room.Active) a.peer.Send(new JsonObject { ["type"] = "master", ["id"] = master });
            _log.LogInformation("photon: room {room}: master is actor {id}", room.name, master);
        }

        void Raise(Peer peer, JsonObject msg)
        {
            var room = peer.room;
            var ev = new JsonObject { ["type"] = "event", ["code"] = msg["code"]?.DeepClone(), ["content"] = msg["content"]?.DeepClone(), ["sender"] = peer.actor.id }.ToJsonString();
            int cache = (int?)msg["cache"] ?? 0;
            // Only Photon's two add-to-cache options are honoured. The others, including
            // RemoveFromRoomCache, which deletes matching cached events in Photon, send the event
            // without touching the cache.
            if (cache == 4 || cache == 5) room.cache.Add((peer.actor.id, ev)); // AddToRoomCache(Global)
            IEnumerable<Actor> to;
            switch ((int?)msg["receivers"] ?? 0)
            {
                case 1: to = room.Active; break; // All
                case 2: to = room.Active.Where(a => a.id == room.master); break; // MasterClient
                default: to = room.Active.Where(a => a != peer.actor); break; // Others
            }
            foreach (var a in to) a.peer.Send(ev);
        }

        void SetProperties(RelayRoom room, JsonObject props)
        {
            foreach (var p in props)
            {
                switch (p.Key)
                {
                    case "#255": room.maxPlayers = (int)p.Value; break;
                    case "#254": room.visible = (bool)p.Value; break;
                    case "#253": room.open = (bool)p.Value; break;
                    case "#246": room.playerTtl = (int)p.Value; break;
                    default:
                        // Photon's other reserved keys are dropped here, including the master
                        // client id, which in Photon hands the master role to the given actor.
                        // Setting it here never moves the master.
                        if (p.Key.StartsWith("#")) break;
                        if (p.Value == null) room.custom.Remove(p.Key); else room.custom[p.Key] = p.Value.DeepClone();
                        break;
                }
            }
            foreach (var a in room.Active) a.peer.Send(new JsonObject { ["type"] = "props", ["props"] = props.DeepClone() });
        }

        /// <summary>Inactive players whose time-to-live is over leave for good.</summary>
        void Expire()
        {
            lock (_gate)
            {
                var now = DateTime.UtcNow;
                foreach (var room in _rooms.ToList())
                    foreach (var actor in room.actors.Where(a => a.inactive && a.deadline <= now).ToList())
                        if (_rooms.Contains(room)) RemoveActor(room, actor);
            }
        }
    }
}
