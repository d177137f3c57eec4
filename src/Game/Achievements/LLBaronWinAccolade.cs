/*
 * Awards a fixed 10 points, scaled for online games by the base class, to the player whose Baron
 * comparison succeeded.
 */
using Game.CoreLogic;
using Game.Localisation;
using Game.UI.Events;
using GameState = Assets.Game.CoreLogic.GameState;

namespace Game.Achievements
{
    public class LLBaronWinAccolade : LLAccolade
    {
        private readonly int _points = 10;

        public override string GetScoreInfoString(LLLocalisationService localisation)
        {
            // Shows the fixed award, e.g. the localised plus symbol followed by 10.
            return localisation.GetText("symbol_plus") + _points;
        }

        public override bool OnEventTriggeredImpl(GameState gameState, GameController gameController, IGameEvent triggerEvent)
        {
            var baronComparison = triggerEvent as BaronUsedEvent;
            if (baronComparison == null)
                return false;

            // AI and remote players who succeed still get points and lastScore; only the return
            // value is limited to local humans.
            if (baronComparison.succeeded)
            {
                //this checks the baron attack succeeded
                ProcessUnlock(baronComparison.sourcePlayerIdx, gameState, gameController);
            }

            //if it was successful and by the human then display the achievement
            return gameController.IsLocalHuman(baronComparison.sourcePlayerIdx) && baronComparison.succeeded;
        }

        public override bool OnActionTriggeredImpl(GameState gameState, GameController gameController, IGameAction triggerAction)
        {
            // Baron success arrives only as an event, so actions never unlock this.
            return false;
        }

        protected override int GetPoints(GameState gameState, GameController gameController)
        {
            return _points;
        }
    }
}
