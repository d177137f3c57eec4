/*
 * Implements a compare card. The player who plays it and a chosen opponent compare the scores of
 * the cards they still hold, and the one with the lower score leaves the round. CheckCanUse,
 * reached through the base CanUse, decides which targets are allowed. Activate turns the UI choice
 * into a queued UseCardAction, and Apply later carries that action out against GameState and runs
 * the UI coroutines. GetMoveLayout and Apply both call GetCompareResult, so the outcome shown and
 * the outcome applied come from the same comparison. Playing the card on oneself only discards it.
 */
using System.Collections;
using System.Linq;
using Assets.Game.CoreLogic;

namespace Game.CoreLogic.Cards
{
    public class Baron : CardBehaviour
    {
        /// <summary>
        /// A protected target is refused. A self-target is allowed only when the out-of-round count
        /// plus the protected count equals the player count minus one.
        /// </summary>
        protected override CanUseResult CheckCanUse(Game.Localisation.LLLocalisationService localisation, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState)
        {
            CanUseResult result = new CanUseResult();

            Player targetPlayer = gameState.Players[targetPlayerIdx];

            // Protection is checked first. A protected source that targets itself gets the
            // protected message before the self-target rule is reached.
            if(targetPlayer.Handmaid)
            {
                string name = gameState.Config.Players[targetPlayerIdx].playerName;

                result.canUse = false;
                result.reason = localisation.GetText("use_result_reason_protected").Replace("{n}", name);

                return result;
            }

            if(targetPlayerIdx == sourcePlayerIdx)
            {
                int outOfRound = gameState.Players.Count(p => p.OutOfRound);
                int handmaid = gameState.Players.Count(p => p.Handmaid);

                // Both counts include every player, the source too. With 4 players, 2 out and 1
                // protected, 2 + 1 = 3 = 4 - 1, so a self-target is allowed. With only 1 out, 1 +
                // 1 = 2, so the card must be aimed at someone else.
                if(outOfRound + handmaid != gameState.Players.Count() - 1)
                {
                    result.canUse = false;
                    result.reason = localisation.GetText("use_result_reason_playable");
                    return result;
                }
            }

            result.canUse = true;
            return result;
        }

        public override IEnumerator Activate(Card card, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState, Game.UI.UIDelegate ui, GameController gameController)
        {
            UseCardAction useAction = new UseCardAction(gameState.GameActions.Count, card.CardId, targetPlayerIdx);
            // If the controller refuses the action, only the card states are reset and nothing is
            // queued. Otherwise the hand is disabled before the action is enqueued.
            if(gameController.CanQueueAction(useAction))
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
            int targetPlayerIdx = action.PlayerId;
            Player sourcePlayer = gameState.Players[sourcePlayerIdx];
            Player targetPlayer = gameState.Players[targetPlayerIdx];

            // The layout is built before any discard in this method, while the source's hand still
            // holds both the played card and the card it is compared with.
            LoveLetter.Scenes.MoveInfoConfig sourceDiscardInfo = GetMoveLayout(localisation, sourcePlayerIdx, action, gameState, gameController);

            sourcePlayer.Discard(card.CardId);
            yield return ui.DiscardCard(gameState.Round.CurrentPlayer, card.CardId, sourceDiscardInfo);

            // On a self-target the card is only discarded. No comparison, no knowledge update and
            // no BaronUsedEvent follow.
            if(sourcePlayer == targetPlayer)
            {
                yield break;
            }

            // Both lookups skip null slots and the played card's CardId, so the compared card is
            // the source's other card. First throws if no such card exists.
            eEffectResult result = GetCompareResult(sourcePlayerIdx, action, gameState);
            Card sourceCard = sourcePlayer.Hand.First(c => c != null && c.CardId != action.CardId);
            // Both cards are captured before anyone is put out, so the event at the end can still
            // report their scores.
            Card targetCard = targetPlayer.GetRemainingCard();

            // Each player knows what is in each other's hand now
            sourcePlayer.KnownCardsAndOwners.Remove(targetCard);
            // The old entry for each card is removed before the card is added again with its
            // current owner's index.
            sourcePlayer.KnownCardsAndOwners.Add(targetCard, targetPlayerIdx);

            targetPlayer.KnownCardsAndOwners.Remove(sourceCard);
            targetPlayer.KnownCardsAndOwners.Add(sourceCard, sourcePlayerIdx);

            // Everyone else knows that each person has the other card
            AI.InformOthersOfMove(gameState, card, sourcePlayer, targetPlayer, result, targetCard, sourceCard);

            // Succeeded means the source's card scored higher, so the target is put out and its
            // remaining card is discarded. OutOfRound is the mirror case for the source. Draw
            // changes nothing.
            if (result == eEffectResult.Succeeded)
            {
                targetPlayer.SetOutOfRound(gameState.Round.CurrentTurn, gameState.Round.CurrentPlayer);

                Card playerCard = targetPlayer.GetRemainingCard();

                if(playerCard != null)
                {
                    // Keeps the visibility flags and description of the play's layout but replaces
                    // its entries with a single Discard entry for this card type.
                    LoveLetter.Scenes.MoveInfoConfig discardConfig = new LoveLetter.Scenes.MoveInfoConfig(sourceDiscardInfo.showForLocalPlayer, sourceDiscardInfo.instantDiscard, sourceDiscardInfo.moveDescription,
                        new LoveLetter.Scenes.MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.Discard, GetComponent<Data.CardData>(), eEffectResult.None));

                    targetPlayer.Discard(playerCard.CardId);
                    yield return ui.DiscardCard(targetPlayerIdx, playerCard.CardId, discardConfig, true);
                }   
            }
            else if (result == eEffectResult.OutOfRound)
            {
                sourcePlayer.SetOutOfRound(gameState.Round.CurrentTurn, gameState.Round.CurrentPlayer);

                Card playerCard = sourcePlayer.GetRemainingCard();

                if (playerCard != null)
                {
                    LoveLetter.Scenes.MoveInfoConfig discardConfig = new LoveLetter.Scenes.MoveInfoConfig(sourceDiscardInfo.showForLocalPlayer, sourceDiscardInfo.instantDiscard, sourceDiscardInfo.moveDescription,
                        new LoveLetter.Scenes.MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.Discard, GetComponent<Data.CardData>(), eEffectResult.None));

                    sourcePlayer.Discard(playerCard.CardId);
                    yield return ui.DiscardCard(sourcePlayerIdx, playerCard.CardId, discardConfig, true);
                }
            }

