using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TorsaNix.RestApi.GameLeaderboard
{
	/// <summary>
	/// A score to publish: the points, when they were made, and what the game sends along.
	/// </summary>
	public class LeaderboardScoringInfo
	{
		private LeaderboardScoringInfo(int score, DateTime when, string context)
		{
			Score = score;
			When = when;
			Context = context;
		}

		[JsonProperty("score")]
		public int Score { get; private set; }

		[JsonProperty("when")]
		public DateTime When { get; private set; }

		[JsonProperty("context")]
		public string Context { get; private set; }

		public class Builder : Builder<LeaderboardScoringInfo>
		{
			private int? _score;
			private DateTime? _when;
			private string _context;

			public Builder Score(int score)
			{
				_score = score;
				return this;
			}

			/// <summary>
			/// When the score was made; the build time when not given.
			/// </summary>
			public Builder When(DateTime when)
			{
				_when = when;
				return this;
			}

			public Builder Context(string context)
			{
				_context = context;
				return this;
			}

			/// <summary>
			/// A complete score has its points, which cannot be below zero.
			/// </summary>
			protected override void Check(bool checkRequired, List<BuilderErrors> errors)
			{
				if (_score.HasValue && _score.Value < 0)
				{
					errors.Add(new BuilderErrors("Score", "cannot be below zero"));
				}
				else if (checkRequired && !_score.HasValue)
				{
					errors.Add(new BuilderErrors("Score", "is required"));
				}
			}

			protected override LeaderboardScoringInfo Make()
			{
				return new LeaderboardScoringInfo(_score ?? 0, (_when ?? DateTime.UtcNow).ToUniversalTime(), _context);
			}
		}
	}
}
