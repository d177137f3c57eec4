using System.Collections.Generic;

namespace Shared.DordaTec
{
	/// <summary>
	/// Listener for a Room: its players, its leader, the pre-match timer and the match start.
	/// </summary>
	public interface IRoomDelegate
	{
		void OnGameStarted(GameStartEvent matchParams);
		void OnLeaderChanged();
		void OnRoomTimeSync(int time);

		void OnPlayerEnter(string join);
		void OnPlayerExit(string leave);
		void OnPlayerJoined(Player newPlayer);
		void OnPlayerLeft(string playerId);
		void OnPlayerList(List<string> players);
	}
}