            // The last argument is true only when the source won, so a draw and a loss both report
            // false.
            yield return Game.UI.Events.GameEventController.TriggerEvent(new Game.UI.Events.BaronUsedEvent(sourcePlayerIdx, action.PlayerId, targetCard.Data.Score, sourceCard.Data.Score, result == eEffectResult.Succeeded));
        }

        /// <summary>
        /// Returns the outcome from the source's side. A self-target gives Neutral. Otherwise the
        /// source holding a 5 against the target's 3 gives Succeeded, 3 against 5 gives OutOfRound,
        /// and equal scores give Draw.
        /// </summary>
        private eEffectResult GetCompareResult(int sourcePlayerIdx, UseCardAction action, GameState gameState)
        {
            int targetPlayerIdx = action.PlayerId;

            if(sourcePlayerIdx == targetPlayerIdx)
            {
                return eEffectResult.Neutral;
            }

            Card sourceCard = gameState.Players[sourcePlayerIdx].Hand.First(c => c != null && c.CardId != action.CardId);
            Card targetCard = gameState.Players[targetPlayerIdx].GetRemainingCard();

            // First throws rather than returning null, so in practice this check catches a missing
            // target card.
            if (targetCard == null || sourceCard == null)
            {
                throw new System.Exception("Error with Baron");
            }

            if (targetCard.Data.Score < sourceCard.Data.Score)
            {
                return eEffectResult.Succeeded;
            }
            else if (sourceCard.Data.Score < targetCard.Data.Score)
            {
                return eEffectResult.OutOfRound;
            }
            else
            {
                return eEffectResult.Draw;
            }
        }

        /// <summary>
        /// A local human is named with the localised "you" text and everyone else with the
        /// configured player name. The comparison result then picks each entry's result and the
        /// description text.
        /// </summary>
        public override LoveLetter.Scenes.MoveInfoConfig GetMoveLayout(Game.Localisation.LLLocalisationService localisation, int sourcePlayerIdx, UseCardAction action, GameState gameState, GameController gameController)
        {
            string primaryDescription = string.Empty;

            string sourceName = string.Empty;
            string targetName = string.Empty;

            string sourcePronoun = string.Empty;

            if (gameController.IsLocalHuman(sourcePlayerIdx))
            {
                sourceName = localisation.GetText("name_you");
                sourcePronoun = localisation.GetText("pronoun_your");
            }
            else
            {
                sourceName = gameState.Config.Players[sourcePlayerIdx].playerName;
                sourcePronoun = localisation.GetText("pronoun_their");
            }

            if (gameController.IsLocalHuman(action.PlayerId))
            {
                targetName = localisation.GetText("name_you");
            }
            else
            {
                targetName = gameState.Config.Players[action.PlayerId].playerName;
            }

            // These lookups also run for a self-target. There both refer to the same player, and
            // the Neutral case that follows never reads them.
            Card sourceCard = gameState.Players[sourcePlayerIdx].Hand.First(c => c != null && c.CardId != action.CardId);
            Card targetCard = gameState.Players[action.PlayerId].GetRemainingCard();

            LoveLetter.Scenes.MoveInfoEffectEntryConfig effectEntry = new LoveLetter.Scenes.MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.Compare, GetComponent<Game.Data.CardData>(), eEffectResult.None);

            LoveLetter.Scenes.MoveInfoPlayerEntryConfig sourceEntry = new LoveLetter.Scenes.MoveInfoPlayerEntryConfig(sourcePlayerIdx, action.PlayerId, sourcePlayerIdx, gameState.Config.Players[sourcePlayerIdx], eEffectResult.None, sourceName);
            LoveLetter.Scenes.MoveInfoPlayerEntryConfig targetEntry = new LoveLetter.Scenes.MoveInfoPlayerEntryConfig(sourcePlayerIdx, action.PlayerId, action.PlayerId, gameState.Config.Players[action.PlayerId], eEffectResult.None, targetName);

            eEffectResult compareResult = GetCompareResult(sourcePlayerIdx, action, gameState);

            switch (compareResult)
            {
                case eEffectResult.Succeeded:
                    sourceEntry.result = eEffectResult.Succeeded;
                    targetEntry.result = eEffectResult.OutOfRound;
                    primaryDescription = localisation.GetText("move_description_compare_win").Replace("{player1}", sourceName).Replace("{pronoun}", sourcePronoun).Replace("{player2}", targetName);
                    // The effect entry shows the winning card: the source's card here, the
                    // target's card in the losing case.
                    effectEntry.cardData = sourceCard.Data;
                    effectEntry.result = eEffectResult.Neutral;
                    break;
                case eEffectResult.OutOfRound:
                    sourceEntry.result = eEffectResult.OutOfRound;
                    targetEntry.result = eEffectResult.Succeeded;
                    primaryDescription = localisation.GetText("move_description_compare_lose").Replace("{player1}", sourceName).Replace("{pronoun}", sourcePronoun).Replace("{player2}", targetName);
                    effectEntry.cardData = targetCard.Data;
                    effectEntry.result = eEffectResult.Neutral;
                    break;
                // Neutral only comes from a self-target, and the description set here is replaced
                // below.
                case eEffectResult.Neutral:
                    sourceEntry.result = eEffectResult.Neutral;
                    targetEntry.result = eEffectResult.Neutral;
                    effectEntry.result = eEffectResult.Neutral;
                    primaryDescription = localisation.GetText("move_description_compare_draw").Replace("{player1}", sourceName).Replace("{pronoun}", sourcePronoun).Replace("{player2}", targetName);
                    break;
                case eEffectResult.Draw:
                    sourceEntry.result = eEffectResult.Draw;
                    targetEntry.result = eEffectResult.Draw;
                    effectEntry.result = eEffectResult.Draw;
                    primaryDescription = localisation.GetText("move_description_compare_draw").Replace("{player1}", sourceName).Replace("{pronoun}", sourcePronoun).Replace("{player2}", targetName);
                    break;
            }

            // A self-target gets a single Discard entry, with the first flag false; Apply reads
            // that flag as showForLocalPlayer. An opposed play shows the source, comparison and
            // target entries.
            if (sourcePlayerIdx == action.PlayerId)
            {
                effectEntry.effect = eEffect.Discard;
                primaryDescription = localisation.GetText("move_description_discard").Replace("{n}", sourceName);
                return new LoveLetter.Scenes.MoveInfoConfig(false, false, primaryDescription, effectEntry);
            }
            else
            {
                return new LoveLetter.Scenes.MoveInfoConfig(true, false, primaryDescription, sourceEntry, effectEntry, targetEntry);
            }
        }
    }
}
