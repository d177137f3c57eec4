namespace Shared.DordaTec
{
	/// <summary>
	/// The online backend: one connection and at most one room at a time. The room actions are
	/// answered through the delegates (RoomJoined, RoomJoinError), not by return values.
	/// </summary>
	public interface INetService
	{
		OnlineStatus Status { get; }
		string UserId { get; }

		/// <summary>
		/// The room last joined; read it only after RoomJoined.
		/// </summary>
		Room Room { get; }

		void Connect(string userId, string onlineVersion);
		void Disconnect();
		void Leave();
		void Reconnect();

		void JoinPublicRoom();
		void JoinPrivateRoom(string roomKey);
		void CreateAndJoinPrivateRoom();
		void CreateOrJoinSoakRoom(int soakIteration);

		void AddDelegate(IConnectionDelegate newDelegate);
		void RemoveDelegate(IConnectionDelegate oldDelegate);

		/// <summary>
		/// Called by the room after it sent a game action, so the delegates can keep it.
		/// </summary>
		void OnSent(object message);
	}
}
