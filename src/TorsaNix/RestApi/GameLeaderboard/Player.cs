using System;

namespace TorsaNix.RestApi.GameLeaderboard
{
	/// <summary>
	/// A player's row on a leaderboard (also how buddies are listed, with no rank or score).
	/// </summary>
	public class Player
	{
		/// <summary>
		/// The player's user id.
		/// </summary>
		public int Id { get; set; }

		/// <summary>
		/// One-based place on the board; 0 when the list is no ranking.
		/// </summary>
		public int Rank { get; set; }

		public int Score { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// Address of the player's picture.
		/// </summary>
		public string Avatar { get; set; }

		/// <summary>
		/// What the game sent along with the score, if anything.
		/// </summary>
		public string Context { get; set; }

		/// <summary>
		/// When the score was made; null when not known.
		/// </summary>
		public DateTime? When { get; set; }
	}
}
