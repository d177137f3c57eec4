using Assets.Game.CoreLogic;
using UnityEngine;

namespace Game.CoreLogic
{
    /// <summary>
    /// Keeps track of who won the previous round and what the turn is
    /// </summary>
    public class Round
    {
        //How many players are in the game
        public readonly int PlayerCount;

        public Round(int playerCount)
        {
            PlayerCount = playerCount;
        }

        //the currently active player (for the current turn)
        public int CurrentPlayer { get; private set; }
    
        public int CurrentTurn { get; private set; }

        public int AllTurns { get; private set; }

        /// <summary>
        /// Wraps the seat, e.g. with 3 players seat 2 moves to 0; CurrentTurn counts turns in this
        /// round and AllTurns never resets.
        /// </summary>
        public void Increment()
        {
            CurrentPlayer++;
            CurrentPlayer = CurrentPlayer % PlayerCount;
            CurrentTurn++;
            AllTurns++;
        }

        /// <summary>
        /// The last round's winner starts the next one; AllTurns still advances so it stays unique
        /// across rounds.
        /// </summary>
        public void Reset(int winnerOfLastRound)
        {
            CurrentPlayer = winnerOfLastRound;
            CurrentTurn = 0;
            AllTurns++;
        }
    }
}
