/*
 * Adapts a Photon (PUN) room to the shared Room API. The constructor builds a RoomData snapshot
 * from the Photon room and registers with the INetService, whose OnMessage calls route incoming
 * JSON envelopes by event name either to registered IRoomDelegate listeners or into RoomData's
 * queues. Outgoing messages are wrapped as {event, payload} JSON strings and raised as Photon
 * event MessageEventCode to every client, the sender included. Photon player callbacks keep
 * RoomUsers and RoomData.Players in step, and the master client adjusts the room's player TTL as
 * players come and go and when the game starts. Dispose unregisters from the service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using AiUnity.Common.Patterns;
using Game.CoreLogic;
using Game.Shared.Online;
using Game.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ExitGames.Client.Photon;

namespace Shared.DordaTec.PUN
{
    public class PUNRoom : Room, IConnectionDelegate
    {
        /// <summary>
        /// Photon event code used for every message this class raises: timer sync, game start, game
        /// action and chat.
        /// </summary>
        internal const byte MessageEventCode = 100;

        /// <summary>
        /// Created on first use by the logger property.
        /// </summary>
        private NLogger _logger;
        /// <summary>
        /// Photon room whose IsOpen flag gates TTL updates and is cleared by StartGame.
        /// </summary>
        private readonly global::Room _room;
        /// <summary>
        /// Nicknames of players in the room; RoomUsers returns this instance directly, so callers
        /// share and see the same list.
        /// </summary>
        private readonly List<string> _roomUsers = new List<string>();
        private readonly List<IRoomDelegate> _delegates = new List<IRoomDelegate>();
        private readonly INetService _online;
        /// <summary>
        /// Built once in the constructor, then updated in place by player callbacks and message
        /// handling.
        /// </summary>
        private readonly RoomData _data;

        internal PUNRoom(global::Room room, INetService service)
        {
            _room = room;
            _online = service;
            // The room name doubles as title, id and invite key, the owner is left empty, and the
            // room's visibility picks the public or private type.
            _data = new RoomData(new NetRoutines.GetRoomState.Dao
            {
                title = room.Name,
                owner = string.Empty,
                max_players = room.MaxPlayers,
                id = room.Name,
                room_key = room.Name,
                type = room.IsVisible
                ? NetRoutines.GetRoomState.Dao.eType.public_room
                : NetRoutines.GetRoomState.Dao.eType.private_room
            });

            // Runs before any delegate can be added, so at this point it only fills RoomUsers and
            // RoomData from PhotonNetwork.playerList.
            RefreshPlayers();
            // Registered so the service forwards messages and connection callbacks here; Dispose
            // removes the registration.
            _online.AddDelegate(this);
        }

        private NLogger logger
        {
            get
            {
                return _logger = _logger ?? Singleton<NLogManager>.Instance.GetLogger(this);
            }
        }

        public override void Dispose()
        {
            _online.RemoveDelegate(this);
        }

        public void OnStatusChanged(OnlineStatus status) { }
        public void ChannelJoinError() { }
        public void RoomJoinError(int error, string result) { }

        /// <summary>
        /// Recomputes the TTL on join; it only takes effect if this client is the master and the
        /// room is still open.
        /// </summary>
        public void RoomJoined(Room newRoom) 
        {
            UpdateTTL();
        }

        public void RoomExited() { }

        /// <summary>
        /// Order of checks matters: the exact names prematch_timer_sync, game_started and game_chat
        /// are tested before the game_ prefix, so game_started is read as a GameStartEvent and
        /// game_chat as a GameChatEvent instead of falling into the generic GameEvent branch.
        /// </summary>
        public void OnMessage(NetMessage message)
        {
            if (message.Event == "prematch_timer_sync")
            {
                // The timer payload is a bare integer, as written by SendRoomTime.
                var time = message.Payload.ToObject<int>();

                foreach (IRoomDelegate roomDelegate in _delegates)
                {
                    roomDelegate.OnRoomTimeSync(time);
                }
            }
            else if (message.Event == "game_started")
            {
                var gameStart = message.Payload.ToObject<GameStartEvent>();

                foreach (IRoomDelegate roomDelegate in _delegates)
                {
                    roomDelegate.OnGameStarted(gameStart);
                }
            }
            else if (message.Event.Equals("game_chat"))
            {
                // Type names embedded in the payload are checked before deserializing, because the
                // serializer below honours $type and would otherwise create whatever type the
                // message names.
                if (!HasKnownTypeNames(message.Payload))
                {
                    logger.Warn("Ignoring event with unexpected type: " + message.Event);
                    return;
                }

                // Auto uses the $type on the interface-typed eventData to pick the concrete
                // IGameChat; ReadAhead lets $type appear anywhere in an object, not only as its
                // first property.
                JsonSerializer serializer = new JsonSerializer
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead
                };
                GameChatEvent eventData = message.Payload.ToObject<GameChatEvent>(serializer);

                logger.Info("Type: " + eventData.eventData.GetType().Name);

                // Chat is queued on RoomData rather than passed to delegates.
                _data.OnChatMessage(eventData);
            }
            else if (message.Event.StartsWith("game_"))
            {
                if (!HasKnownTypeNames(message.Payload))
                {
                    logger.Warn("Ignoring event with unexpected type: " + message.Event);
                    return;
                }

                JsonSerializer serializer = new JsonSerializer
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead
                };
                GameEvent eventData = message.Payload.ToObject<GameEvent>(serializer);

                logger.Info("Type: " + eventData.eventData.GetType().Name);

                // Game actions are queued in RoomData.Messages; no delegate is notified here.
                _data.OnMessage(eventData);
            }
            else
            {
                logger.Info("Unknown event: " + message.Event);
            }
        }

        /// <summary>
        /// Returns false as soon as any $type property anywhere in the payload tree is not a
        /// string, fails to resolve with Type.GetType (the false argument makes it return null
        /// instead of throwing), or fails IsKnownType. A payload with no $type at all, or one that
        /// is not a container, such as a bare number, passes.
        /// </summary>
        private static bool HasKnownTypeNames(JToken payload)
        {
            JContainer container = payload as JContainer;
            if (container == null) { return true; }

            foreach (JProperty property in container.Descendants().OfType<JProperty>())
            {
                if (property.Name != "$type") { continue; }
                Type type = property.Value.Type == JTokenType.String
                    ? Type.GetType((string)property.Value, false)
                    : null;
                if (type == null || !IsKnownType(type)) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Allows primitives, string, types from the game assemblies and arrays of allowed types.
        /// It also allows generics whose definition lives in System.Collections.Generic or a game
        /// assembly, provided every type argument is allowed. Example: List&lt;int&gt; passes
        /// because the definition is in System.Collections.Generic and int is primitive; decimal
        /// fails because it is not a primitive.
        /// </summary>
        private static bool IsKnownType(Type type)
        {
            if (type.IsArray) { return IsKnownType(type.GetElementType()); }
            if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                if (definition.Namespace != "System.Collections.Generic" && !IsGameAssembly(definition)) { return false; }
                return type.GetGenericArguments().All(IsKnownType);
            }
            return type.IsPrimitive || type == typeof(string) || IsGameAssembly(type);
        }

        /// <summary>
        /// A type counts as a game type when it is defined in one of the assemblies that hold
        /// IGameAction, IGameChat or GameEvent.
        /// </summary>
        private static bool IsGameAssembly(Type type)
        {
            return type.Assembly == typeof(IGameAction).Assembly
                || type.Assembly == typeof(IGameChat).Assembly
                || type.Assembly == typeof(GameEvent).Assembly;
        }

        /// <summary>
        /// Rebuilds RoomUsers from Photon's current player list and passes each player to RoomData,
        /// which skips entries already present with the same id and number. Delegates get
        /// OnPlayerList once per player, each time with the list filled so far.
        /// </summary>
        private void RefreshPlayers()
        {
            logger.Warn(System.Reflection.MethodBase.GetCurrentMethod().Name);

            RoomUsers.Clear();
            NetRoomPlayerDao[] userDaos = PhotonNetwork.playerList.Select(p => new NetRoomPlayerDao()
            {
                id = p.NickName,
                number = p.ID
            }).ToArray();
            foreach (NetRoomPlayerDao userDao in userDaos)
            {
                RoomUsers.Add(userDao.id);
                _data.PlayerJoined(new Player(userDao));

                foreach (IRoomDelegate roomDelegate in _delegates)
                {
                    roomDelegate.OnPlayerList(RoomUsers);
                }
            }
        }

        /// <summary>
        /// The player is added to RoomUsers and RoomData before UpdateTTL, so the TTL choice sees
        /// the new player count; delegates are told last.
        /// </summary>
        public void OnPlayerConnected(PhotonPlayer player)
        {
            logger.Warn(System.Reflection.MethodBase.GetCurrentMethod().Name);

            var newPlayer = new Player(new NetRoomPlayerDao { id = player.NickName, number = player.ID });
            RoomUsers.Add(player.NickName);
            _data.PlayerJoined(newPlayer);

            UpdateTTL();

            foreach (IRoomDelegate roomDelegate in _delegates)
            {
                roomDelegate.OnPlayerJoined(newPlayer);
            }
        }

        public void OnPlayerDisconnected(PhotonPlayer player)
        {
            logger.Warn(System.Reflection.MethodBase.GetCurrentMethod().Name);

            // Removes every RoomUsers entry with this nickname, and RoomData drops players by id,
            // before UpdateTTL recounts.
            RoomUsers.RemoveAll(id => id == player.NickName);
            _data.PlayerLeft(player.NickName);

            UpdateTTL();

            foreach (IRoomDelegate roomDelegate in _delegates)
            {
                roomDelegate.OnPlayerLeft(player.NickName);
            }
        }

        /// <summary>
        /// Only the master client changes the TTL, and only while the room is open; StartGame
        /// closes the room and sets its own TTL, so later joins and leaves no longer change it.
        /// With one player the initial lobby TTL applies; with two or more, the regular lobby TTL
        /// applies.
        /// </summary>
        private void UpdateTTL()
        {
            if (!IsLocalLeader || !_room.IsOpen) { return; }
            var ttl = Data.PlayerCount > 1 ? CalmeFenGlobalSettings.NetLobbyTTL : CalmeFenGlobalSettings.NetLobbyInitialTTL;

            var props = new Hashtable(1)
            {
                { GamePropertyKey.PlayerTtl, ttl }
            };
            PhotonNetwork.networkingPeer.OpSetPropertiesOfRoom(props);
        }

        public override List<string> RoomUsers
        {
            get
            {
                return _roomUsers;
            }
        }

        public override RoomData Data
        {
            get
            {
                return _data;
            }
        }

        /// <summary>
        /// Photon's master client acts as leader, which also decides who may change the TTL.
        /// </summary>
        public override bool IsLocalLeader
        {
            get
            {
                return PhotonNetwork.isMasterClient;
            }
        }

        public override bool IsPlayerLocal(string id)
        {
            return PhotonNetwork.player.NickName == id;
        }

        /// <summary>
        /// Any id other than the local nickname counts as remote, including ids of players not in
        /// the room.
        /// </summary>
        public override bool IsPlayerRemote(string id)
        {
            return PhotonNetwork.player.NickName != id;
        }

        /// <summary>
        /// Players missing from Photon's list are reported as active; only a listed player marked
        /// inactive returns false.
        /// </summary>
        public override bool IsPlayerActive(string id)
        {
            PhotonPlayer player = PhotonNetwork.playerList.FirstOrDefault(p => p.NickName == id);
            return player == null ? true : !player.IsInactive;
        }

        public override void SendRoomTime(int time)
        {
            JObject gameJsonObject =
                new JObject(
                    new JProperty("event", "prematch_timer_sync"),
                    new JProperty("payload", time));

            var message = gameJsonObject.ToString();
            logger.Info("SENDING " + message);
            // Sent reliably to every client including this one, and added to the room cache so
            // players who join later also receive it.
            PhotonNetwork.RaiseEvent(MessageEventCode, message, true, 
                new RaiseEventOptions() { Receivers = ReceiverGroup.All, CachingOption = EventCaching.AddToRoomCache });
        }

        public override void StartGame(int numRounds, int turnTimer, bool hideStars)
        {
            // Closing the room first also stops UpdateTTL from making further changes.
            _room.IsOpen = false;
            var props = new Hashtable(1)
            {
                { GamePropertyKey.PlayerTtl, CalmeFenGlobalSettings.NetPlayerTTL }
            };
            PhotonNetwork.networkingPeer.OpSetPropertiesOfRoom(props);

            // The seed travels in the broadcast event, so every client gets the same value;
            // Range's upper bound is exclusive here, so int.MaxValue itself is never drawn.
            int seed = UnityEngine.Random.Range(int.MinValue, int.MaxValue);

            GameStartEvent gameStartEvent = new GameStartEvent()
            {
                seed = seed,
                tokensToWin = numRounds,
                turnTimeLimit = turnTimer,
                HideStars = hideStars
            };

            JsonSerializer serializer = new JsonSerializer
            {
                TypeNameHandling = TypeNameHandling.Auto
            };
            // GameStartEvent has no interface or object fields, so Auto adds no $type to this
            // payload.
            JObject gameJsonObject = JObject.FromObject(gameStartEvent, serializer);
            JObject netMessage =
                new JObject(
                    new JProperty("event", "game_started"),
                    new JProperty("payload", gameJsonObject));
            
            var message = netMessage.ToString();
            logger.Info("SENDING " + message);
            PhotonNetwork.RaiseEvent(MessageEventCode, message, true,
                new RaiseEventOptions() { Receivers = ReceiverGroup.All, CachingOption = EventCaching.AddToRoomCache });
        }

        /// <summary>
        /// Wraps the action with the local nickname as sender. TypeNameHandling.Auto writes $type
        /// for eventData because its runtime type differs from the declared IGameAction, and
        /// receivers need that to rebuild it. Receivers treat the message as a game action only
        /// when eventName starts with game_ and is not one of the explicitly handled names.
        /// </summary>
        public override void Send(string eventName, IGameAction data)
        {
            JsonSerializer serializer = new JsonSerializer
            {
                TypeNameHandling = TypeNameHandling.Auto
            };

            GameEvent gameEvent = new GameEvent()
            {
                eventData = data,
                senderId = PhotonNetwork.player.NickName
            };

            JObject gameJsonObject = JObject.FromObject(gameEvent, serializer);

            JObject netMessage =
                new JObject(
                    new JProperty("event", eventName),
                    new JProperty("payload", gameJsonObject));

            var message = netMessage.ToString();
            PhotonNetwork.RaiseEvent(MessageEventCode, message, true,
                new RaiseEventOptions() { Receivers = ReceiverGroup.All, CachingOption = EventCaching.AddToRoomCache });

            // The service is told about the action only after the event has been raised.
            _online.OnSent(data);
        }

        /// <summary>
        /// Unlike Send, chat is not added to the room cache, so late joiners do not receive earlier
        /// chat, and the service is not notified through OnSent. Receivers parse it as chat only
        /// under the exact name game_chat.
        /// </summary>
        public override void SendChat(string eventName, IGameChat data)
        {
            JsonSerializer serializer = new JsonSerializer
            {
                TypeNameHandling = TypeNameHandling.Auto
            };

            GameChatEvent gameEvent = new GameChatEvent()
            {
                eventData = data,
                senderId = PhotonNetwork.player.NickName
            };

            JObject gameJsonObject = JObject.FromObject(gameEvent, serializer);

            JObject netMessage =
                new JObject(
                    new JProperty("event", eventName),
                    new JProperty("payload", gameJsonObject));

            var message = netMessage.ToString();
            logger.Info("SENDING " + message);
            PhotonNetwork.RaiseEvent(MessageEventCode, message, true,
                new RaiseEventOptions() { Receivers = ReceiverGroup.All });
        }

        public override void AddDelegate(IRoomDelegate newDelegate)
        {
            _delegates.Add(newDelegate);
        }

        public override void RemoveDelegate(IRoomDelegate oldDelegate)
        {
            _delegates.Remove(oldDelegate);
        }

        public void NetLog(string message, UIDelegate.NotificationPriority priority) { }
        public void NetLog(int error, UIDelegate.NotificationPriority priority) { }
        public void NetLog(int error, UIDelegate.NotificationPriority priority, Action onErrorComplete) { }
        public void OnSent(object message) { }
    }
}
