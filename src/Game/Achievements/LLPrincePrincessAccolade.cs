/*
 * Awards a fixed 15 points to a player who plays the Prince on another player and forces a
 * Princess discard.
 */
using Game.CoreLogic;
using Game.Localisation;
using Game.UI.Events;
using GameState = Assets.Game.CoreLogic.GameState;

namespace Game.Achievements
{
    public class LLPrincePrincessAccolade : LLAccolade
    {
        private readonly int _points = 15;

        public override string GetScoreInfoString(LLLocalisationService localisation)
        {
            // Shows the plus symbol followed by 15.
            return localisation.GetText("symbol_plus") + _points;
        }

        public override bool OnEventTriggeredImpl(GameState gameState, GameController gameController, IGameEvent triggerEvent)
        {
            var princeUsedEvent = triggerEvent as PrinceUsedEvent;
            // Anything but a PrinceUsedEvent is ignored; a self-targeted Prince is then rejected,
            // so discarding one's own Princess never scores.
            if (princeUsedEvent == null)
                return false;

            //make sure it wasnt used against themselves
            if (princeUsedEvent.sourcePlayerIdx == princeUsedEvent.targetPlayerIdx) return false;

            //targetCard of 8(princess) implies a successful knockout, else target user was countess or discard
            var discardedPrincess = princeUsedEvent.targetCard == 8;
            // Points go to the Prince player whether human or AI; only a local human's success
            // returns true for the notification.
            if (discardedPrincess)
            {
                ProcessUnlock(princeUsedEvent.sourcePlayerIdx, gameState, gameController);
            }

            return gameController.IsLocalHuman(princeUsedEvent.sourcePlayerIdx) && discardedPrincess;
        }

        public override bool OnActionTriggeredImpl(GameState gameState, GameController gameController, IGameAction triggerAction)
        {
            // Only events can unlock this accolade.
            return false;
        }

        protected override int GetPoints(GameState gameState, GameController gameController)
        {
            return _points;
        }
    }
}
