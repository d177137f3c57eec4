using System;
using BestHTTP;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.OAuth2;
using TorsaNix.Web;

namespace TorsaNix.RestApi.GameLeaderboard
{
	/// <summary>
	/// One player's row (rank and score) on a leaderboard
	/// (GET games/{game}/leaderboards/{board}/{period}/users/{id}). A player with no score there
	/// gets the API error API004.
	/// </summary>
	public class LeaderboardGetRankAndScoreEndpoint : RestEndpoint<Player>
	{
		private readonly int _userId;
		private readonly string _game;
		private readonly string _board;
		private readonly Period _period;

		public LeaderboardGetRankAndScoreEndpoint(OAuthGate gate, NetworkParameters parameters, int userId, string game, string board, Period period)
			: base(gate, parameters)
		{
			_userId = userId;
			_game = game;
			_board = board;
			_period = period;
		}

		protected override Access Needs { get { return Access.Game; } }
		protected override HTTPMethods Method { get { return HTTPMethods.Get; } }

		protected override string Path
		{
			get { return "games/" + Escape(_game) + "/leaderboards/" + Escape(_board) + "/" + _period + "/users/" + _userId; }
		}

		public void Execute(Action<Player, WebError> onComplete)
		{
			Send(onComplete);
		}
	}
}
