/*
 * Makes a target player discard their remaining card and, if they are still in the round, draw a
 * replacement. CheckCanUse validates indices, config and a non-empty hand. It then refuses the
 * play while a Countess is held, against a Handmaid-protected target, or on oneself while holding
 * the Princess unless no one else can be chosen. Activate queues the UseCardAction through the
 * GameController. Apply discards this card, forces the target's discard, informs the AI, raises
 * PrinceUsedEvent and deals a new card. Apply calls GetMoveLayout twice, and the
 * _targetCardDiscard field tells it whether it is describing this card's play or the target's
 * forced discard.
 */
using System;
using System.Collections;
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
    public class Prince : CardBehaviour
    {
        NLogger _logger;
        /// <summary>
        /// Built lazily on first use and cached in _logger.
        /// </summary>
        NLogger logger
        {
            get { return (_logger = _logger ?? NLogManager.Instance.GetLogger(this)); }
        }

        /// <summary>
        /// Switches GetMoveLayout between describing this card's play (false) and the target's
        /// forced discard (true). Apply sets it true just before its second call, and GetMoveLayout
        /// clears it during that call, so any later call gets the play layout again.
        /// </summary>
        private bool _targetCardDiscard;

        protected override CanUseResult CheckCanUse(LLLocalisationService localisation, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState)
        {
            var result = new CanUseResult();

            // Each failed check logs and returns the generic wait reason. Together these guards
            // cover every later index into Players and Config.Players.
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
            // Can we play Prince now?
            if (sourcePlayer.Hand.Length == 0)
            {
                // An empty hand means there is nothing to play from yet, so the wait reason is
                // returned.
                result.canUse = false;
                result.reason = localisation.GetText("use_result_reason_wait");
                return result;
            }

            // Holding a Countess blocks this card for any target, with a reason asking for the
            // Countess to be used.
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

            // A self-target discards one's own remaining card. If the hand holds the Princess,
            // this is allowed only when every other player is out or protected; for example, 4
            // players with 2 out and 1 protected gives 3 = 3. Without a Princess in hand,
            // self-targeting passes here.
            if (targetPlayerIdx == sourcePlayerIdx)
            {
                if (sourcePlayer.Hand.Any(c => c != null && c.Data.Type == CardData.eType.Princess))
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
            }
            result.canUse = true;
            return result;
        }

        public override IEnumerator Activate(Card card, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState, UIDelegate ui, GameController gameController)
        {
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
            // Reset first so the first layout built below describes this card's play even if an
            // earlier run left the flag set.
            _targetCardDiscard = false;
            var sourcePlayer = gameState.Players[sourcePlayerIdx];

            // Built before any discard, so its remaining-card check reads the target's hand as it
            // stood when the move was chosen.
            var discardInfo = GetMoveLayout(localisation, sourcePlayerIdx, action, gameState, gameController);
            sourcePlayer.Discard(card.CardId);
            // This card's discard animation passes false as the last argument, while the target's
            // forced discard further down passes true.
            yield return ui.DiscardCard(gameState.Round.CurrentPlayer, card.CardId, discardInfo, false);

            var targetPlayerIdx = action.PlayerId;
            var targetPlayer = gameState.Players[targetPlayerIdx];

            // With a self-target this is the card the source kept, read after this card was
            // discarded.
            var targetCard = targetPlayer.GetRemainingCard();

            targetPlayer.Discard(targetCard.CardId);

            // Setting the flag makes the next GetMoveLayout call return the forced-discard layout;
            // that call resets the flag itself.
            _targetCardDiscard = true;
            var targetDiscardInfo = GetMoveLayout(localisation, sourcePlayerIdx, action, gameState, gameController);
            yield return ui.DiscardCard(targetPlayerIdx, targetCard.CardId, targetDiscardInfo, true);

            // Let the AI know.
            AI.InformOthersOfMove(gameState, card, sourcePlayer, targetPlayer, eEffectResult.Succeeded, targetCard, null);

            // The event carries the score of the card the target was made to discard.
            yield return GameEventController.TriggerEvent(new PrinceUsedEvent(sourcePlayerIdx, action.PlayerId, targetCard.Data.Score));
            // Checked after the forced discard, so a target that is out of round at this point
            // receives no replacement card.
            if (!targetPlayer.OutOfRound)
            {
                yield return gameController.DealCard(targetPlayer, targetPlayerIdx, true);
            }
        }

        public override MoveInfoConfig GetMoveLayout(LLLocalisationService localisation, int sourcePlayerIdx, UseCardAction action, GameState gameState, GameController gameController)
        {
            var moveDescription = string.Empty;
            var sourcePlayerName = string.Empty;
            var targetPlayerName = string.Empty;
            var sourcePlayerPronoun = string.Empty;
            var targetPlayerPronoun = string.Empty;

            // This branch describes the play itself, with names and possessive pronouns for both
            // players. The local human gets the localised you and your texts, others get their
            // configured name and the localised their.
            if (!_targetCardDiscard)
            {
                if (gameController.IsLocalHuman(sourcePlayerIdx))
                {
                    sourcePlayerName = localisation.GetText("name_you");
                    sourcePlayerPronoun = localisation.GetText("pronoun_your");
                }
                else
                {
                    sourcePlayerName = gameState.Config.Players[sourcePlayerIdx].playerName;
                    sourcePlayerPronoun = localisation.GetText("pronoun_their");
                }

                if (gameController.IsLocalHuman(action.PlayerId))
                {
                    targetPlayerName = localisation.GetText("name_you");
                    targetPlayerPronoun = localisation.GetText("pronoun_your");
                }
                else
                {
                    targetPlayerName = gameState.Config.Players[action.PlayerId].playerName;
                    targetPlayerPronoun = localisation.GetText("pronoun_their");
                }

                if (sourcePlayerIdx != action.PlayerId)
                {
                    moveDescription = localisation.GetText("move_description_prince_otherplayer")
                        .Replace("{player1}", sourcePlayerName)
                        .Replace("{player2}", targetPlayerName)
                        .Replace("{pronoun}", targetPlayerPronoun);
                }
                else
                {
                    moveDescription = localisation.GetText("move_description_prince_self")
                        .Replace("{player1}", sourcePlayerName)
                        .Replace("{pronoun}", sourcePlayerPronoun);
                }

                // If the target's remaining card is the Princess, the target player entry carries
                // OutOfRound so the layout shows them leaving the round.
                if (gameState.Players[action.PlayerId].GetRemainingCard().Data.Type == CardData.eType.Princess)
                {
                    return new MoveInfoConfig(
                        showForLocalPlayer: false,
                        instantDiscard: gameController.IsLocalHuman(sourcePlayerIdx) && sourcePlayerIdx != action.PlayerId,
                        description: moveDescription,
                        new MoveInfoEntryConfig[]
                        {
                            new MoveInfoPlayerEntryConfig(sourcePlayerIdx, action.PlayerId, sourcePlayerIdx, gameState.Config.Players[sourcePlayerIdx], eEffectResult.None, sourcePlayerName),
                            new MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.Discard, GetComponent<CardData>(), eEffectResult.None),
                            new MoveInfoPlayerEntryConfig(sourcePlayerIdx, action.PlayerId, action.PlayerId, gameState.Config.Players[action.PlayerId], eEffectResult.OutOfRound, targetPlayerName)
                        });
                }

                // instantDiscard is true only when the local human played this card on another
                // player, and all three layouts here use that same rule.
                return new MoveInfoConfig(
                    showForLocalPlayer: false,
                    instantDiscard: gameController.IsLocalHuman(sourcePlayerIdx) && sourcePlayerIdx != action.PlayerId,
                    description: moveDescription,
                    new MoveInfoEntryConfig[]
                    {
                        new MoveInfoPlayerEntryConfig(sourcePlayerIdx, action.PlayerId, sourcePlayerIdx, gameState.Config.Players[sourcePlayerIdx], eEffectResult.None, sourcePlayerName),
                        new MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.Discard, GetComponent<CardData>(), eEffectResult.None),
                        new MoveInfoPlayerEntryConfig(sourcePlayerIdx, action.PlayerId, action.PlayerId, gameState.Config.Players[action.PlayerId], eEffectResult.None, targetPlayerName)
                    });
            }
            else
            {
                // Clearing the flag here makes the forced-discard layout a one-shot; the next call
                // reverts to the play layout.
                _targetCardDiscard = false;
                if (gameController.IsLocalHuman(action.PlayerId))
                {
                    targetPlayerName = localisation.GetText("name_you");
                }
                else
                {
                    targetPlayerName = gameState.Config.Players[action.PlayerId].playerName;
                }

                // Only the target is named, since this layout describes their hand being
                // discarded.
                moveDescription = localisation.GetText("move_description_prince_handdiscard")
                    .Replace("{player}", targetPlayerName);

                return new MoveInfoConfig(
                    showForLocalPlayer: false,
                    instantDiscard: gameController.IsLocalHuman(sourcePlayerIdx) && sourcePlayerIdx != action.PlayerId,
                    description: moveDescription,
                    new MoveInfoEntryConfig[]
                    {
                        new MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.Discard, GetComponent<CardData>(), eEffectResult.None),
                    });

            }
        }
    }
}
