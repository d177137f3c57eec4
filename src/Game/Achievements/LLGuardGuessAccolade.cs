/*
 * Rewards the player whose Guard guess succeeded, with points that grow with the cards left in the
 * deck.
 */
using Game.CoreLogic;
using Game.Localisation;
using Game.UI.Events;
using GameState = Assets.Game.CoreLogic.GameState;

namespace Game.Achievements
{
    public class LLGuardGuessAccolade : LLAccolade
    {
        public override string GetScoreInfoString(LLLocalisationService localisation)
        {
            // Score text comes from a localisation key built from the prefix and this
            // achievement's ID, since the award varies.
            return localisation.GetText(achievement_scoreinfo_prefix + achievementID);
        }

        public override bool OnEventTriggeredImpl(GameState gameState, GameController gameController, IGameEvent triggerEvent)
        {
            var guardUsedEvent = triggerEvent as GuardUsedEvent;
            if (guardUsedEvent == null)
                return false;

            // Failed guesses neither score nor return true.
            if (guardUsedEvent.succeeded)
            {
                //this checks the guard attack succeeded
                ProcessUnlock(guardUsedEvent.sourcePlayerIdx, gameState, gameController);
            }

            //if it was successful and by the human then display the achievement
            return gameController.IsLocalHuman(guardUsedEvent.sourcePlayerIdx) && guardUsedEvent.succeeded;
        }

        public override bool OnActionTriggeredImpl(GameState gameState, GameController gameController, IGameAction triggerAction)
        {
            return false;
        }

        protected override int GetPoints(GameState gameState, GameController gameController)
        {
            // Earlier successes pay more: with 5 cards remaining this gives 10 + 10 = 20, before
            // the online multiplier in ProcessUnlock.
            return 10 + 2 * gameState.Deck.Remaining;
        }
    }
}
