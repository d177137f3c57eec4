/*
 * Decides whether a card-swap play is allowed, queues it, and then trades the two players'
 * remaining cards. CheckCanUse refuses the play in these cases: a bad index, a null player or
 * missing config, a hand holding a Countess, a Handmaid-protected target, or a self-target while
 * another player can still be chosen. Activate turns the choice into a UseCardAction and hands it
 * to the GameController. Apply takes that action, discards this card, swaps the hands, records
 * what each player now knows, informs the AI and animates. GetMoveLayout builds the description
 * and icon layout for the move, and Apply calls it before the discard.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Assets.Game.CoreLogic;
using Game.Data;
using Game.Localisation;
using Game.UI;
using Game.UI.Events;
using LoveLetter.Scenes;
using UnityEngine;

namespace Game.CoreLogic.Cards
{
    public class King : CardBehaviour
    {
        NLogger _logger;
        /// <summary>
        /// Created on first read and cached in _logger, so the log manager is asked only once per
        /// instance.
        /// </summary>
        NLogger logger
        {
            get { return (_logger = _logger ?? NLogManager.Instance.GetLogger(this)); }
        }

        protected override CanUseResult CheckCanUse(LLLocalisationService localisation, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState)
        {
            var result = new CanUseResult();

            // The four checks from here guard every later index into Players and Config.Players.
            // Each failure logs and returns the generic wait reason instead of throwing.
            if (sourcePlayerIdx >= gameState.Players.Length || sourcePlayerIdx < 0)
            {
                logger.Error($"Source player was bad: was" + sourcePlayerIdx + "in a " + gameState.Players.Length + " player game");
                result.canUse = false;
                result.reason = localisation.GetText("use_result_reason_wait");
                return result;
            }

            if (targetPlayerIdx >= gameState.Players.Length || targetPlayerIdx < 0)
            {
                logger.Error($"Target player was bad: was" + targetPlayerIdx + "in a " + gameState.Players.Length + " player game");
                result.canUse = false;
                result.reason = localisation.GetText("use_result_reason_wait");
                return result;
            }

            // Checked before any player member is read, since the Count lambdas further down
            // dereference every entry.
            if (gameState.Players.Any(p => p == null))
            {
                logger.Error($"GameState has a null player");
                result.canUse = false;
                result.reason = localisation.GetText("use_result_reason_wait");
                return result;
            }

            if (targetPlayerIdx >= gameState.Config.Players.Length)
            {
                logger.Error($"Target player was missing from config: idx was" + targetPlayerIdx + "in a " + gameState.Players.Length + " player game with " + gameState.Config.Players.Length + " player configs");
                result.canUse = false;
                result.reason = localisation.GetText("use_result_reason_wait");
                return result;
            }

            var sourcePlayer = gameState.Players[sourcePlayerIdx];

            // A Countess anywhere in the hand blocks this card for any target, with a reason
            // asking for the Countess to be played.
            if (sourcePlayer.Hand.Any(c => c != null && c.Data.Type == CardData.eType.Countess))
            {
                result.canUse = false;
                result.reason = localisation.GetText("use_result_reason_countess_use_required");
                return result;
            }

            var targetPlayer = gameState.Players[targetPlayerIdx];

            // You can't target a player protected by a handmaid
            if (targetPlayer.Handmaid)
            {
                var targetPlayerName = gameState.Config.Players[targetPlayerIdx].playerName;
                result.canUse = false;
                result.reason = localisation.GetText("use_result_reason_protected").Replace("{n}", targetPlayerName);
                return result;
            }

            // Self-targeting passes only when no other player is a legal target. With 4 players, 2
            // out of round and 1 protected, 2 + 1 equals 4 - 1, so the card may be played on
            // oneself. With only 1 out the sums are 2 against 3, and the play is refused.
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
            // The action id is the current count of recorded game actions. The hand is disabled
            // only when the controller accepts the action; otherwise card selection is reset so
            // the player can choose again.
            var action = new UseCardAction(gameState.GameActions.Count, card.CardId, targetPlayerIdx);
            if (gameController.CanQueueAction(action))
            {
                ui.DisablePlayerHand();
                gameController.EnqueueAction(action);
            }
            else
            {
                ui.ResetCardStates();
            }

            yield return null;
        }

        public override IEnumerator Apply(LLLocalisationService localisation, Card card, int sourcePlayerIdx, UseCardAction action, GameState gameState, UIDelegate ui, GameController gameController)
        {
            var targetPlayerIdx = action.PlayerId;
            var sourcePlayer = gameState.Players[sourcePlayerIdx];
            var targetPlayer = gameState.Players[targetPlayerIdx];

            // The layout is built while this card is still in the source's hand, before Discard
            // changes it.
            var discardInfo = GetMoveLayout(localisation, sourcePlayerIdx, action, gameState, gameController);
            sourcePlayer.Discard(card.CardId);
            yield return ui.DiscardCard(gameState.Round.CurrentPlayer, card.CardId, discardInfo, false);

            // Nothing happens if these players are the same
            if (sourcePlayer == targetPlayer)
            {
                // A self-target only discards this card, with no swap, knowledge update, AI notice
                // or event.
                yield break;
            }

            // Both remaining cards are read after the discard, so the source's is the card that
            // was held alongside this one.
            var targetCard = targetPlayer.GetRemainingCard();
            var sourceCard = sourcePlayer.GetRemainingCard();

            // Swap players cards
            sourcePlayer.ReplaceCard(sourceCard, targetCard);
            // ReplaceCard runs on both players with mirrored arguments, so each hand ends up
            // holding the other's former card.
            targetPlayer.ReplaceCard(targetCard, sourceCard);

            // Update known cards
            sourcePlayer.KnownCardsAndOwners.Add(sourceCard, targetPlayerIdx);
            // Each player records the card they gave away as now held by the other player, keyed
            // by card with the new owner's index.
            targetPlayer.KnownCardsAndOwners.Add(targetCard, sourcePlayerIdx);

            // Let the AI know
            AI.InformOthersOfMove(gameState, card, sourcePlayer, targetPlayer, eEffectResult.Succeeded, targetCard, sourceCard);

            // A short pause comes before the swap animation. The KingUsedEvent that follows
            // carries the score of the card the source received.
            yield return new WaitForSeconds(0.4f);
            yield return ui.SwapCards(sourcePlayerIdx, sourceCard, targetPlayerIdx, targetCard);
            yield return GameEventController.TriggerEvent(new KingUsedEvent(sourcePlayerIdx, action.PlayerId, targetCard.Data.Score));
        }

        public override MoveInfoConfig GetMoveLayout(LLLocalisationService localisation, int sourcePlayerIdx, UseCardAction action, GameState gameState, GameController gameController)
        {
            var moveDescription = string.Empty;
            var sourcePlayerName = string.Empty;
            var targetPlayerName = string.Empty;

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
            }
            else
            {
                targetPlayerName = gameState.Config.Players[action.PlayerId].playerName;
            }

            moveDescription = localisation.GetText("move_description_trade")
                .Replace("{player1}", sourcePlayerName)
                .Replace("{player2}", targetPlayerName);

            if (sourcePlayerIdx == action.PlayerId)
            {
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

            return new MoveInfoConfig(
                showForLocalPlayer: false,
                instantDiscard: gameController.IsLocalHuman(sourcePlayerIdx),
                description: moveDescription,
                new MoveInfoEntryConfig[]
                {
                    new MoveInfoPlayerEntryConfig(sourcePlayerIdx, action.PlayerId, sourcePlayerIdx, gameState.Config.Players[sourcePlayerIdx], eEffectResult.None, sourcePlayerName),
                    new MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.Swap, GetComponent<CardData>(), eEffectResult.None),
                    new MoveInfoPlayerEntryConfig(sourcePlayerIdx, action.PlayerId, action.PlayerId, gameState.Config.Players[action.PlayerId], eEffectResult.None, targetPlayerName)
                });
        }
    }
}
