/*
 * Lets a player look at another player's remaining card. CheckCanUse refuses a Handmaid-protected
 * target, and a self-target while another target remains. When the GameController accepts the
 * UseCardAction, Activate first raises the view-dialog event and awaits the target's hand being
 * shown, and only then queues the action. Apply discards this card, stores the seen card and its
 * owner in the source player's knowledge, and informs the AI. GetMoveLayout supplies the
 * description and icons.
 */
using System;
using System.Collections;
using Assets.Game.CoreLogic;
using Game.Localisation;
using UnityEngine;
using Game.UI;
using System.Linq;
using Game.UI.Events;
using LoveLetter.Scenes;
using Game.Data;

namespace Game.CoreLogic.Cards
{
    public class Priest : CardBehaviour
    {
        protected override CanUseResult CheckCanUse(LLLocalisationService localisation, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState)
        {
            var result = new CanUseResult();

            // Players is indexed directly here, so targetPlayerIdx must already be in range and
            // that entry must be non-null.
            var targetPlayer = gameState.Players[targetPlayerIdx];

            // You can't target a player protected by a handmaid
            if (targetPlayer.Handmaid)
            {
                var targetPlayerName = gameState.Config.Players[targetPlayerIdx].playerName;
                result.canUse = false;
                result.reason = localisation.GetText("use_result_reason_protected").Replace("{n}", targetPlayerName);
                return result;
            }

            // Self-targeting passes only when out-of-round plus protected players equal all
            // players but one. For example, 3 players with 1 out and 1 protected gives 2 = 2.
            if (targetPlayerIdx == sourcePlayerIdx)
            {
                var outOfRoundPlayers = gameState.Players.Count(p => p.OutOfRound);
                var protectedPlayers = gameState.Players.Count(p => p.Handmaid);
                if (outOfRoundPlayers + protectedPlayers != gameState.Players.Count() - 1)
                {
                    result.canUse = false;
                    result.reason = localisation.GetText("use_result_reason_playable");
                    return result;
                }
            }

            result.canUse = true;
            return result;
        }

        public override IEnumerator Activate(Card card, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState, UIDelegate ui, GameController gameController)
        {
            var action = new UseCardAction(gameState.GameActions.Count, card.CardId, targetPlayerIdx);
            if (gameController.CanQueueAction(action))
            {
                // For a self-target the dialog and hand reveal are skipped. Both are awaited
                // before the hand is disabled and the action queued.
                if (targetPlayerIdx != sourcePlayerIdx)
                {
                    yield return GameEventController.TriggerEvent(new TogglePriestViewDialogEvent(true));
                    yield return ui.ShowPlayerHand(targetPlayerIdx);
                }
                ui.DisablePlayerHand();
                gameController.EnqueueAction(action);
            }
            else
            {
                // A rejected action leaves nothing queued, and card selection is reset for another
                // try.
                ui.ResetCardStates();
            }

            yield return null;
        }

        public override IEnumerator Apply(LLLocalisationService localisation, Card card, int sourcePlayerIdx, UseCardAction action, GameState gameState, UIDelegate ui, GameController gameController)
        {
            var sourcePlayer = gameState.Players[sourcePlayerIdx];

            var discardInfo = GetMoveLayout(localisation, sourcePlayerIdx, action, gameState, gameController);
            sourcePlayer.Discard(card.CardId);
            yield return ui.DiscardCard(gameState.Round.CurrentPlayer, card.CardId, discardInfo, false);

            var targetPlayerIdx = action.PlayerId;
            var targetPlayer = gameState.Players[targetPlayerIdx];
            // The target's single remaining card is the one that was shown. With a self-target it
            // is the source's own card.
            var targetCard = targetPlayer.GetRemainingCard();

            // We've seen this card
            sourcePlayer.KnownCardsAndOwners.Remove(targetCard);
            // The Remove just before this lets an earlier entry for the card be replaced by its
            // current owner instead of being added alongside it.
            sourcePlayer.KnownCardsAndOwners.Add(targetCard, targetPlayerIdx);

            // Let the AI know
            AI.InformOthersOfMove(gameState, card, sourcePlayer, targetPlayer, eEffectResult.Neutral, targetCard, null);
        }

        public override MoveInfoConfig GetMoveLayout(LLLocalisationService localisation, int sourcePlayerIdx, UseCardAction action, GameState gameState, GameController gameController)
        {
            var moveDescription = string.Empty;
            var sourcePlayerName = string.Empty;
            var targetPlayerName = string.Empty;

            // Stands for the target in the description: the localised possessive for the local
            // human, otherwise the target's configured name.
            var pronounTarget = string.Empty;

            if (gameController.IsLocalHuman(sourcePlayerIdx))
            {
                sourcePlayerName = localisation.GetText("name_you");
            }
            else
            {
                sourcePlayerName = gameState.Config.Players[sourcePlayerIdx].playerName;
            }

            if (gameController.IsLocalHuman(action.PlayerId))
            {
                targetPlayerName = localisation.GetText("name_you");
                pronounTarget = localisation.GetText("pronoun_your");
            }
            else
            {
                targetPlayerName = gameState.Config.Players[action.PlayerId].playerName;
                pronounTarget = targetPlayerName;
            }

            // There are two look templates: one addresses the local human as the player looked at,
            // the other names both players.
            if (sourcePlayerIdx != action.PlayerId)
            {
                if (gameController.IsLocalHuman(action.PlayerId))
                {
                    moveDescription = localisation.GetText("move_description_look_localplayer")
                        .Replace("{player1}", sourcePlayerName)
                        .Replace("{localplayer}", pronounTarget);
                }
                else
                {
                    moveDescription = localisation.GetText("move_description_look")
                        .Replace("{player1}", sourcePlayerName)
                        .Replace("{player2}", pronounTarget);
                }
            }
            else
            {
                // A self-target is shown as a plain discard with a single effect entry and no
                // player entries.
                moveDescription = localisation.GetText("move_description_discard")
                    .Replace("{n}", sourcePlayerName);

                return new MoveInfoConfig(
                    showForLocalPlayer: false,
                    instantDiscard: false,
                    description: moveDescription,
                    new MoveInfoEntryConfig[]
                    {
                        new MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.Discard, GetComponent<CardData>(), eEffectResult.None)
                    });
            }

            // instantDiscard is true only when the local human played the card on someone else.
            return new MoveInfoConfig(
                showForLocalPlayer: false,
                instantDiscard: gameController.IsLocalHuman(sourcePlayerIdx),
                description: moveDescription,
                new MoveInfoEntryConfig[]
                {
                    new MoveInfoPlayerEntryConfig(sourcePlayerIdx, action.PlayerId, sourcePlayerIdx, gameState.Config.Players[sourcePlayerIdx], eEffectResult.None, sourcePlayerName),
                    new MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.LookAt, GetComponent<CardData>(), eEffectResult.None),
                    new MoveInfoPlayerEntryConfig(sourcePlayerIdx, action.PlayerId, action.PlayerId, gameState.Config.Players[action.PlayerId], eEffectResult.None, targetPlayerName)
                });
        }
    }
}
