/*
 * Implements a card whose play is only a discard. It may target only its own player and has no
 * effect beyond being discarded and reported to the AI. Activate queues a UseCardAction if the
 * controller accepts it, and Apply later discards the card using the layout from GetMoveLayout.
 */
using System.Collections;
using Assets.Game.CoreLogic;

namespace Game.CoreLogic.Cards
{
    public class Countess : CardBehaviour
    {
        protected override CanUseResult CheckCanUse(Game.Localisation.LLLocalisationService localisation, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState)
        {
            // The reason text is set whether or not the play is allowed; canUse is true only for a
            // self-target.
            return new CanUseResult()
            {
                canUse = targetPlayerIdx == sourcePlayerIdx,
                reason = localisation.GetText("use_result_reason_countess")
            };
        }

        public override IEnumerator Activate(Card card, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState, Game.UI.UIDelegate ui, GameController gameController)
        {
            UseCardAction useAction = new UseCardAction(gameState.GameActions.Count, card.CardId, targetPlayerIdx);
            // When the action is refused, only the card states are reset and nothing is queued.
            if (gameController.CanQueueAction(useAction))
            {
                ui.DisablePlayerHand();
                gameController.EnqueueAction(useAction);
            }
            else
            {
                ui.ResetCardStates();
            }

            yield return null;
        }

        public override IEnumerator Apply(Game.Localisation.LLLocalisationService localisation, Card card, int sourcePlayerIdx, UseCardAction action, GameState gameState, Game.UI.UIDelegate ui, GameController gameController)
        {
            Player sourcePlayer = gameState.Players[sourcePlayerIdx];
            LoveLetter.Scenes.MoveInfoConfig discardInfo = GetMoveLayout(localisation, sourcePlayerIdx, action, gameState, gameController);

            sourcePlayer.Discard(card.CardId);
            yield return ui.DiscardCard(gameState.Round.CurrentPlayer, card.CardId, discardInfo);

            // No target player is passed, because the play involves only its own player.
            AI.InformOthersOfMove(gameState, card, sourcePlayer, null, eEffectResult.None);
        }

        public override LoveLetter.Scenes.MoveInfoConfig GetMoveLayout(Game.Localisation.LLLocalisationService localisation, int sourcePlayerIdx, UseCardAction action, GameState gameState, GameController gameController)
        {
            string primaryDescription = string.Empty;
            string sourceName = string.Empty;

            if (gameController.IsLocalHuman(sourcePlayerIdx))
            {
                sourceName = localisation.GetText("name_you");
            }
            else
            {
                sourceName = gameState.Config.Players[sourcePlayerIdx].playerName;
            }

            // The description only names who discarded. The false first flag matches the other
            // self-only plays among these cards.
            primaryDescription = localisation.GetText("move_description_discard").Replace("{n}", sourceName);

            // The effect entry uses this GameObject's own CardData, so the panel shows this card.
            return new LoveLetter.Scenes.MoveInfoConfig(false, false, primaryDescription, new LoveLetter.Scenes.MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.Discard, GetComponent<Data.CardData>(), eEffectResult.None));
        }
    }
}
