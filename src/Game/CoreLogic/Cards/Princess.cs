/*
 * Handles a card that CheckCanUse approves in only one case: a self-target while the hand also
 * holds a Prince and no other player can be targeted. Activate queues the UseCardAction through
 * the GameController. Apply discards the card, shows the discard and tells the AI the source is
 * out of the round. GetMoveLayout has a single path that builds one discard entry naming the
 * source.
 */
using System;
using System.Collections;
using Assets.Game.CoreLogic;
using Game.Localisation;
using UnityEngine;
using Game.UI;
using System.Linq;
using AiUnity.NLog.Core;
using LoveLetter.Scenes;
using Game.Data;

namespace Game.CoreLogic.Cards
{
    public class Princess : CardBehaviour
    {
        NLogger _logger;
        /// <summary>
        /// Created on first use and cached in _logger.
        /// </summary>
        NLogger logger
        {
            get { return (_logger = _logger ?? NLogManager.Instance.GetLogger(this)); }
        }

        protected override CanUseResult CheckCanUse(LLLocalisationService localisation, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState)
        {
            var result = new CanUseResult();

            // The index, null-player and config checks log and return the generic wait reason
            // before any player is read.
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

            // The only approving case is a self-target with a Prince also in hand, where
            // out-of-round plus protected players equal all but one. For example, 3 players with 1
            // out and 1 protected gives 2 = 2. This is the same count under which Prince allows
            // targeting oneself while holding this card.
            if (targetPlayerIdx == sourcePlayerIdx)
            {
                if (sourcePlayer.Hand.Any(c => c != null && c.Data.Type == CardData.eType.Prince))
                {
                    var outOfRoundPlayers = gameState.Players.Count(p => p.OutOfRound);
                    var protectedPlayers = gameState.Players.Count(p => p.Handmaid);
                    if (outOfRoundPlayers + protectedPlayers == gameState.Players.Count() - 1)
                    {
                        result.canUse = true;
                        return result;
                    }
                }
            }
            // Every other case, including any target other than oneself, falls through to this
            // refusal.
            result.canUse = false;
            result.reason = localisation.GetText("use_result_reason_other_card_available");

            return result;
        }

        public override IEnumerator Activate(Card card, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState, UIDelegate ui, GameController gameController)
        {
            var action = new UseCardAction(gameState.GameActions.Count, card.CardId, targetPlayerIdx);
            if (gameController.CanQueueAction(action))
            {
                // The hand is disabled only once the controller accepts the action; a rejected one
                // just resets card selection.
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
            var sourcePlayer = gameState.Players[sourcePlayerIdx];
            // The layout reads only the source's name, so building it before the discard does not
            // depend on the hand.
            var discardInfo = GetMoveLayout(localisation, sourcePlayerIdx, action, gameState, gameController);
            sourcePlayer.Discard(card.CardId);
            // Nothing in this method sets an out-of-round flag on the source. The AI is told
            // eEffectResult.OutOfRound, with no target and no cards.
            yield return ui.DiscardCard(gameState.Round.CurrentPlayer, card.CardId, discardInfo, false);

            // Let the AI know
            AI.InformOthersOfMove(gameState, card, sourcePlayer, null, eEffectResult.OutOfRound, null, null);
        }

        public override MoveInfoConfig GetMoveLayout(LLLocalisationService localisation, int sourcePlayerIdx, UseCardAction action, GameState gameState, GameController gameController)
        {
            var sourcePlayerName = string.Empty;

            // The local human is shown the localised name_you text, and other players their
            // configured name.
            if (gameController.IsLocalHuman(sourcePlayerIdx))
            {
                sourcePlayerName = localisation.GetText("name_you");
            }
            else
            {
                sourcePlayerName = gameState.Config.Players[sourcePlayerIdx].playerName;
            }

            var moveDescription = localisation.GetText("move_description_discard_princess")
                .Replace("{n}", sourcePlayerName);

            // instantDiscard is false, and only one Discard effect entry is shown, unlike the
            // three-entry layouts used when the other cards target someone else.
            return new MoveInfoConfig(
                showForLocalPlayer: false,
                instantDiscard: false,
                description: moveDescription,
                new MoveInfoEntryConfig[]
                {
                    new MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.Discard, GetComponent<CardData>(), eEffectResult.None)
                });

        }
    }
}
