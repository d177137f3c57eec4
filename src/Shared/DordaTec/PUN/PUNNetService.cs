/*
 * Puts the game's room networking on Photon PUN: connection and room calls map onto PhotonNetwork
 * operations, and results come back later through Photon callbacks rather than return values.
 * Initialize creates a persistent PUNEventReceiver that forwards every Photon callback into this
 * class, so it must run before connecting. Joined rooms are wrapped in a PUNRoom that lives from
 * OnJoinedRoom to OnLeftRoom and receives player join and leave notices. Photon custom events
 * carrying JSON become NetMessage objects, and status, room and error changes fan out to
 * registered IConnectionDelegate listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using AiUnity.Common.Patterns;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Game.UI;
using Newtonsoft.Json.Linq;
using Shared.Scripts.Services;
using UnityEngine;
using Zenject;

namespace Shared.DordaTec.PUN
{
    /// <summary>
    /// Its IPunCallbacks methods are what PUNEventReceiver forwards to, so Photon callbacks arrive
    /// here as ordinary method calls.
    /// </summary>
    public class PUNNetService : ITickable, IInitializable, INetService, IPunCallbacks
    {
        [Inject] UserService _userService;

        /// <summary>
        /// Lives on a GameObject kept across scene loads; set up once in Initialize.
        /// </summary>
        private PUNEventReceiver eventReceiver;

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
        /// Set by OnJoinedRoom and disposed by OnLeftRoom; player join and leave callbacks pass
        /// straight to it.
        /// </summary>
        private PUNRoom _room;

        private readonly List<IConnectionDelegate> _delegates = new List<IConnectionDelegate>();

        public void Tick()
        {
        }

        /// <summary>
        /// Must run before any Photon callback or event arrives: it wires the receiver to this
        /// service and subscribes EventCallback after applying Photon's server settings.
        /// </summary>
        public void Initialize()
        {
            var go = new GameObject("PUNNetReceiever");
            // DontDestroyOnLoad keeps the receiver, and with it the callbacks, alive across scene
            // changes.
            UnityEngine.Object.DontDestroyOnLoad(go);

            eventReceiver = go.AddComponent<PUNEventReceiver>();
            eventReceiver.Handler = this;

            PhotonNetwork.PhotonServerSettings.AppID = LoveLetterGlobalSettings.PhotonAppId;
            PhotonNetwork.PhotonServerSettings.RunInBackground = true;
            PhotonNetwork.PhotonServerSettings.NetworkLogging = DebugLevel.ERROR;
            PhotonNetwork.PhotonServerSettings.PunLogging = PhotonLogLevel.ErrorsOnly;
            // The username is the default player name; Connect replaces it when given a non-empty
            // user id.
            PhotonNetwork.playerName = _userService.Username;

            PhotonNetwork.OnEventCall += EventCallback;
        }

        public string UserId { get; private set; }

        public Room Room
        {
            get { return _room; }
        }

        public OnlineStatus Status
        {
            // Read live from Photon on every call, never stored; connectedAndReady is tested
            // first, then connecting, and anything else counts as Offline.
            get
            {
                if (PhotonNetwork.connectedAndReady)
                {
                    return OnlineStatus.Online;
                }
                else if (PhotonNetwork.connecting)
                {
                    return OnlineStatus.Connecting;
                }
                else
                {
                    return OnlineStatus.Offline;
                }
            }
        }

        /// <summary>
        /// onlineVersion becomes Photon's game version and userId the authentication user id; a
        /// null or empty userId keeps the player name from Initialize.
        /// </summary>
        public void Connect(string userId, string onlineVersion)
        {
            PhotonNetwork.AuthValues = new AuthenticationValues(userId);
            if (!string.IsNullOrEmpty(userId))
            {
                PhotonNetwork.playerName = userId;
            }

            PhotonNetwork.ConnectUsingSettings(onlineVersion);
        }

        public void CancelConnect()
        {
            PhotonNetwork.Disconnect();
        }

        public void Disconnect()
        {
            if (PhotonNetwork.networkingPeer.PeerState != PeerStateValue.Disconnected)
            {
                PhotonNetwork.Disconnect();
            }
        }

        /// <summary>
        /// Writes to the local log and shows the text to delegates at normal priority; nothing is
        /// sent over the network.
        /// </summary>
        public void NetLog(string toLog)
        {
            logger.Info(toLog);
            foreach (var del in _delegates)
            {
                del.NetLog(toLog, UIDelegate.NotificationPriority.normal);
            }
        }

        public void AddDelegate(IConnectionDelegate newDelegate)
        {
            _delegates.Add(newDelegate);
        }

        public void RemoveDelegate(IConnectionDelegate oldDelegate)
        {
            _delegates.Remove(oldDelegate);
        }

        public void Leave()
        {
            // false asks Photon to leave for good rather than stay inactive; the room is disposed
            // later, in OnLeftRoom.
            PhotonNetwork.LeaveRoom(false);
        }

        public void JoinPublicRoom()
        {
            // Matches only rooms with four max players, like those created here; a false return is
            // reported through OnPhotonJoinRoomFailed with a fixed code and message.
            if (!PhotonNetwork.JoinRandomRoom(null, 4))
            {
                OnPhotonJoinRoomFailed(new object[] { 420, "No connection" });
            }
        }

        public void JoinPrivateRoom(string roomKey)
        {
            if (!PhotonNetwork.JoinRoom(roomKey))
            {
                OnPhotonJoinRoomFailed(new object[] { 420, "No connection" });
            }
        }

        public void CreateAndJoinPrivateRoom()
        {
            // The generator is reseeded from the current time's hash before each name is drawn.
            UnityEngine.Random.InitState(DateTime.Now.GetHashCode());
            string roomName = UnityEngine.Random.Range(100000, 999999).ToString();
            // An invisible room can't be matched randomly, so players reach it only through this
            // six-digit name.
            RoomOptions roomOptions = new RoomOptions
            {
                IsVisible = false,
                MaxPlayers = 4,
                PlayerTtl = CalmeFenGlobalSettings.NetLobbyInitialTTL
            };
            PhotonNetwork.CreateRoom(roomName, roomOptions, TypedLobby.Default);
        }

        public void CreateAndJoinSoakRoom(int soakIteration)
        {
            // Name is SOAK plus the iteration, so iteration 3 gives SOAK3, with a fixed player TTL
            // instead of the configured one.
            string roomName = "SOAK" + soakIteration;
            RoomOptions roomOptions = new RoomOptions
            {
                IsVisible = false,
                MaxPlayers = 4,
                PlayerTtl = 3000
            };
            PhotonNetwork.CreateRoom(roomName, roomOptions, TypedLobby.Default);
        }

        /// <summary>
        /// Same name and options as CreateAndJoinSoakRoom, but joins the room if it already exists,
        /// so clients with the same iteration meet in one room.
        /// </summary>
        public void CreateOrJoinSoakRoom(int soakIteration)
        {
            string roomName = "SOAK" + soakIteration;
            RoomOptions roomOptions = new RoomOptions
            {
                IsVisible = false,
                MaxPlayers = 4,
                PlayerTtl = 3000
            };
            PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, TypedLobby.Default);
        }

        public void Reconnect()
        {
            PhotonNetwork.ReconnectAndRejoin();
        }

        /// <summary>
        /// Index 0 holds the code and index 1 the message; the code is parsed from its string form,
        /// so {420, "No connection"} gives 420 and "No connection".
        /// </summary>
        public void OnPhotonJoinRoomFailed(object[] codeAndMsg)
        {
            logger.Warn(codeAndMsg[0] + ": " + codeAndMsg[1]);
            foreach (var del in _delegates)
            {
                del.RoomJoinError(int.Parse(codeAndMsg[0].ToString()), codeAndMsg[1].ToString());
            }
        }

        /// <summary>
        /// Reached when JoinPublicRoom finds no room: a visible four-player room is made, named
        /// from a new GUID's hash code, which may be negative.
        /// </summary>
        public void OnPhotonRandomJoinFailed(object[] codeAndMsg)
        {
            logger.Info("No open room found, creating new public room");
            // No room available - create a new one - make it public
            string roomName = Guid.NewGuid().GetHashCode().ToString();
            RoomOptions roomOptions = new RoomOptions
            {
                IsVisible = true,
                MaxPlayers = 4,
                PlayerTtl = CalmeFenGlobalSettings.NetLobbyInitialTTL
            };

            // JoinOrCreateRoom joins instead of failing if a room with that name already exists.
            PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, TypedLobby.Default);
        }

        /// <summary>
        /// Re-reads Status and sends it on every call, even when it has not changed.
        /// </summary>
        private void NotifyStatusChange()
        {
            foreach (var del in _delegates)
            {
                del.OnStatusChanged(Status);
            }
        }

        public void OnConnectedToPhoton()
        {
            NotifyStatusChange();
        }

        /// <summary>
        /// The disconnect cause reaches delegates as its integer value before the status is
        /// refreshed.
        /// </summary>
        public void OnFailedToConnectToPhoton(DisconnectCause cause)
        {
            foreach (var del in _delegates)
            {
                del.NetLog((int)cause, UIDelegate.NotificationPriority.normal);
            }
            NotifyStatusChange();
        }

        public void OnConnectionFail(DisconnectCause cause)
        {
            foreach (var del in _delegates)
            {
                del.NetLog((int)cause, UIDelegate.NotificationPriority.normal);
            }
            NotifyStatusChange();
        }

        public void OnDisconnectedFromPhoton()
        {
            NotifyStatusChange();
        }

        public void OnConnectedToMaster()
        {
            NotifyStatusChange();
        }

        public void OnJoinedRoom()
        {
            // Wraps Photon's current room; delegates learn of the join only after _room is set.
            _room = new PUNRoom(PhotonNetwork.room, this);
            foreach (var del in _delegates)
            {
                del.RoomJoined(_room);
            }
        }

        /// <summary>
        /// Delegates are told before the room is disposed, so they can still read it during
        /// RoomExited.
        /// </summary>
        public void OnLeftRoom()
        {
            foreach (var del in _delegates)
            {
                del.RoomExited();
            }

            _room.Dispose();
        }

        public void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
            _room.OnPlayerConnected(newPlayer);
        }

        public void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            _room.OnPlayerDisconnected(otherPlayer);
        }

        /// <summary>
        /// Only events with PUNRoom.MessageEventCode are handled; content
        /// {"event":"x","payload":{}} becomes a NetMessage named x with that payload and the raw
        /// text.
        /// </summary>
        public void EventCallback(byte eventCode, object content, int senderId)
        {
            // Only process Player Command Events
            if (eventCode == PUNRoom.MessageEventCode)
            {
                // In this case the content is a string json string
                var jsonMessage = content as string;

                // parse the json to see if we can convert to a message
                NetMessage netEvent = null;
                try
                {
                    var outer = JObject.Parse(jsonMessage);
                    var eventName = outer.Value<string>("event");
                    var payload = outer.GetValue("payload");
                    netEvent = new NetMessage(eventName, payload, jsonMessage);
                }
                catch (Exception e)
                {
                    // Something wrong with the json message
                    logger.Warn("Received invalid json message from Photon");
                    logger.Warn(e.Message);
                    logger.Warn(jsonMessage);
                }

                // A message that failed to parse is logged and dropped; delegates never see it.
                if (netEvent == null)
                {
                    return;
                }

                foreach (var del in _delegates)
                {
                    del.OnMessage(netEvent);
                }
            }
        }

        public void OnMasterClientSwitched(PhotonPlayer newMasterClient)
        {
            logger.Info("OnMasterClientSwitched");
        }

        /// <summary>
        /// Reports creation failures to delegates exactly as join failures are reported.
        /// </summary>
        public void OnPhotonCreateRoomFailed(object[] codeAndMsg)
        {
            logger.Warn(codeAndMsg[0] + ": " + codeAndMsg[1]);
            foreach (var del in _delegates)
            {
                del.RoomJoinError(int.Parse(codeAndMsg[0].ToString()), codeAndMsg[1].ToString());
            }
        }

        /// <summary>
        /// These callbacks, down to OnOwnershipTransfered, only write their own name to the log.
        /// </summary>
        public void OnCreatedRoom()
        {
            logger.Info("OnCreatedRoom");
        }

        public void OnJoinedLobby()
        {
            logger.Info("OnJoinedLobby");
        }

        public void OnLeftLobby()
        {
            logger.Info("OnLeftLobby");
        }

        public void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            logger.Info("OnPhotonInstantiate");
        }

        public void OnReceivedRoomListUpdate()
        {
            logger.Info("OnReceivedRoomListUpdate");
        }

        public void OnPhotonMaxCccuReached()
        {
            logger.Info("OnPhotonMaxCccuReached");
        }

        public void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
        {
            logger.Info("OnPhotonCustomRoomPropertiesChanged");
        }

        public void OnPhotonPlayerPropertiesChanged(object[] playerAndUpdatedProps)
        {
            logger.Info("OnPhotonPlayerPropertiesChanged");
        }

        public void OnUpdatedFriendList()
        {
            logger.Info("OnUpdatedFriendList");
        }

        public void OnCustomAuthenticationFailed(string debugMessage)
        {
            logger.Info("OnCustomAuthenticationFailed");
        }

        public void OnCustomAuthenticationResponse(Dictionary<string, object> data)
        {
            logger.Info("OnCustomAuthenticationResponse");
        }

        public void OnWebRpcResponse(OperationResponse response)
        {
            logger.Info("OnWebRpcResponse");
        }

        public void OnOwnershipRequest(object[] viewAndPlayer)
        {
            logger.Info("OnOwnershipRequest");
        }

        public void OnLobbyStatisticsUpdate()
        {
            logger.Info("OnLobbyStatisticsUpdate");
        }

        public void OnPhotonPlayerActivityChanged(PhotonPlayer otherPlayer)
        {
            logger.Info("OnPhotonPlayerActivityChanged");
        }

        public void OnOwnershipTransfered(object[] viewAndPlayers)
        {
            logger.Info("OnOwnershipTransfered");
        }

        /// <summary>
        /// Fans the sent message out to every delegate unchanged.
        /// </summary>
        public void OnSent(object message)
        {
            foreach (var del in _delegates)
            {
                del.OnSent(message);
            }
        }
    }
}
