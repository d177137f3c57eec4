/*
 * Defines the abstract Room contract used by game code, a Phoenix-channel implementation of it,
 * and the JSON envelopes exchanged between clients. The parameterless StartGame overloads fill in
 * defaults and end in the abstract StartGame(rounds, turnTimer, hideStars) that each transport
 * implements. DordaTecRoom receives messages from the INetService it registers with and dispatches
 * named events through a handler table. Those handlers update RoomUsers, RoomData and
 * IRoomDelegate listeners, while other game_ events are queued in RoomData. Game actions are
 * pushed on the room channel; chat and timer sync throw NotSupportedException on this transport.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.CoreLogic;
using Game.UI;
using Game.Shared.Online;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using Phoenix;

namespace Shared.DordaTec
{
    /// <summary>
    /// Base for room transports; callers use the overloads defined here, and subclasses supply the
    /// rest.
    /// </summary>
    public abstract class Room
    {
        protected Room()
        {
        }

        /// <summary>
        /// The default round count comes from GameConfig for the player count at the moment of the
        /// call, using the network game type.
        /// </summary>
        public void StartGame()
        {
            var defaultRounds = GameConfig.GetDefaultTokensToWin(Data.PlayerCount, GameConfig.eGameType.Network);
            StartGame(defaultRounds);
        }

        public void StartGame(int rounds)
        {
            // Uses the global online turn limit and never hides stars.
            StartGame(rounds, LoveLetterGlobalSettings.OnlineTurnTimeLimit, false);
        }

        public abstract List<string> RoomUsers { get; }
        public abstract RoomData Data { get; }
        public abstract bool IsLocalLeader { get; }
        public abstract bool IsPlayerLocal(string id);
        public abstract bool IsPlayerRemote(string id);
        public abstract bool IsPlayerActive(string id);
        public abstract void SendRoomTime(int time);
        public abstract void StartGame(int rounds, int turnTimer, bool hideStars);
        public abstract void Send(string eventName, IGameAction data);
        public abstract void SendChat(string eventName, IGameChat data);
        public abstract void AddDelegate(IRoomDelegate newDelegate);
        public abstract void RemoveDelegate(IRoomDelegate oldDelegate);
        public abstract void Dispose();
    }

    /// <summary>
    /// Room backed by a Phoenix channel; members and leader come from server presence and ownership
    /// events.
    /// </summary>
    public class DordaTecRoom : Room, IConnectionDelegate
    {
        public delegate void MessageHandler(NetMessage msg);

        private NLogger _logger;
        /// <summary>
        /// Maps exact event names to handlers; OnMessage consults it before any prefix check.
        /// </summary>
        private readonly Dictionary<string, MessageHandler> _handlers;
        private readonly INetService _online;
        private readonly RoomData _data;
        private readonly Channel _roomChannel;
        /// <summary>
        /// Compared against LeaderId and player ids for IsLocalLeader, IsPlayerLocal and
        /// IsPlayerRemote, and used as senderId on outgoing actions.
        /// </summary>
        private readonly string _localUserId;
        private readonly List<string> _roomUsers = new List<string>();
        private readonly List<IRoomDelegate> _delegates = new List<IRoomDelegate>();

        public DordaTecRoom(Channel roomChannel, string localUserId, INetService service, NetRoutines.GetRoomState.Dao data)
        {
            _online = service;
            _localUserId = localUserId;
            _roomChannel = roomChannel;
            // Because game_started is mapped here, it never reaches the game_ prefix branch in
            // OnMessage.
            _handlers = new Dictionary<string, MessageHandler>
            {
                {"presence_state", HandlePresenceState},
                {"presence_diff", HandlePresenceDiff},
                {"room_user_joined", HandleUserJoin},
                {"room_user_left", HandleUserLeft},
                {"room_new_owner", HandleNewLeader},
                {"game_started", HandleGameStart}
            };
            _data = new RoomData(data);
            // Registered so the service forwards messages here; Dispose removes the registration.
            service.AddDelegate(this);

            logger.Info(_roomChannel.ToString());
            logger.Info(_localUserId);
        }

        private NLogger logger
        {
            get
            {
                return _logger = _logger ?? Singleton<NLogManager>.Instance.GetLogger(this);
            }
        }

        /// <summary>
        /// Replaces the whole user list with the presence snapshot. Delegates get OnPlayerList once
        /// per user, each time with the list filled so far.
        /// </summary>
        private void SetPlayerState(NetPresenceStateApiDao presenceState)
        {
            RoomUsers.Clear();
            foreach (string user in presenceState.Users)
            {
                RoomUsers.Add(user);
                Data.PlayerEntered(user);

                foreach (IRoomDelegate roomDelegate in _delegates)
                {
                    roomDelegate.OnPlayerList(RoomUsers);
                }
            }
        }

        /// <summary>
        /// Joins are applied before leaves, so a user listed in both ends up removed. Each leave
        /// removes every matching entry: the i-- after RemoveAt revisits the index the next element
        /// shifted into, so [a, b, a] with leave a becomes [b].
        /// </summary>
        private void MergePlayerDiff(NetPresenceDiffApiDao presenceDiff)
        {
            foreach (string join in presenceDiff.Joins)
            {
                RoomUsers.Add(join);
                Data.PlayerEntered(join);

                foreach (IRoomDelegate roomDelegate in _delegates)
                {
                    roomDelegate.OnPlayerEnter(join);
                }
            }

            foreach (string leave in presenceDiff.Leaves)
            {
                for (int i = 0; i < RoomUsers.Count; i++)
                {
                    if (RoomUsers[i] == leave)
                    {
                        RoomUsers.RemoveAt(i);
                        i--;
                    }
                }

                Data.PlayerExited(leave);

                foreach (IRoomDelegate roomDelegate in _delegates)
                {
                    roomDelegate.OnPlayerExit(leave);
                }
            }
        }

        void HandlePresenceState(NetMessage msg)
        {
            var presenceState = msg.Payload.ToObject<NetPresenceStateApiDao>();
            SetPlayerState(presenceState);
        }

        void HandlePresenceDiff(NetMessage msg)
        {
            var presenceDiff = msg.Payload.ToObject<NetPresenceDiffApiDao>();
            MergePlayerDiff(presenceDiff);
        }

        /// <summary>
        /// Builds a Player that RoomData adds unless one with the same id and number is already
        /// there; RoomUsers is left to the presence events.
        /// </summary>
        void HandleUserJoin(NetMessage msg)
        {
            var userJoin = msg.Payload.ToObject<NetUserJoinApiDao>();
            var newPlayer = new Player(userJoin);
            Data.PlayerJoined(newPlayer);

            foreach (IRoomDelegate roomDelegate in _delegates)
            {
                roomDelegate.OnPlayerJoined(newPlayer);
            }
        }

        /// <summary>
        /// RoomData drops every player with this id before delegates are told.
        /// </summary>
        void HandleUserLeft(NetMessage msg)
        {
            var userLeft = msg.Payload.ToObject<NetUserLeftApiDao>();
            Data.PlayerLeft(userLeft.player_id);

            foreach (IRoomDelegate roomDelegate in _delegates)
            {
                roomDelegate.OnPlayerLeft(userLeft.player_id);
            }
        }

        /// <summary>
        /// LeaderId is updated before delegates are told, so IsLocalLeader already reflects the new
        /// leader when they react.
        /// </summary>
        void HandleNewLeader(NetMessage msg)
        {
            var newLeader = msg.Payload.ToObject<NetNewLeaderDao>();
            Data.SetNewLeader(newLeader.player_id);

            foreach (IRoomDelegate roomDelegate in _delegates)
            {
                roomDelegate.OnLeaderChanged();
            }
        }

        /// <summary>
        /// Game start is not forwarded to delegates on this channel; it only logs an error, once
        /// per registered delegate.
        /// </summary>
        void HandleGameStart(NetMessage msg)
        {
            foreach (IRoomDelegate roomDelegate in _delegates)
            {
                logger.Error("Please use Photon");
            }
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

        public override bool IsLocalLeader
        {
            get
            {
                // LeaderId starts as the room's owner and changes through room_new_owner events.
                return Data.LeaderId == _localUserId;
            }
        }

        /// <summary>
        /// id must not be null, since Equals is called on it.
        /// </summary>
        public override bool IsPlayerLocal(string id)
        {
            return id.Equals(_localUserId);
        }

        public override bool IsPlayerRemote(string id)
        {
            return !id.Equals(_localUserId);
        }

        /// <summary>
        /// Only the start_game event name is pushed; the round count, turn timer and hideStars are
        /// not sent.
        /// </summary>
        public override void StartGame(int numRounds, int turnTimer, bool hideStars)
        {
            _roomChannel.Push("start_game");
        }

        /// <summary>
        /// Builds the same GameEvent as the Photon room, but pushes the payload object as JSON
        /// directly under eventName instead of wrapping it in an event/payload string.
        /// INetService.OnSent is not called.
        /// </summary>
        public override void Send(string eventName, IGameAction data)
        {
            JsonSerializer serializer = new JsonSerializer
            {
                TypeNameHandling = TypeNameHandling.Auto
            };

            var gameEvent = new GameEvent
            {
                eventData = data,
                senderId = _localUserId
            };

            JObject gameJsonObject = JObject.FromObject(gameEvent, serializer);

            logger.Info("Pushing event: " + gameJsonObject);
            _roomChannel.PushJson(eventName, gameJsonObject);
        }

        public override void Dispose()
        {
            _online.RemoveDelegate(this);
        }

        public override void AddDelegate(IRoomDelegate newDelegate)
        {
            _delegates.Add(newDelegate);
        }

        public override void RemoveDelegate(IRoomDelegate oldDelegate)
        {
            _delegates.Remove(oldDelegate);
        }

        /// <summary>
        /// Checks the handler table first, then treats any other game_ event as a GameEvent after
        /// the $type allowlist check; anything else is logged and dropped.
        /// </summary>
        public void OnMessage(NetMessage message)
        {
            logger.Info(message.Event);

            if (_handlers.ContainsKey(message.Event))
            {
                _handlers[message.Event](message);
            }
            else if (message.Event.StartsWith("game_"))
            {
                // The allowlist runs before deserializing because the serializer below creates
                // whatever type $type names.
                if (!HasKnownTypeNames(message.Payload))
                {
                    logger.Warn("Ignoring event with unexpected type: " + message.Event);
                    return;
                }

                // Auto uses $type to choose the concrete IGameAction; ReadAhead accepts $type in
                // any position within an object.
                JsonSerializer serializer = new JsonSerializer
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    MetadataPropertyHandling = MetadataPropertyHandling.ReadAhead
                };
                var eventData = message.Payload.ToObject<GameEvent>(serializer);

                logger.Info("Type: " + eventData.eventData.GetType().Name);

                Data.OnMessage(eventData);
            }
            else
            {
                logger.Info("Unknown event: " + message.Event);
            }
        }

        /// <summary>
        /// Walks every $type in the payload; one that is not a string, does not resolve, or fails
        /// IsKnownType rejects the whole payload, while a non-container payload passes.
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
        /// Allows primitives, string, game-assembly types and arrays of them, plus
        /// System.Collections.Generic or game-assembly generics whose type arguments all pass.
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
        /// Game types are those defined in the assemblies holding IGameAction, IGameChat or
        /// GameEvent.
        /// </summary>
        private static bool IsGameAssembly(Type type)
        {
            return type.Assembly == typeof(IGameAction).Assembly
                || type.Assembly == typeof(IGameChat).Assembly
                || type.Assembly == typeof(GameEvent).Assembly;
        }

        public void OnStatusChanged(OnlineStatus status)
        {

        }

        public void RoomJoinError(int error, string result)
        {

        }

        public void ChannelJoinError()
        {

        }

        public void RoomJoined(Room newRoom)
        {
        }

        public void RoomExited()
        {
        }

        public override void SendChat(string eventName, Game.CoreLogic.IGameChat data)
        {
            throw new NotSupportedException("Please use Photon");
        }

        /// <summary>
        /// Every id is reported as active on this transport.
        /// </summary>
        public override bool IsPlayerActive(string id)
        {
            return true;
        }

        public void NetLog(string message, UIDelegate.NotificationPriority priority) {}
        public void NetLog(int error, UIDelegate.NotificationPriority priority) {}
        public void NetLog(int error, UIDelegate.NotificationPriority priority, Action onErrorComplete) { }
        public void OnSent(object message) {}

        public override void SendRoomTime(int time)
        {
            throw new NotSupportedException("Please use Photon");
        }

    }

    /// <summary>
    /// Envelope for a game action. eventData is declared as an interface, so its concrete type must
    /// travel as $type and be read back with TypeNameHandling.Auto. senderId holds the Photon
    /// nickname or the local user id, depending on the transport.
    /// </summary>
    [Serializable]
    public class GameEvent
    {
        [JsonProperty]
        public IGameAction eventData;
        public string senderId;
    }

    /// <summary>
    /// Chat envelope; the same $type rules apply to its interface-typed eventData.
    /// </summary>
    [Serializable]
    public class GameChatEvent
    {
        [JsonProperty]
        public IGameChat eventData;
        public string senderId;
    }

    /// <summary>
    /// Broadcast by PUNRoom.StartGame; tokensToWin carries the round count, and seed is shared by
    /// all clients.
    /// </summary>
    [Serializable]
    public class GameStartEvent
    {
        public int seed;
        public int tokensToWin;
        public int turnTimeLimit;
        public bool HideStars;
    }
}
