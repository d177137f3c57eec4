/*
 * Implements a self-protection card. Played only on its own player, it sets that player's Handmaid
 * flag, which the Baron and Guard target checks refuse. Activate queues the action if the
 * controller accepts it. Apply then sets the flag, discards the card and informs the AI.
 */
using System.Collections;
using System.Linq;
using Assets.Game.CoreLogic;

namespace Game.CoreLogic.Cards
{
    public class Handmaid : CardBehaviour
    {
        protected override CanUseResult CheckCanUse(Game.Localisation.LLLocalisationService localisation, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState)
        {
            // canUse is true only for a self-target; the reason text is filled either way.
            return new CanUseResult()
            {
                canUse = targetPlayerIdx == sourcePlayerIdx,
                reason = localisation.GetText("use_result_reason_protect_self_only")
            };
        }

        public override IEnumerator Activate(Card card, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState, Game.UI.UIDelegate ui, GameController gameController)
        {
            UseCardAction useAction = new UseCardAction(gameState.GameActions.Count, card.CardId, targetPlayerIdx);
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

            // The flag is set before the discard coroutine is awaited, so anything that runs
            // during the discard already sees the player as protected.
            sourcePlayer.Handmaid = true;
            sourcePlayer.Discard(card.CardId);

            yield return ui.DiscardCard(gameState.Round.CurrentPlayer, card.CardId, discardInfo);

            // Reported as Succeeded, with no target and no card.
            AI.InformOthersOfMove(gameState, card, sourcePlayer, null, eEffectResult.Succeeded, null);
        }

        public override LoveLetter.Scenes.MoveInfoConfig GetMoveLayout(Game.Localisation.LLLocalisationService localisation, int sourcePlayerIdx, UseCardAction action, GameState gameState, GameController gameController)
        {
            string primaryDescription = string.Empty;
            string sourceName = string.Empty;
            string pronoun = string.Empty;

            // A local human gets "you" with the reflexive "yourself"; other players get their
            // configured name with "themselves".
            if (gameController.IsLocalHuman(sourcePlayerIdx))
            {
                sourceName = localisation.GetText("name_you");
                pronoun = localisation.GetText("pronoun_yourself");
            }
            else
            {
                sourceName = gameState.Config.Players[sourcePlayerIdx].playerName;
                pronoun = localisation.GetText("pronoun_themselves");
            }

            primaryDescription = localisation.GetText("move_description_protect").Replace("{player}", sourceName).Replace("{pronoun}", pronoun);

            // Uses the Protected effect with this card's own data, and the false first flag like
            // the other self-only plays.
            return new LoveLetter.Scenes.MoveInfoConfig(false, false, primaryDescription, new LoveLetter.Scenes.MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.Protected, GetComponent<Data.CardData>(), eEffectResult.None));
        }
    }
}
