/*
 * Builds the GET path from the game, board, period and paging values and hands the caller's
 * callback to the base Send, which gets the game's own token, sends the request and reads the JSON
 * answer as a page of players.
 */
using System;
using BestHTTP;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.OAuth2;
using TorsaNix.Web;

namespace TorsaNix.RestApi.GameLeaderboard
{
	/// <summary>
	/// A page of a game's leaderboard in rank order (GET games/{game}/leaderboards/{board}/{period}):
	/// size rows from the zero-based offset start. Needs no signed-in player.
	/// </summary>
	public class LeaderboardRequestGivenGameEndpoint : RestEndpoint<PaginatedResult<Player>>
	{
		private readonly string _game;
		private readonly string _board;
		private readonly Period _period;
		private readonly int _start;
		private readonly int _size;

		public LeaderboardRequestGivenGameEndpoint(OAuthGate gate, NetworkParameters parameters, string game, string board, Period period, int start, int size)
			: base(gate, parameters)
		{
			_game = game;
			_board = board;
			_period = period;
			_start = start;
			_size = size;
		}

		protected override Access Needs { get { return Access.Game; } }
		protected override HTTPMethods Method { get { return HTTPMethods.Get; } }

		protected override string Path
		{
			// Game and board go through Escape, while the period is written by its enum name and
			// the numbers as they are; for example game "my game", board "top", Period.week, start
			// 20 and size 10 give "games/my%20game/leaderboards/top/week?start=20&size=10".
			get { return "games/" + Escape(_game) + "/leaderboards/" + Escape(_board) + "/" + _period + "?start=" + _start + "&size=" + _size; }
		}

		public void Execute(Action<PaginatedResult<Player>, WebError> onComplete)
		{
			// The callback gets the page, or the error and a null page.
			Send(onComplete);
		}
	}
}
