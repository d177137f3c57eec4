/*
 * Awards a fixed 5 points to a player who uses the King and receives the Princess in the trade.
 */
using Game.CoreLogic;
using Game.Localisation;
using Game.UI.Events;
using GameState = Assets.Game.CoreLogic.GameState;

namespace Game.Achievements
{
    public class LLKingPrincessTradeAccolade : LLAccolade
    {
        private readonly int _points = 5;

        public override string GetScoreInfoString(LLLocalisationService localisation)
        {
            // Displays the plus symbol followed by the constant 5.
            return localisation.GetText("symbol_plus") + _points;
        }

        public override bool OnEventTriggeredImpl(GameState gameState, GameController gameController, IGameEvent triggerEvent)
        {
            var kingUsedEvent = triggerEvent as KingUsedEvent;
            if (kingUsedEvent == null)
                return false;

            //a targetCard of 8(Princess) implies a succesful trade, else target user was handmaid
            var tookPrincess = kingUsedEvent.targetCard == 8;
            // Only the trading player is credited; an AI trader still scores, but true is returned
            // only when that player is a local human.
            if (tookPrincess)
            {
                ProcessUnlock(kingUsedEvent.sourcePlayerIdx, gameState, gameController);
            }
                
            return gameController.IsLocalHuman(kingUsedEvent.sourcePlayerIdx) && tookPrincess;
        }

        public override bool OnActionTriggeredImpl(GameState gameState, GameController gameController, IGameAction triggerAction)
        {
            // King usage is reported only through KingUsedEvent, so actions never unlock this.
            return false;
        }

        protected override int GetPoints(GameState gameState, GameController gameController)
        {
            return _points;
        }
    }
}
