using System;
using BestHTTP;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.OAuth2;
using TorsaNix.Web;

namespace TorsaNix.RestApi.GameLeaderboard
{
	/// <summary>
	/// Publishes the signed-in player's score on one period's leaderboard
	/// (POST games/{game}/leaderboards/{board}/{period}); it replaces the player's earlier score
	/// there. The result is the player's new row.
	/// </summary>
	public class LeaderboardPublishScoreForOnePeriodEndpoint : RestEndpoint<Player>
	{
		private readonly string _game;
		private readonly string _board;
		private readonly Period _period;
		private readonly LeaderboardScoringInfo _score;

		public LeaderboardPublishScoreForOnePeriodEndpoint(OAuthGate gate, NetworkParameters parameters, string game, string board, Period period, LeaderboardScoringInfo score)
			: base(gate, parameters)
		{
			_game = game;
			_board = board;
			_period = period;
			_score = score;
		}

		protected override Access Needs { get { return Access.User; } }
		protected override HTTPMethods Method { get { return HTTPMethods.Post; } }

		protected override string Path
		{
			get { return "games/" + Escape(_game) + "/leaderboards/" + Escape(_board) + "/" + _period; }
		}

		protected override object Body
		{
			get { return _score; }
		}

		public void Execute(Action<Player, WebError> onComplete)
		{
			Send(onComplete);
		}
	}
}
