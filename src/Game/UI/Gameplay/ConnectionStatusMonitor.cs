/*
 * Tracks the network connection as a delegate of the net service and shows online state in the UI.
 * While the player's time-to-live window lasts it tries to reconnect, and once that window has
 * passed it ends the game. It keeps the last four sent game actions and sends them again after
 * rejoining a room. It registers in Start and unregisters in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.CoreLogic;
using Game.Localisation;
using Shared.DordaTec;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace Game.UI.Gameplay
{
	public class ConnectionStatusMonitor : MonoBehaviour, IConnectionDelegate
	{
		#region Dependency Injection
		
		[Inject] protected INetService _online;
		[Inject] private LLLocalisationService _localisation;
		
		[SerializeField] private UIDelegate _ui;
		[SerializeField] private UnityEvent _exit;
		[SerializeField] private GameController _gameController;
		#endregion
		
		/// <summary>
		/// A buffer of at most four actions: OnSent fills it and RoomJoined drains it.
		/// </summary>
		private readonly Queue<IGameAction> LastSentActions = new Queue<IGameAction>();
		/// <summary>
		/// Zero means not offline. Only the first Reconnect sets it and RoomJoined clears it, so
		/// repeated attempts are timed from the first drop.
		/// </summary>
		private float TimeWentOffline;
		/// <summary>
		/// True while RoomJoined resends, so any OnSent during that loop does not queue the actions
		/// again.
		/// </summary>
		private bool _resending;
		
		public void Start()
		{
			_online.AddDelegate(this);
		}

		public void OnDestroy()
		{
			_online.RemoveDelegate(this);
		}

		public void Reconnect()
		{
			if (TimeWentOffline == 0)
				TimeWentOffline = Time.realtimeSinceStartup;

			StartCoroutine(ReconnectRoutine());
		}
		
		public IEnumerator ReconnectRoutine()
		{
			// Waits until the UI has finished showing its queued notifications.
			while (_ui.IsDequeuingNotifications())
				yield return null;
			
			// Nothing to do if the client is already reaching or in a game server room.
			if (PhotonNetwork.connectionStateDetailed == ClientState.ConnectingToGameserver
			    || PhotonNetwork.connectionStateDetailed == ClientState.ConnectedToGameserver
			    || PhotonNetwork.connectionStateDetailed == ClientState.Joined)
				yield break;

			var timeOffline = Time.realtimeSinceStartup - TimeWentOffline;
			// The setting is in milliseconds, so 60000 becomes 60 s.
			float ttlInSecondsWithGrace = CalmeFenGlobalSettings.NetPlayerTTLWithGrace / 1000f;
			
			if (timeOffline < ttlInSecondsWithGrace)
			{
				var reconnectingMessage = _localisation.GetText("NMN_reconnecting");
				_ui.NotifyUser(reconnectingMessage);
				_online.Reconnect();
			}
			else
			{
				// Past the window, this goes through RoomJoinError, which ends the game if the
				// client is still not connected.
				RoomJoinError(32748, "Failed to reconnect and my TTL will have expired");
			}
		}

		public void Disconnect() { _online.Leave(); }

		public void Exit()
		{
			_exit.Invoke();
		}
		
		public void NetLog(string message, UIDelegate.NotificationPriority priority) { _ui.NotifyUser(message, priority); }
		
		public void NetLog(int error, UIDelegate.NotificationPriority priority) { NetLog(error, priority, null); }
		
		public void NetLog(int error, UIDelegate.NotificationPriority priority, System.Action onErrorComplete)
		{
			// The text key is built from the code, so error 5 reads "pun_error_5".
			var message = _localisation.GetText("pun_error_" + error);
			_ui.NotifyUser(message, priority, onErrorComplete, UIDelegate.CallbackTrigger.auto);
		}
		
		public void OnStatusChanged(OnlineStatus status)
		{
			switch (status)
			{
				case OnlineStatus.Offline:
					_ui.SetOnline(false);
					// No new attempt is started while a connection is already in progress.
					if (PhotonNetwork.connectionState != ConnectionState.Connecting)
						Reconnect();
					break;
				case OnlineStatus.Connecting:
					_ui.SetOnline(false);
					break;
				case OnlineStatus.Online:
					_ui.SetOnline(true);
					break;
				default:
					throw new ArgumentOutOfRangeException("status", status, null);
			}
		}
		
		public void ChannelJoinError() { }

		public void RoomJoinError(int error, string result)
		{
			_ui.SetOnline(false);
			// This only acts when neither connected nor joined. The callback sends the game-end
			// message and exits once the notification finishes.
			if (PhotonNetwork.connectionState != ConnectionState.Connected && PhotonNetwork.connectionStateDetailed != ClientState.Joined)
			{
				NetLog(error, UIDelegate.NotificationPriority.clearAllOthers, () =>
				{
					_gameController.SendGameEndMessage("network_error");
					Exit();
				});
			}
		}

		public void OnSent(object message)
		{
			if (_resending) return;
			
			LastSentActions.Enqueue((IGameAction)message);
			// The oldest action is dropped first, so after a fifth send the first one is gone.
			while (LastSentActions.Count > 4)
			{
				LastSentActions.Dequeue();
			}
		}

		public void RoomJoined(global::Shared.DordaTec.Room newRoom)
		{
			_ui.SetOnline(true);
			
			
			TimeWentOffline = 0;
			// When disconnected, the queue is kept for the next join.
			if (PhotonNetwork.connectionState == ConnectionState.Disconnected) return;
			
			_resending = true;
			while (LastSentActions.Count > 0)
			{
				_online.Room.Send("game_action", LastSentActions.Dequeue());
			}
			_resending = false;
		}

		public void RoomExited() { _ui.SetOnline(false); }

		public void OnMessage(NetMessage message) { }
	}
}
