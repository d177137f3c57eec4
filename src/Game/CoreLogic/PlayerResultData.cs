/*
 * One player's end-of-round outcome, which RunGame fills for each seat and sorts to rank players
 * and pick the round winner.
 */
namespace Game.CoreLogic {
    public class PlayerResultData {
        public int positionIdx;
        public int handScore;
        public int discardScore;
        public bool outOfRound;
        public float outOfRoundTurn;
        public float outOfRoundPlayer;
        public int discardCount;
        public int playerIdx;
    }
}
