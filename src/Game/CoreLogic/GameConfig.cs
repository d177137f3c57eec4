/*
 * Describes a match setup: settings for each seat plus match-wide options such as game type, seed,
 * starting seat and the number of tokens needed to win. Both GameConfig constructors set
 * TokensToWin from GetDefaultTokensToWin, which depends on the seat count and the game type.
 * DefaultConfig is a four-seat local setup with one human seat and three easy AI seats, each given
 * a random name from the fixed list.
 */
using System;
using ModestTree;
using UnityEngine;

namespace Game.CoreLogic
{
	[Serializable]
	public class GamePlayerConfig
	{
		public GameConfig.ePlayerType type;
		public GameConfig.AIDifficulty difficulty;
		public string playerName;
		public int playerIconIndex;
		public Sprite WinSprite;
		public Sprite LoseSprite;
		public Sprite OutOfRoundSprite;


		public GamePlayerConfig(GameConfig.ePlayerType type, string playerName, GameConfig.AIDifficulty difficulty)
		{
			Assert.IsNotNull(playerName);
			this.type = type;
			this.difficulty = difficulty;
			this.playerName = playerName;

		}

		/// <summary>
		/// This constructor picks the name from the fixed unlocalised list, while the other one
		/// asserts that a name was given.
		/// </summary>
		public GamePlayerConfig(GameConfig.ePlayerType type, GameConfig.AIDifficulty difficulty)
		{
			this.type = type;
			this.difficulty = difficulty;
			playerName = GetRandomAINameUnlocalised();
		}

		static readonly string[] AInames = new[]
		{
			"Leonardo", "Michael", "Donnatello", "Raphael"
			, "Henry", "George", "Edward", "William", "Bartolemew"
			, "Fergan", "Walter", "Gastone", "Sophus", "Johann"
			, "Adnan", "Ilario", "Daedulus", "Clario", "Guiseppe"
			, "Esteban", "Edmund", "Declan","Ivan"
		};

		/// <summary>
		/// One generator serves both name helpers and each pick is independent, so two seats can
		/// get the same name.
		/// </summary>
		static readonly System.Random _random = new System.Random();

		public static string GetRandomAIName(Game.Localisation.LLLocalisationService localisation, int aiIdx)
		{
			// The localised text for a key such as ai_names_2 is read as a comma-separated list,
			// and one entry is chosen uniformly. Spaces around the commas are kept.
			var words = localisation.GetText("ai_names_" + aiIdx).Split(',');
			return words[_random.Next(0, words.Length)];
		}

		public static string GetRandomAINameUnlocalised()
		{
			return AInames[_random.Next(0, AInames.Length)];
		}
	}

	public class GameConfig
	{
		public GamePlayerConfig[] Players;
		public eGameType GameType;
		public bool HideCardStars;
		public bool Soak;
		public static int MaxTokensToWin = 7;
		public static int MinTokensToWin = 1;
		/// <summary>
		/// This is recomputed on each read from the current Players and GameType, whereas
		/// TokensToWin is a stored value taken at construction.
		/// </summary>
		public int DefaultTokensToWin => GetDefaultTokensToWin(Players.Length, GameType);

		public int TokensToWin;

		public int NetTurnTimeLimit = LoveLetterGlobalSettings.OnlineTurnTimeLimit;
		
		public int Seed;

		/// <summary>
		/// Seat index that starts the first round; RunGame starts each later round with the
		/// previous winner.
		/// </summary>
		public int StartingPlayer;

		public string OfflineGameId;
		
		public static GameConfig DefaultConfig = new(
			new []
			{
				new GamePlayerConfig(ePlayerType.Human, AIDifficulty.Tutorial){ playerIconIndex = 0 },
				new GamePlayerConfig(ePlayerType.AI, AIDifficulty.Easy){ playerIconIndex = 1 },
				new GamePlayerConfig(ePlayerType.AI, AIDifficulty.Easy){ playerIconIndex = 2 },
				new GamePlayerConfig(ePlayerType.AI, AIDifficulty.Easy){ playerIconIndex = 3 }
			},
			eGameType.Local
		);
		
		public GameConfig(GamePlayerConfig[] players, eGameType gameType, int seed,bool soak = false)
		{
			Players = players;
			GameType = gameType;
			Soak = soak;
			Seed = seed;
			TokensToWin = DefaultTokensToWin;
		}
		public GameConfig(GamePlayerConfig[] players, eGameType gameType, bool soak = false)
		{
			Players = players;
			GameType = gameType;
			Soak = soak;
			// Without a given seed, the binary form of the current time is truncated to int.
			Seed = (int)System.DateTime.Now.ToBinary();
			TokensToWin = DefaultTokensToWin;
		}

		public static int GetDefaultTokensToWin(int numPlayers, eGameType gameType)
		{
			// Tutorials always need 4 tokens whatever the seat count. Otherwise 3 players, for
			// example, need 5.
			if (gameType == eGameType.Tutorial) return 4;
			
			switch (numPlayers)
			{
				case 2:
					return 7;
				case 3:
					return 5;
				case 4:
					return 4;
				default:
					// Counts outside 2 to 4 reach this assertion, and if execution goes on they
					// get 4.
					Assert.That(numPlayers > 1 && numPlayers < 5);
					break;
			}

			return 4;
		}
		
		public enum ePlayerType
		{
			Human,
			AI
		}
		
		public enum AIDifficulty
		{
			Easy,
			Medium,
			Hard,
			Tutorial
		}
		
		public enum eGameType
		{
			Local,
			Network,
			Tutorial
		}
	}
}
