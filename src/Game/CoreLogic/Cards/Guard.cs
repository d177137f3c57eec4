/*
 * Implements a guessing card. The player names a card score, and if the targeted opponent's
 * remaining card has that score, the opponent leaves the round. Activate asks the UI for the guess
 * before queuing the action and stores it in GuardTargetCard, with -1 for a self-target. Apply
 * later checks the guess through GuessSucceeded, which GetMoveLayout also uses, so the panel and
 * the outcome agree. The target rules match the compare card: protected players are refused, and a
 * self-target is allowed only when no one else can be chosen.
 */
using System.Collections;
using System.Linq;
using Assets.Game.CoreLogic;

namespace Game.CoreLogic.Cards
{
    public class Guard : CardBehaviour
    {
        /// <summary>
        /// Same checks as the compare card. Protection comes first, then a self-target is allowed
        /// only when out-of-round plus protected players number one less than all players.
        /// </summary>
        protected override CanUseResult CheckCanUse(Game.Localisation.LLLocalisationService localisation, int sourcePlayerIdx, int targetPlayerIdx, GameState gameState)
        {
            CanUseResult result = new CanUseResult();

            Player targetPlayer = gameState.Players[targetPlayerIdx];

            if (targetPlayer.Handmaid)
            {
                string name = gameState.Config.Players[targetPlayerIdx].playerName;

                result.canUse = false;
                result.reason = localisation.GetText("use_result_reason_protected").Replace("{n}", name);

                return result;
            }

            if (targetPlayerIdx == sourcePlayerIdx)
            {
                int outOfRound = gameState.Players.Count(p => p.OutOfRound);
                int handmaid = gameState.Players.Count(p => p.Handmaid);

                if (outOfRound + handmaid != gameState.Players.Count() - 1)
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
            if (gameController.CanQueueAction(useAction))
            {
                // Only an opposed play opens the guess dialog. The dialog-opened event is
                // triggered and awaited first, then SelectGuardTarget writes the player's answer
                // into result.
                if(sourcePlayerIdx != targetPlayerIdx)
                {
                    var result = new LoveLetter.Scenes.LLGuardSelectDialogRoot.Result();
                    yield return Game.UI.Events.GameEventController.TriggerEvent(new Game.UI.Events.GuardTargetDialogOpenedEvent());
                    yield return ui.SelectGuardTarget(card, result);
                    
                    // Cancelling resets the card states and re-enables the hand, then leaves
                    // without enqueuing anything.
                    if (result.Cancel)
                    {
                        ui.ResetCardStates();
                        ui.ReenableHand();
                        yield break;
                    }

                    // GuessSucceeded compares this value directly with card scores.
                    useAction.GuardTargetCard = result.Value;
                }
                else
                {
                    // -1 marks a self-targeted play, which GuessSucceeded treats as a miss without
                    // reading the value.
                    useAction.GuardTargetCard = -1;
                }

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
            // GetMoveLayout runs GuessSucceeded itself, so the panel already shows the outcome
            // that is applied below.
            LoveLetter.Scenes.MoveInfoConfig discardInfo = GetMoveLayout(localisation, sourcePlayerIdx, action, gameState, gameController);

            sourcePlayer.Discard(card.CardId);
            yield return ui.DiscardCard(gameState.Round.CurrentPlayer, card.CardId, discardInfo);

            // For a self-target this is false, so the play takes the Failed branch with the guess
            // -1.
            bool guessSucceeded = GuessSucceeded(sourcePlayerIdx, action, gameState);

            int targetPlayerIdx = action.PlayerId;
            Player targetPlayer = gameState.Players[targetPlayerIdx];
            Card targetCard = targetPlayer.GetRemainingCard();

            // On a hit, the target is put out and its remaining card, read before SetOutOfRound,
            // is discarded. That discard passes no layout.
            if (guessSucceeded)
            {
                targetPlayer.SetOutOfRound(gameState.Round.CurrentTurn, gameState.Round.CurrentPlayer);
                targetPlayer.Discard(targetCard.CardId);

                yield return ui.DiscardCard(targetPlayerIdx, targetCard.CardId, null, true);

                AI.InformOthersOfMove(gameState, card, sourcePlayer, targetPlayer, eEffectResult.Succeeded, targetCard);
            }
            else
            {
                // On a miss, the AI is given the guessed value rather than a card.
                AI.InformOthersOfMove(gameState, card, sourcePlayer, targetPlayer, eEffectResult.Failed, action.GuardTargetCard);
            }

            // The event carries the raw guess, so it is -1 for a self-target.
            yield return Game.UI.Events.GameEventController.TriggerEvent(new Game.UI.Events.GuardUsedEvent(sourcePlayerIdx, action.PlayerId, action.GuardTargetCard, guessSucceeded));
        }

        /// <summary>
        /// A hit needs the target's remaining card score to equal the guess exactly. For example, a
        /// guess of 3 against a card of score 3 is true, and against 4 it is false.
        /// </summary>
        private bool GuessSucceeded(int sourcePlayerIdx, UseCardAction action, GameState gameState)
        {
            int targetPlayerIdx = action.PlayerId;

            if (sourcePlayerIdx == targetPlayerIdx)
            {
                return false;
            }

            Player targetPlayer = gameState.Players[targetPlayerIdx];
            Card targetCard = targetPlayer.GetRemainingCard();

            return targetCard.Data.Score == action.GuardTargetCard;
        }

        /// <summary>
        /// The wording depends on whether the target is a local human. In that case the
        /// "_localplayer" texts fill {pronoun} with the localised "your"; otherwise {player2} gets
        /// the target's configured name.
        /// </summary>
        public override LoveLetter.Scenes.MoveInfoConfig GetMoveLayout(Game.Localisation.LLLocalisationService localisation, int sourcePlayerIdx,  UseCardAction action, GameState gameState, GameController gameController)
        {
            eEffectResult result = GuessSucceeded(sourcePlayerIdx, action, gameState) ? eEffectResult.Succeeded : eEffectResult.Failed;

            string primaryDescription = string.Empty;

            string sourceName = string.Empty;
            string targetName = string.Empty;

            string namedPlayerPronoun = string.Empty;

            if (gameController.IsLocalHuman(sourcePlayerIdx))
            {
                sourceName = localisation.GetText("name_you");
            }
            else
            {
                sourceName = gameState.Config.Players[sourcePlayerIdx].playerName;
            }

            if (gameController.IsLocalHuman(action.PlayerId))
            {
                targetName = localisation.GetText("name_you");
                namedPlayerPronoun = localisation.GetText("pronoun_your");
            }
            else
            {
                targetName = gameState.Config.Players[action.PlayerId].playerName;
                namedPlayerPronoun = targetName;
            }

            if (sourcePlayerIdx != action.PlayerId)
            {
                // The card type is looked up by the guess minus one, so a guess of 2 reads
                // CardData.eType value 1. The name key is then "card_name_" plus that card's
                // CardName.
                Data.CardData targetCardData = gameController.GetCard((Data.CardData.eType)(action.GuardTargetCard - 1));

                if (result == eEffectResult.Succeeded)
                {
                    if(gameController.IsLocalHuman(action.PlayerId))
                    {
                        primaryDescription = localisation.GetText("move_description_guess_correct_localplayer").Replace("{player1}", sourceName).Replace("{pronoun}", namedPlayerPronoun).Replace("{card}", localisation.GetText("card_name_" + targetCardData.CardName));
                    }
                    else
                    {
                        primaryDescription = localisation.GetText("move_description_guess_correct").Replace("{player1}", sourceName).Replace("{player2}", namedPlayerPronoun).Replace("{card}", localisation.GetText("card_name_" + targetCardData.CardName));
                    }
                }
                else
                {
                    if (gameController.IsLocalHuman(action.PlayerId))
                    {
                        primaryDescription = localisation.GetText("move_description_guess_incorrect_localplayer").Replace("{player1}", sourceName).Replace("{pronoun}", namedPlayerPronoun).Replace("{card}", localisation.GetText("card_name_" + targetCardData.CardName));
                    }
                    else
                    {
                        primaryDescription = localisation.GetText("move_description_guess_incorrect").Replace("{player1}", sourceName).Replace("{player2}", namedPlayerPronoun).Replace("{card}", localisation.GetText("card_name_" + targetCardData.CardName));
                    }
                }

                // On a hit, the source shows Succeeded and the target shows OutOfRound. On a miss,
                // only the effect entry is Failed and both players show Discard. The guess is also
                // passed as text to the effect entry.
                return new LoveLetter.Scenes.MoveInfoConfig(true, false,
                                                            primaryDescription,
                                                            new LoveLetter.Scenes.MoveInfoPlayerEntryConfig(sourcePlayerIdx, action.PlayerId, sourcePlayerIdx, gameState.Config.Players[sourcePlayerIdx], result == eEffectResult.Succeeded ? eEffectResult.Succeeded : eEffectResult.Discard, sourceName),
                                                            new LoveLetter.Scenes.MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.CardGuess, targetCardData, result == eEffectResult.Failed ? eEffectResult.Failed : eEffectResult.Discard, action.GuardTargetCard.ToString()),
                                                            new LoveLetter.Scenes.MoveInfoPlayerEntryConfig(sourcePlayerIdx, action.PlayerId, action.PlayerId, gameState.Config.Players[action.PlayerId], result == eEffectResult.Succeeded ? eEffectResult.OutOfRound : eEffectResult.Discard, targetName));
            }
            else
            {
                // A self-target shows only a discard of this card.
                primaryDescription = localisation.GetText("move_description_discard").Replace("{n}", sourceName);

                return new LoveLetter.Scenes.MoveInfoConfig(false, false, primaryDescription, new LoveLetter.Scenes.MoveInfoEffectEntryConfig(sourcePlayerIdx, action.PlayerId, eEffect.Discard, GetComponent<Data.CardData>(), eEffectResult.None));
            }
        }
    }
}
