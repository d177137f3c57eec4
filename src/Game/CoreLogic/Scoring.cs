/*
 * Turns game results into point awards: one method scales a base that depends on player count by
 * the number of wins, the other looks up a fixed award by finishing position, and both double the
 * result for online games.
 */
using Assets.Game.CoreLogic;
using UnityEngine;

namespace Game.CoreLogic
{
    public static class Scoring
    {
        /// <summary>
        /// Applied by plain integer multiplication at the end of both methods.
        /// </summary>
        public const int OnlineMultiplier = 2; 
        public const float WinStreakMultiplier = 0.1f; 

        public static int GetRoundScoreTotal(int totalWins, int numPlayers, bool online)
        {
            int baseScore = 0;
            // Only 2, 3 or 4 players have a base; any other count leaves 0, so the total is 0
            // however many wins there are.
            switch (numPlayers)
            {
                case 2:
                    baseScore = 50;
                    break;
                case 3:
                    baseScore = 100;
                    break;
                case 4:
                    baseScore = 200;
                    break;
            }

            // Example: 3 players, 4 wins, online gives 100 × 4 = 400, then × 2 = 800.
            baseScore *= totalWins;
            if (online)
                baseScore = baseScore * OnlineMultiplier;

            return baseScore;
        }

        /// <summary>
        /// positionIdx is 0-based, with 0 as first place; an index outside the player count, or an
        /// unsupported player count, scores 0.
        /// </summary>
        public static int GetGamePositionScore(int positionIdx, int numPlayers, bool online)
        {
            int baseScore = 0;
            switch (numPlayers)
            {
                case 2:
                    switch (positionIdx)
                    {
                        case 0:
                            baseScore = 400;
                            break;
                        case 1:
                            baseScore = 80;
                            break;
                    }
                    break;
                case 3:
                    switch (positionIdx)
                    {
                        case 0:
                            baseScore = 600;
                            break;
                        case 1:
                            baseScore = 300;
                            break;
                        case 2:
                            baseScore = 100;
                            break;
                    }
                    break;
                case 4:
                    switch (positionIdx)
                    {
                        case 0:
                            baseScore = 800;
                            break;
                        case 1:
                            baseScore = 500;
                            break;
                        case 2:
                            baseScore = 200;
                            break;
                        case 3:
                            baseScore = 150;
                            break;
                    }
                    break;
            }
            // Example: 4 players, position 1, online gives 500 × 2 = 1000; with 2 players the same
            // index would give 80 × 2 = 160.
            if (online)
                baseScore = baseScore * OnlineMultiplier;
            return baseScore;
        }
    }
}
