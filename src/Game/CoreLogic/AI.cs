/*
 * Runs the computer players' turns and keeps track of what each one knows. EnqueueAIMove is a
 * Unity coroutine: it draws random card and target choices and rejects weak ones with rules that
 * switch off as the attempt count grows. It then enqueues the first action the game controller
 * accepts. The rules read two maps on each player: seen cards mapped to an owner index, and player
 * indexes mapped to card types that player is known not to hold. The InformOthersOfMove overloads
 * update both maps after each move. The taunt helpers post UseTaunt messages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Game.CoreLogic;
using AiUnity.Common.Patterns;
using Game.CoreLogic.Cards;
using Game.Data;
using Game.Localisation;
using Game.UI;
using Shared.Scripts;
using UnityEngine;
using AiUnity.NLog.Core;

namespace Game.CoreLogic
{
    // ReSharper disable once InconsistentNaming
    internal class AI
    {
        /// <summary>
        /// These are taunt ids passed to UseTaunt, one array per situation. Each helper picks a
        /// random entry using the player's own Rand.
        /// </summary>
        private readonly static int[] _tauntForeknowledge = { 5, 6 };
        private readonly static int[] _tauntWhenLost = { 0, 1, 2, 3, 4 };
        private readonly static int[] _tauntOnReplaceHuman = { 8 };
        private static NLogger _logger;
        /// <summary>
        /// The logger is created on first access and cached in _logger.
        /// </summary>
        private static NLogger logger => _logger ?? (_logger = NLogManager.Instance.GetLogger("AI"));

        public static void TauntOnDefeated(Player player, int playerIdx, UIDelegate uiDelegate)
        {
            var tauntIdx = player.Rand.Range(0, _tauntWhenLost.Length);
            uiDelegate.HandleMessage(new UseTaunt(_tauntWhenLost[tauntIdx], playerIdx));
        }
        

        /// <summary>
        /// Unlike the other two helpers, this one sends the message up from the given HUD object
        /// rather than through a UIDelegate.
        /// </summary>
        public static void TauntOnReplaceHuman(Player player, int playerIdx, GameObject PlayerHUD)
        {
            var tauntIdx = player.Rand.Range(0, _tauntOnReplaceHuman.Length);
            GameMessage.SendMsgUp(PlayerHUD, new UseTaunt(_tauntOnReplaceHuman[tauntIdx], playerIdx));
        }

        public static void TauntForeknowledge(Player player, int playerIdx, UIDelegate uiDelegate)
        {
            var tauntIdx = player.Rand.Range(0, _tauntForeknowledge.Length);
            uiDelegate.HandleMessage(new UseTaunt(_tauntForeknowledge[tauntIdx], playerIdx));
        }

        /// <summary>
        /// Each pass of the loop is one attempt. Every continue still runs tries++, so the
        /// thresholds 70, 75, 80, 90 and 100 switch off single vetoes one by one. From attempt 100
        /// on, only CanUse and CanQueueAction can reject a choice. The only exit is the break after
        /// a successful enqueue. Pauses are yielded as WaitForSeconds, so this must run as a
        /// coroutine.
        /// </summary>
        public static IEnumerator EnqueueAIMove(int playerIdx, GameState gameState, GameController gameController, LLLocalisationService localisation, UIDelegate uiDelegate, CardRepository cardRepository, bool skipDelay)
        {
            // This is set once a taunt has waited a second. Later attempts then skip taunting, and
            // the final random delay is skipped too.
            var tauntDelay = false;
            var aiPlayer = gameState.Players[playerIdx];
            var rand = gameState.Players[playerIdx].Rand;
            // This is a deferred LINQ query, so each Count() or First() scans KnownCardsAndOwners
            // again. It picks known Princess cards whose owner is another player with a
            // non-negative index who is not marked Handmaid.
            var knownOthersPrincesses = aiPlayer.KnownCardsAndOwners.Where(kvp => kvp.Key.Data.Type == CardData.eType.Princess && kvp.Value > -1 && kvp.Value != playerIdx && !gameState.Players[kvp.Value].Handmaid);
            for (var tries = 0; ; tries++)
            {
                // The target can be any seat, including the AI itself; the checks below filter out
                // unsuitable choices.
                var targetPlayerIdx = rand.Next() % gameState.Players.Length;
                // Picks hand slot 0 or 1. An empty slot gives null, which the next line rejects.
                var card = aiPlayer.Hand[rand.Next() % 2];
                var targetPlayer = gameState.Players[targetPlayerIdx];

                if (targetPlayer.OutOfRound || card == null || !card.Data.Behaviour.CanUse(localisation, playerIdx, targetPlayerIdx, gameState).canUse) continue;

                UseCardAction action;
                // Tutorial AIs skip every heuristic and use a random guess value against other
                // players.
                if (aiPlayer.aiDifficulty == GameConfig.AIDifficulty.Tutorial)
                {
                    action = new UseCardAction(gameState.GameActions.Count, card.CardId, targetPlayerIdx)
                    {
                        GuardTargetCard = targetPlayerIdx == playerIdx ? 0 : rand.Range(2, 9)
                    };
                }
                else
                {
                    var suspected = 0;
                    var switchedCard = false;
                    // For the first 90 attempts, when an opponent's Princess is known, a sampled
                    // card other than Guard, Prince or King is swapped for the first of those
                    // three in hand. The cases below aim those three at the Princess holder.
                    if (knownOthersPrincesses.Count() > 0 && card.Data.Type != CardData.eType.Guard && card.Data.Type != CardData.eType.Prince && card.Data.Type != CardData.eType.King && tries < 90)
                    {
                        if (aiPlayer.Hand.Any(c => c.Data.Type == CardData.eType.Guard || c.Data.Type == CardData.eType.Prince || c.Data.Type == CardData.eType.King))
                        {
                            card = aiPlayer.Hand.First(c => c.Data.Type == CardData.eType.Guard || c.Data.Type == CardData.eType.Prince || c.Data.Type == CardData.eType.King);
                            switchedCard = true;
                        }
                    }

                    // Near the end of the deck (remaining cards no more than the player count),
                    // the AI refuses for 70 attempts to play the higher-scoring of its two cards.
                    // Example: holding scores 3 and 7 with the 7 sampled, 3 < 7, so it retries
                    // until it draws the 3.
                    if (!switchedCard && gameState.Deck.Remaining <= gameState.Players.Count() && aiPlayer.Hand.First(c => c.CardId != card.CardId).Data.Score < card.Data.Score && tries < 70)
                    {
                        continue;
                    }

                    switch (card.Data.Type)
                    {
                        case CardData.eType.Guard:
                            // The guess is chosen in this order: a known opponent Princess, then a
                            // known non-Guard card of the sampled target, then a weighted random
                            // type.
                            if (knownOthersPrincesses.Count() > 0)
                            {
                                targetPlayerIdx = knownOthersPrincesses.First().Value;
                                suspected = (int)CardData.eType.Princess;
                                if (!card.Data.Behaviour.CanUse(localisation, playerIdx, targetPlayerIdx, gameState).canUse)
                                {
                                    continue;
                                }

                                // In network games only, taunt once and then yield one second
                                // before finishing this attempt.
                                if (gameState.Config.GameType == GameConfig.eGameType.Network && !tauntDelay)
                                {
                                    tauntDelay = true;
                                    TauntForeknowledge(aiPlayer, playerIdx, uiDelegate);
                                    yield return new WaitForSeconds(1f);
                                }
                            }
                            else if (TargetPlayerHasCardPlayerKnowsThatIsntGuard(aiPlayer, targetPlayerIdx))
                            {
                                // Uses the first matching known card in the dictionary's
                                // enumeration order.
                                suspected = (int)GetKnownNonGuardCards(aiPlayer, targetPlayerIdx).ToList()[0].Key.Data.Type;

                                if (gameState.Config.GameType == GameConfig.eGameType.Network && !tauntDelay)
                                {
                                    tauntDelay = true;
                                    TauntForeknowledge(aiPlayer, playerIdx, uiDelegate);
                                    yield return new WaitForSeconds(1f);
                                }
                            }
                            else
                            {
                                // Each candidate type is added once per copy that could still be
                                // in play, so likelier types are drawn more often.
                                var options = new List<int>();

                                // Starts at enum value 1 or the target's MinimumSuspectedCard,
                                // whichever is higher, and runs up to Princess. InformBaron sets
                                // that minimum on the player object itself, so every AI reads the
                                // same bound.
                                for (var suspectedBase = (CardData.eType) Math.Max(1, targetPlayer.MinimumSuspectedCard); suspectedBase <= CardData.eType.Princess; ++suspectedBase)
                                {
                                    // Types this AI knows the target lacks get no entries.
                                    if (aiPlayer.KnownPlayersUnheldCards.ContainsKey(targetPlayerIdx) && aiPlayer.KnownPlayersUnheldCards[targetPlayerIdx].Any(c => c == suspectedBase)) continue;

                                    var total = cardRepository.GetCardForType(suspectedBase).DeckCount;
                                    var outOfPlayCount = CountOutOfPlayCardsOfType(aiPlayer, suspectedBase);

                                    // Example: a type with DeckCount 2 and one copy seen with a
                                    // negative owner value adds 1 entry. A zero or negative result
                                    // adds none.
                                    var totalPossible = total - outOfPlayCount;

                                    for (var i = 0; i < totalPossible; ++i)
                                    {
                                        options.Add((int)suspectedBase);
                                    }
                                }

                                if (options.Count > 0)
                                {
                                    suspected = options[rand.Range(0, options.Count)];
                                }
                                else
                                {
                                    // No type remains possible, so the guess falls back to
                                    // Princess.
                                    suspected = (int)CardData.eType.Princess;
                                }
                            }
                            break;
                        case CardData.eType.Priest:
                            break;
                        case CardData.eType.Baron:
                            {
                                // This is the type of the card the AI would keep after playing the
                                // Baron.
                                var otherCardInHand = aiPlayer.Hand.First(c => c.CardId != card.CardId).Data.Type;

                                // For the first 80 attempts, the Baron is not played while the
                                // kept card's type is Priest or lower.
                                if (otherCardInHand <= CardData.eType.Priest && tries < 80)
                                {
                                    continue;
                                }
                                if (tries < 80)
                                {
                                    // If every card known to be held by the target has a higher
                                    // type than the kept card, this attempt is rejected.
                                    var knownOthers = aiPlayer.KnownCardsAndOwners.Where(kvp => kvp.Value == targetPlayerIdx);
                                    if (knownOthers.Count() > 0 && knownOthers.All(kvp => kvp.Key.Data.Type > otherCardInHand))
                                    {
                                        continue;
                                    }
                                }
                                break;
                            }
                        case CardData.eType.Handmaid:
                            break;
                        case CardData.eType.Prince:
                            // Before attempt 90, a Prince goes to a known Princess holder. If no
                            // such holder is known, the Prince is not aimed at the AI itself.
                            if (tries < 90)
                            {
                                if (knownOthersPrincesses.Count() > 0)
                                {
                                    targetPlayerIdx = knownOthersPrincesses.First().Value;
                                    if (!card.Data.Behaviour.CanUse(localisation, playerIdx, targetPlayerIdx, gameState).canUse)
                                    {
                                        continue;
                                    }

                                    if (gameState.Config.GameType == GameConfig.eGameType.Network && !tauntDelay)
                                    {
                                        tauntDelay = true;
                                        TauntForeknowledge(aiPlayer, playerIdx, uiDelegate);
                                        yield return new WaitForSeconds(1f);
                                    }
                                }
                                else if (targetPlayerIdx == playerIdx)
                                {
                                    continue;
                                }
                            }
                            break;
                        case CardData.eType.King:
                            {
                                var otherCard = aiPlayer.Hand.First(c => c.CardId != card.CardId);
                                // For the first 75 attempts, the King is not played while the
                                // other card in hand is a Guard.
                                if (otherCard.Data.Type == CardData.eType.Guard && tries < 75)
                                {
                                    continue;
                                }
                                if (knownOthersPrincesses.Count() > 0 && tries < 90)
                                {
                                    targetPlayerIdx = knownOthersPrincesses.First().Value;
                                    if (!card.Data.Behaviour.CanUse(localisation, playerIdx, targetPlayerIdx, gameState).canUse)
                                    {
                                        continue;
                                    }
                                    // Unlike the Guard and Prince taunts, this one also requires
                                    // exactly two players.
                                    if (gameState.Config.GameType == GameConfig.eGameType.Network && !tauntDelay && gameState.Players.Length == 2)
                                    {
                                        tauntDelay = true;
                                        TauntForeknowledge(aiPlayer, playerIdx, uiDelegate);
                                        yield return new WaitForSeconds(1f);
                                    }
                                }
                            }
                            break;
                        case CardData.eType.Countess:
                            // The Countess is played only once attempts reach 100.
                            if (tries < 100)
                            {
                                continue;
                            }
                            break;
                        default:
                            break;
                    }

                    // GuardTargetCard holds the guessed type plus one, or 0 for a self-target; the
                    // int overload of InformOthersOfMove subtracts the one again. Cards other than
                    // Guard leave suspected at 0, so they send 1 against another player.
                    action = new UseCardAction(gameState.GameActions.Count, card.CardId, targetPlayerIdx)
                    {
                        GuardTargetCard = targetPlayerIdx == playerIdx ? 0 : suspected + 1
                    };
                }
                // If the controller refuses the action, the loop samples again.
                if (gameController.CanQueueAction(action))
                {
                    // Pauses 0.4 to 1 second using Unity's global Random. The pause is skipped
                    // when a taunt already waited or skipDelay is set.
                    if (!tauntDelay && !skipDelay)
                    {
                        yield return new WaitForSeconds(UnityEngine.Random.Range(.4f, 1f));
                    }
                    gameController.EnqueueAction(action);
                    break;
                }
            }
        }

        private static bool TargetPlayerHasCardPlayerKnowsThatIsntGuard(Player player, int targetPlayerIdx)
        {
            // True when at least one card known to be owned by the target is not a Guard.
            return player.KnownCardsAndOwners.ContainsValue(targetPlayerIdx) && GetKnownNonGuardCards(player, targetPlayerIdx).Any();
        }

        private static IEnumerable<KeyValuePair<Card, int>> GetKnownNonGuardCards(Player player, int targetPlayerIdx)
        {
            return player.KnownCardsAndOwners.Where(kvp => kvp.Value == targetPlayerIdx && kvp.Key.Data.Type != CardData.eType.Guard);
        }

        /// <summary>
        /// Counts seen cards of this type whose owner value is negative.
        /// </summary>
        private static int CountOutOfPlayCardsOfType(Player player, CardData.eType type)
        {
            return player.KnownCardsAndOwners.Count(kvp => kvp.Key.Data.Type == type && kvp.Value < 0);
        }

        // The AI will inform the other AIs if they no longer have that card
        // This can happen if the AI failed to reveal the card when using a card such as
        // BARON, GUARD, and KING

        public static void InformOthersOfMove(GameState gameState, Card card, Player source, Player target, eEffectResult result, int guardTargetCard)
        {
            // The mover's old unheld facts are cleared before new ones are recorded.
            PreInform(gameState, source);

            // Restores the guessed type from the plus-one encoding. This overload always goes to
            // InformGuard and passes null for both cards.
            InformGuard(gameState, card, source, target, result, null, null, (CardData.eType)(guardTargetCard - 1));
        }

        /// <summary>
        /// Dispatches on the played card's type; Priest, Handmaid, Countess and Princess record
        /// nothing. The Guard branch takes the guessed type from targetCard, so targetCard must be
        /// supplied there.
        /// </summary>
        public static void InformOthersOfMove(GameState gameState, Card card, Player source, Player target, eEffectResult result, Card targetCard = null, Card sourceCard = null)
        {
            PreInform(gameState, source);

            switch (card.Data.Type)
            {
                case CardData.eType.Guard:
                    InformGuard(gameState, card, source, target, result, targetCard, sourceCard, targetCard.Data.Type);
                    break;
                case CardData.eType.Priest:
                    break;
                case CardData.eType.Baron:
                    InformBaron(gameState, card, source, target, result, targetCard, sourceCard);
                    break;
                case CardData.eType.Handmaid:
                    break;
                case CardData.eType.Prince:
                    // This runs whatever the result: the mover would have been forced to play a
                    // held Countess instead of the Prince, so playing the Prince shows it held no
                    // Countess. A Prince on itself swaps that hand for a new card, which may be one.
                    if (source != target)
                        AddKnownUnheld(gameState, source, CardData.eType.Countess);
                    break;
                case CardData.eType.King:
                    InformKing(gameState, card, source, target, result, targetCard, sourceCard);
                    break;
                case CardData.eType.Countess:
                    break;
                case CardData.eType.Princess:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Every other player forgets what the mover was known not to hold, because the mover has
        /// just played from that hand.
        /// </summary>
        private static void PreInform(GameState gameState, Player source)
        {
            var others = gameState.Players.Where(p => p != source);
            var sourceIdx = Array.IndexOf(gameState.Players, source);

            foreach (var other in others)
            {
                if (other.KnownPlayersUnheldCards.ContainsKey(sourceIdx))
                {
                    other.KnownPlayersUnheldCards.Remove(sourceIdx);
                }
            }
        }

        private static void InformBaron(GameState gameState, Card card, Player source, Player target, eEffectResult result, Card targetCard,
            Card sourceCard)
        {
            Player owner;
            Card known, inferred;
            // On Succeeded the source is the owner, sourceCard the known card and targetCard the
            // inferred one; OutOfRound swaps these roles. Any other result records nothing.
            switch (result)
            {
                case eEffectResult.Succeeded:
                    owner = source;
                    inferred = targetCard;
                    known = sourceCard;
                    break;
                case eEffectResult.OutOfRound:
                    owner = target;
                    inferred = sourceCard;
                    known = targetCard;
                    break;
                default:
                    return;
            }

            // When the inferred card is a Countess, players outside the comparison record the
            // known card as the owner's. Remove comes first so Add cannot hit a duplicate key.
            if (inferred.Data.Type == CardData.eType.Countess)
            {
                var others = gameState.Players.Where(p => p != source && p != target);

                foreach (var other in others)
                {
                    other.KnownCardsAndOwners.Remove(known);
                    other.KnownCardsAndOwners.Add(known, Array.IndexOf(gameState.Players, owner));
                }
            }
            else
            {
                // Otherwise the owner's minimum is set one type above the inferred card: an
                // inferred type value of 3 gives 4. EnqueueAIMove's Guard guess uses this as its
                // lower bound.
                owner.MinimumSuspectedCard = (int) inferred.Data.Type + 1;
            }
        }

        private static void InformGuard(GameState gameState, Card card, Player source, Player target, eEffectResult result, Card targetCard,
            Card sourceCard, CardData.eType guardTargetCard)
        {
            // On a failed guess, every other player records that the target does not hold the
            // guessed type.
            if (result == eEffectResult.Failed)
            {
                AddKnownUnheld(gameState, target, guardTargetCard);
            }
        }

        private static void InformKing(GameState gameState, Card card, Player source, Player target, eEffectResult result, Card targetCard,
            Card sourceCard)
        {
            var others = gameState.Players.Where(p => p != source && p != target);
            var targetIdx = Array.IndexOf(gameState.Players, target);
            var sourceIdx = Array.IndexOf(gameState.Players, source);

            // For each bystander: exchanged cards they had seen switch owners. Unheld lists are
            // swapped between the two seats, or moved when only one seat has a list.
            foreach (var other in others)
            {
                // Only cards this player had already seen are updated.
                if (other.KnownCardsAndOwners.Any(kvp => kvp.Key.CardId == targetCard.CardId))
                {
                    other.KnownCardsAndOwners[targetCard] = sourceIdx;
                }

                if (other.KnownCardsAndOwners.Any(kvp => kvp.Key.CardId == sourceCard.CardId))
                {
                    other.KnownCardsAndOwners[sourceCard] = targetIdx;
                }

                if (other.KnownPlayersUnheldCards.ContainsKey(targetIdx))
                {
                    if (other.KnownPlayersUnheldCards.ContainsKey(sourceIdx))
                    {
                        var tmp = other.KnownPlayersUnheldCards[sourceIdx];
                        other.KnownPlayersUnheldCards[sourceIdx] = other.KnownPlayersUnheldCards[targetIdx];
                        other.KnownPlayersUnheldCards[targetIdx] = tmp;
                    }
                    else
                    {
                        other.KnownPlayersUnheldCards.Add(sourceIdx, other.KnownPlayersUnheldCards[targetIdx]);
                        other.KnownPlayersUnheldCards.Remove(targetIdx);
                    }
                }
                else if (other.KnownPlayersUnheldCards.ContainsKey(sourceIdx))
                {
                    other.KnownPlayersUnheldCards.Add(targetIdx, other.KnownPlayersUnheldCards[sourceIdx]);
                    other.KnownPlayersUnheldCards.Remove(sourceIdx);
                }
            }

            // Finally, every player other than the target records that the target holds no
            // Countess.
            AddKnownUnheld(gameState, target, CardData.eType.Countess);
        }

        /// <summary>
        /// Appends the type to each other player's list for that seat, creating the list if needed.
        /// The same type can appear more than once.
        /// </summary>
        private static void AddKnownUnheld(GameState gameState, Player player, CardData.eType unheld)
        {
            var others = gameState.Players.Where(p => p != player);

            foreach (var other in others)
            {
                var playerIdx = Array.IndexOf(gameState.Players, player);
                if (other.KnownPlayersUnheldCards.ContainsKey(playerIdx))
                {
                    other.KnownPlayersUnheldCards[playerIdx].Add(unheld);
                }
                else
                {
                    other.KnownPlayersUnheldCards.Add(playerIdx, new List<CardData.eType>{unheld});
                }
            }
        }
    }
}
