/*
 * Runs the game's online session over a Phoenix websocket. Connect opens the socket and joins a
 * master channel, the join methods ask that channel to find or create a room, and JoinRoomRoutine
 * then joins that room's channel and builds the Room. All long steps are coroutines started on the
 * injected runner, polling socket and channel state frame by frame. Socket messages are queued and
 * only reach IConnectionDelegate listeners from Tick, while Unity log output and unhandled
 * exceptions are pushed to the room channel whenever one exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using AiUnity.Common.Patterns;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Zenject;
using Phoenix;
using Shared.Scripts.Services.Websockets;
using Game.Shared.Online;

namespace Shared.DordaTec
{
    public class DordaTecServiceImpl : ITickable, IInitializable, INetService
    {
        /// <summary>
        /// Every routine here starts on this runner, so it must be injected before Connect or any
        /// join call.
        /// </summary>
        [Inject] private CoroutineRunner _runner;

        public DordaTecServiceImpl()
        {
        }

        private OnlineStatus _status;

        public OnlineStatus Status
        {
            get => _status;
            // Assigning the current value is ignored, so delegates hear only real changes;
            // Disconnect while already Offline notifies no one.
            private set
            {
                if (value == _status) return;
                _status = value;
                foreach (var del in _delegates)
                {
                    del.OnStatusChanged(Status);
                }
            }
        }

        /// <summary>
        /// Set to Room by a successful join and back to None only by Leave.
        /// </summary>
        public OnlineLocation Location { get; private set; }
        public string UserId { get; private set; }
        public Room Room { get; private set; }

        /// <summary>
        /// Created anew by each connect attempt; Disconnect drops it unless the connect routine
        /// still uses it.
        /// </summary>
        private Phoenix.Socket _webSocket;
        /// <summary>
        /// Current room's channel, also the target of forwarded logs; null outside a room.
        /// </summary>
        private Phoenix.Channel _roomChannel;

        private Phoenix.Channel _masterChannel;

        /// <summary>
        /// Filled by the socket's message callback and emptied by Tick, which is where delegates
        /// actually get messages.
        /// </summary>
        private readonly Queue<Phoenix.Message> _messageQueue = new Queue<Phoenix.Message>();

        private readonly List<IConnectionDelegate> _delegates = new List<IConnectionDelegate>();

        /// <summary>
        /// Latest connect attempt's token; CancelConnect cancels it and the connect routine checks
        /// it in each of its waits.
        /// </summary>
        private CancelToken _cancelToken;

        private AiUnity.NLog.Core.NLogger _logger;
        private NLogger logger
        {
            get
            {
                _logger = _logger ?? NLogManager.Instance.GetLogger(this);
                return _logger;
            }
        }

        /// <summary>
        /// Both hooks feed OnLog, so Unity log lines and unhandled exceptions reach the room
        /// channel.
        /// </summary>
        public void Initialize()
        {
            logger.Info("Initialising Exception handler");
            Application.logMessageReceivedThreaded += OnLog;
            AppDomain.CurrentDomain.UnhandledException += HandleException;
        }

        /// <summary>
        /// Pushed as room_log with the key msg; without a room channel the text is dropped.
        /// </summary>
        public void NetLog(string toLog)
        {
            if (_roomChannel != null)
            {
                _roomChannel.Push("room_log", new Dictionary<string, object> { { "msg", toLog } });
            }
        }

        /// <summary>
        /// Unity may call this off the main thread; only the condition and log type are pushed,
        /// under room_log.
        /// </summary>
        private void OnLog(string condition, string stackTrace, LogType type)
        {
            // Read once, as the main thread may clear the field while this runs on another thread.
            var roomChannel = _roomChannel;
            if (roomChannel != null)
            {
                roomChannel.Push("room_log", new Dictionary<string, object> { { "condition", condition }, { "type", type.ToString() } });
            }
        }

        private void HandleException(object sender, UnhandledExceptionEventArgs eArgs)
        {
            Exception exception = (Exception)eArgs.ExceptionObject;
            OnLog(exception.Message, exception.StackTrace, LogType.Exception);
        }

        public void Connect(string userId, string onlineVersion)
        {
            // Ignored unless Offline, so calling Connect while Connecting or Online does nothing.
            if (Status != OnlineStatus.Offline) return;
            _cancelToken = new CancelToken();
            _runner.Run(ConnectRoutine(_cancelToken, userId));
        }

        public void CancelConnect()
        {
            _cancelToken.Cancel();
        }

        /// <summary>
        /// While connecting, cancelling lets the connect routine close the socket itself; otherwise
        /// an open socket is closed here. Status turns Offline at once either way.
        /// </summary>
        public void Disconnect()
        {
            if (Status == OnlineStatus.Connecting)
            {
                CancelConnect();
            }
            else if (_webSocket != null && _webSocket.state != Socket.State.Closed)
            {
                _webSocket.Disconnect();
            }

            // The socket is dropped only when no connect routine is still running with it.
            if (Status != OnlineStatus.Connecting)
            {
                _webSocket = null;
            }
            Status = OnlineStatus.Offline;
        }


        /// <summary>
        /// Each loop yields one frame per check; the routine ends with Status Online, or Offline on
        /// failure or cancellation.
        /// </summary>
        private IEnumerator ConnectRoutine(CancelToken cancellationToken, string userId)
        {
            Status = OnlineStatus.Connecting;

            UserId = userId;

            var connectParams = new Dictionary<string, string>
            {
                { "user_id", UserId }
            };

            var socketFactory = new BestHTTPWebsocketFactory();

            _webSocket = new Phoenix.Socket(socketFactory);

            _webSocket.OnMsgMessage += (Phoenix.Message msg) =>
            {
                _messageQueue.Enqueue(msg);
            };

            _webSocket.Connect(LoveLetterGlobalSettings.OnlineURL, connectParams);

            logger.Info("Connecting to: " + LoveLetterGlobalSettings.OnlineURL);
            // Ends once the socket leaves Connecting, whatever the new state, or on cancellation.
            while (_webSocket.state == Socket.State.Connecting && !cancellationToken.Cancelled)
            {
                yield return null;
            }

            yield return new WaitForSeconds(0.5f);

            // A socket that is not Open, or a cancellation, closes the socket and reports Offline.
            if (_webSocket.state != Socket.State.Open || cancellationToken.Cancelled)
            {
                _webSocket.Disconnect();

                Status = OnlineStatus.Offline;
                yield return false;
                yield break;
            }

            _masterChannel = _webSocket.MakeChannel("master");
            _masterChannel.Join(null);
            // No timeout: while the master channel is joining, status stays Connecting; an error,
            // a dropped socket or a cancellation gives up as above.
            while (_masterChannel.state == Channel.State.Joining && !cancellationToken.Cancelled)
            {
                yield return null;
            }

            if (_masterChannel.state != Channel.State.Joined || cancellationToken.Cancelled)
            {
                _webSocket.Disconnect();

                Status = OnlineStatus.Offline;
                yield return false;
                yield break;
            }

            // Online only once the socket is open and the master channel is joined.
            Status = OnlineStatus.Online;

            yield return true;
        }

        /// <summary>
        /// Expects Room and _roomChannel to be set, as after a successful join; the room is
        /// disposed before its channel is left.
        /// </summary>
        public void Leave()
        {
            Room.Dispose();
            Room = null;

            // Leave the channel
            _roomChannel.Leave();
            _roomChannel = null;

            Location = OnlineLocation.None;
            foreach (var del in _delegates)
            {
                del.RoomExited();
            }
        }

        /// <summary>
        /// Join outcomes have no numeric code, so -1 goes with the enum name, for example
        /// cannot_create.
        /// </summary>
        private void NotifyJoinRoomFailed(JoinGameEvent.eResult result)
        {
            foreach (var del in _delegates)
            {
                del.RoomJoinError(-1, result.ToString());
            }
        }

        private void NotifyJoinChannelFailed()
        {
            foreach (var del in _delegates)
            {
                del.ChannelJoinError();
            }
        }

        public void JoinPublicRoom()
        {
            _runner.Run(JoinPublicRoomRoutine());
        }

        private IEnumerator JoinPublicRoomRoutine()
        {
            var result = new NetRoutines.FindPublicRoom.Result();
            yield return NetRoutines.FindPublicRoom.Run(result, _masterChannel);

            // An empty RoomId means the lookup found no room.
            if (result.RoomId == string.Empty)
            {
                // Create room
                var createResult = new NetRoutines.CreatePublicRoom.Result();
                yield return NetRoutines.CreatePublicRoom.Run(createResult, _masterChannel);

                if (createResult.Status != Reply.Status.ok)
                {
                    NotifyJoinRoomFailed(JoinGameEvent.eResult.cannot_create);
                    yield break;
                }

                yield return JoinRoomRoutine(createResult.RoomId);
            }
            else
            {
                yield return JoinRoomRoutine(result.RoomId);
            }
        }

        public void JoinPrivateRoom(string roomKey)
        {
            _runner.Run(JoinPrivateRoomRoutine(roomKey));
        }

        private IEnumerator JoinPrivateRoomRoutine(string roomKey)
        {
            var result = new NetRoutines.FindPrivateRoom.Result();
            yield return NetRoutines.FindPrivateRoom.Run(roomKey, result, _masterChannel);

            yield return JoinRoomRoutine(result.RoomId);
        }

        public void CreateAndJoinPrivateRoom()
        {
            _runner.Run(CreateAndJoinPrivateRoomRoutine());
        }

        private IEnumerator CreateAndJoinPrivateRoomRoutine()
        {
            var result = new NetRoutines.CreatePrivateRoom.Result();
            // Random.Range with int bounds excludes the upper one, so the key is a six-digit
            // number from 100000 to 999999.
            yield return NetRoutines.CreatePrivateRoom.RunWithKey(result, _masterChannel, UnityEngine.Random.Range(100000, 1000000).ToString());

            if (result.Status != Reply.Status.ok)
            {
                NotifyJoinRoomFailed(JoinGameEvent.eResult.cannot_create);
                yield break;
            }

            yield return JoinRoomRoutine(result.RoomId);
        }

        public void CreateAndJoinSoakRoom(int soakIteration)
        {
            _runner.Run(CreateAndJoinSoakRoomRoutine(soakIteration.ToString()));
        }

        /// <summary>
        /// Like the private room flow, but the key is the iteration itself: iteration 7 gives key
        /// 7.
        /// </summary>
        private IEnumerator CreateAndJoinSoakRoomRoutine(string soakIteration)
        {
            var result = new NetRoutines.CreatePrivateRoom.Result();
            yield return NetRoutines.CreatePrivateRoom.RunWithKey(result, _masterChannel, soakIteration);

            if (result.Status != Reply.Status.ok)
            {
                NotifyJoinRoomFailed(JoinGameEvent.eResult.cannot_create);
                yield break;
            }

            yield return JoinRoomRoutine(result.RoomId);
        }

        public void CreateOrJoinSoakRoom(int soakIteration)
        {
            throw new NotImplementedException("Please use Photon");
        }

        public void Reconnect()
        {
            throw new NotImplementedException("Please use Photon");
        }

        /// <summary>
        /// Last step of every join path: join the room channel, send join_room, fetch the room
        /// state, then build Room and notify delegates.
        /// </summary>
        private IEnumerator JoinRoomRoutine(string roomId)
        {
            // Topic is room: plus the id, so id 42 gives room:42, opened on the socket that
            // Connect created.
            _roomChannel = _webSocket.MakeChannel("room:" + roomId);
            _roomChannel.Join(null);

            while (_roomChannel.state == Channel.State.Joining)
            {
                yield return null;
            }

            if (_roomChannel.state == Channel.State.Errored)
            {
                // Failed
                logger.Warn(UserId + " failed to join channel");
                _roomChannel.Leave();
                _roomChannel = null;

                NotifyJoinChannelFailed();
                yield break;
            }

            var push = _roomChannel.Push("join_room", null);

            // Polled once per frame until the reply arrives; there is no timeout.
            while (push.reply == null)
            {
                yield return null;
            }

            var joinDao = ((JToken)push.reply.Value.response).ToObject<JoinResultApiDao>();
            var result = joinDao.result;

            // Only success counts as joined; every other result, ok included, is treated as a
            // refusal.
            if (result != JoinGameEvent.eResult.success)
            {
                // On refusal the channel is left and cleared too, and Room is not set.
                _roomChannel.Leave();
                _roomChannel = null;
                NotifyJoinRoomFailed(result);
                yield break;
            }

            var stateResult = new NetRoutines.GetRoomState.Result();
            yield return NetRoutines.GetRoomState.Run(stateResult, _roomChannel);

            Room = new DordaTecRoom(_roomChannel, UserId, this, stateResult.Data);
            Location = OnlineLocation.Room;

            foreach (var del in _delegates)
            {
                del.RoomJoined(Room);
            }

            // Sent last, once Room is set and delegates know of the join.
            _roomChannel.Push("refresh_users", null);
        }

        private void HandleMessage(Message message)
        {
            // Ignore internal messages from Phoenix
            if (message.@event.StartsWith("phx_"))
            {
                return;
            }

            // Server events reach delegates as NetMessage with name, payload and the message's
            // text; a phx_reply never gets here.
            var netEvent = new NetMessage(message.@event, message.payload, message.ToString());
            foreach (var del in _delegates)
            {
                del.OnMessage(netEvent);
            }
        }
        
        /// <summary>
        /// Drains the whole queue each call; messages queued while delegates run are handled in the
        /// same call, as Count is re-read every pass.
        /// </summary>
        public void Tick()
        {
            while (_messageQueue.Count > 0)
            {
                var message = _messageQueue.Dequeue();
                HandleMessage(message);
            }
        }

        /// <summary>
        /// No duplicate check: a delegate added twice hears every event twice.
        /// </summary>
        public void AddDelegate(IConnectionDelegate newDelegate)
        {
            _delegates.Add(newDelegate);
        }

        public void RemoveDelegate(IConnectionDelegate oldDelegate)
        {
            _delegates.Remove(oldDelegate);
        }

        public void OnSent(object message)
        {
        }
    }
}
