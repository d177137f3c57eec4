/*
 * Message naming a player by index and the player type to switch that player to.
 */
using Shared.Scripts;

namespace Game.Scenes {
	public class ChangePlayerTypeMessage : IGameMessage {
		public int playerIndex;
		public CoreLogic.GameConfig.ePlayerType type;
	}
}
