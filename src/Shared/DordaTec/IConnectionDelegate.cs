using Game.UI;

namespace Shared.DordaTec
{
	/// <summary>
	/// Listener for the connection of an INetService: status, room joins and exits, and the
	/// messages that arrive.
	/// </summary>
	public interface IConnectionDelegate
	{
		void OnStatusChanged(OnlineStatus status);
		void RoomJoined(Room newRoom);
		void RoomExited();

		/// <summary>
		/// error is the backend's code (Photon's error codes; -1 from the channel backend).
		/// </summary>
		void RoomJoinError(int error, string result);
		void ChannelJoinError();

		void OnMessage(NetMessage message);
		void OnSent(object message);

		void NetLog(string message, UIDelegate.NotificationPriority priority);

		/// <summary>
		/// error is a code the receiver shows as the text "pun_error_" + error.
		/// </summary>
		void NetLog(int error, UIDelegate.NotificationPriority priority);
	}
}
