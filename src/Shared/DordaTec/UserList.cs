/*
 * Fills one pooled cell per seat from the current room, leaving seats past the player count empty.
 * SetRoom must run before Refresh, because Refresh reads the room data that SetRoom stores.
 */
using LoveLetter.Scenes.Lobby.LobbyGame;
using Shared.Scripts.UI;

namespace Shared.DordaTec
{
	using Zenject;
	using UnityEngine;

	public class UserList : MonoBehaviour
	{
		[SerializeField] private Transform _listContainer = null;
		[SerializeField] private UserCell _userCell = null;
		
		[Inject] private DiContainer _diContainer = null;
		private RoomData _data;

		public void Refresh()
		{
			for (var i = 0; i < _data.MaxPlayers; i++)
			{
				var cell = UIUtils.GetPooledListEntry<UserCell>(_listContainer, i, _diContainer);
				// With MaxPlayers 4 and PlayerCount 2, cells 0 and 1 show players and cells 2 and
				// 3 receive null.
				cell.Init(_data.PlayerCount > i ? _data.Players[ i ] : null, i);
			}
		}

		public void SetRoom(Room currentRoom)
		{
			_data = currentRoom.Data;
			_userCell.gameObject.SetActive(false);
			
			Refresh();
		}
	}
}
