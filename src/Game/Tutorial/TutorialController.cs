/*
 * Runs a scripted card-game tutorial as a Unity coroutine. It pauses the game, shows numbered
 * dialogs and highlights through TutorialUI, and waits for the player or the game to do particular
 * things. Game events come in through ProcessTutorialAction, which either rejects them through the
 * current blocker predicates or records them in _triggeredActions. The WaitFor helpers poll that
 * list once per frame and consume the entries that match. RunTutorial toggles
 * GameController.PauseGameFlow around each explanation, so gameplay only moves on when the script
 * allows it. At each checkpoint a TutorialStep with that step's elapsed game time is published on
 * the tutorial pub/sub channel, and a final completed step is published at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Log;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using Assets.Game.CoreLogic;
using Game;
using Game.CoreLogic;
using Game.Data;
using Game.Tutorial;
using Shared.Scripts;
using Shared.Scripts.Services;
using UnityEngine;

namespace Game.Tutorial
{
    /// <summary>
    /// RunTutorial is virtual and the wait and blocking helpers are protected, so a subclass can
    /// script a different sequence while reusing the same event plumbing.
    /// </summary>
    public class TutorialController
    {
        protected TutorialUI _tutorialUI;
        protected GameController _gameController;
        protected GameState _gameState;
        protected PubSubService _pubSub;
        protected TutorialStep _tutorialStep;
        protected GameTimerService _gameTimer;

        /// <summary>
        /// Game time, read from GameTimerService, at which the current step began. Each checkpoint
        /// subtracts it to get the step's duration and then moves it forward to the current time.
        /// </summary>
        protected float _currentStepTime;

        /// <summary>
        /// While this is true, ProcessTutorialAction holds back card-use actions by giving the
        /// processor WaitForResumeTurnTrack instead of recording them.
        /// </summary>
        protected bool pauseTurnTrack;

        /// <summary>
        /// Actions reported by ProcessTutorialAction and not yet consumed, kept in arrival order.
        /// GetTriggeredAction takes the first action of the requested type out of this list.
        /// </summary>
        protected List<TutorialAction> _triggeredActions = new List<TutorialAction>();
        /// <summary>
        /// For these exact types only the newest unconsumed action is kept, because recording one
        /// removes any earlier one of the same type. Example: a card opened and then closed before
        /// a wait reads the list leaves only the close. Types not listed here, such as
        /// UseCardTutorialAction, pile up.
        /// </summary>
        protected Type[] _uniqueActions = new Type[] { typeof(ToggleCardTutorialAction), typeof(RoundEndTutorialAction),
                                                       typeof(ToggleEventLogTutorialAction), typeof(GuardTargetDialogOpenedTutorialAction),
                                                       typeof(TogglePriestViewDialogTutorialAction),
                                                       typeof(MoveDescriptionCycledTutorialAction),
                                                       typeof(CardDealTutorialAction), typeof(HeartEarnedTutorialAction),
                                                       typeof(PlayerTurnStartTutorialAction)};
        /// <summary>
        /// Each predicate returns true to let an action through. IsActionBlocked rejects an action
        /// as soon as any one returns false, so blockers combine as an AND and an empty list blocks
        /// nothing.
        /// </summary>
        protected List<Func<TutorialAction, bool>> _actionBlockers = new List<Func<TutorialAction, bool>>();

        private NLogger _logger;

        /// <summary>
        /// Created on first use from the NLogManager singleton and cached in _logger.
        /// </summary>
        private NLogger logger
        {
            get
            {
                _logger = _logger ?? AiUnity.Common.Patterns.Singleton<NLogManager>.Instance.GetLogger(this);
                return _logger;
            }
        }
        public TutorialController(TutorialUI tutorialUI, GameController gameController,
            GameState gameState, GameTimerService gameTimer, PubSubService pubSub)
        {
            _tutorialUI = tutorialUI;
            _gameController = gameController;
            _gameState = gameState;
            _tutorialStep = new TutorialStep();
            _currentStepTime = 0;
            _pubSub = pubSub;
            _gameTimer = gameTimer;
        }


        /// <summary>
        /// Yields the UI's setup routine, so a caller running this as a coroutine waits until
        /// TutorialUI.SetupUI finishes.
        /// </summary>
        public IEnumerator SetupTutorial()
        {
            yield return _tutorialUI.SetupUI();
        }

        /// <summary>
        /// Overwrites the shared _tutorialStep in place and pushes it to the UI. _stepTime receives
        /// the step's start time (_currentStepTime) rather than a duration; TutorialCheckpoint
        /// later publishes the elapsed time instead.
        /// </summary>
        public void SetupTutorialStep(int stepNumber, string stepId, bool tutorialComplete)
        {
            _tutorialStep._stepNumber = stepNumber;
            _tutorialStep._stepId = stepId;
            _tutorialStep._stepTime = _currentStepTime;
            _tutorialStep._tutorialComplete = tutorialComplete;
            _tutorialUI.UpdateCurrentTutorialStep(_tutorialStep);
        }

        /// <summary>
        /// Closes the current step and opens the next one. Example: the step began at game time 30
        /// and the timer reads 42, so step_time is 12 and the published step carries 12.
        /// _currentStepTime becomes 42, which SetupTutorialStep then stores as the new step's
        /// _stepTime.
        /// </summary>
        public void TutorialCheckpoint(int stepNumber, string stepId)
        {
            var step_time = _gameTimer.CurrentGameTime - _currentStepTime;
            _currentStepTime = _gameTimer.CurrentGameTime;

            // A separate TutorialStep is published, so the SetupTutorialStep call just below,
            // which rewrites _tutorialStep's fields, does not alter the values sent to
            // subscribers.
            var completedStep = new TutorialStep
            {
                _stepId = _tutorialStep._stepId,
                _stepNumber = _tutorialStep._stepNumber,
                _tutorialComplete = _tutorialStep._tutorialComplete,
                _stepTime = step_time,
                _stepStatus = StepStatus.COMPLETED
            };
            _tutorialStep._stepTime = step_time;
            _pubSub.Publish(LoveLetterChannels.LLC_Tutorial, completedStep);

            SetupTutorialStep(stepNumber, stepId, false);
        }

        /// <summary>
        /// Publishes _tutorialStep marked COMPLETED and _tutorialComplete with the time since the
        /// last checkpoint. RunTutorial calls this once, as its last published step.
        /// </summary>
        public void CompleteTutorial()
        {
            var step_time = _gameTimer.CurrentGameTime - _currentStepTime;
            _currentStepTime = _gameTimer.CurrentGameTime;
            _tutorialStep._stepTime = step_time;
            _tutorialStep._stepStatus = StepStatus.COMPLETED;
            _tutorialStep._tutorialComplete = true;
            _pubSub.Publish(LoveLetterChannels.LLC_Tutorial, _tutorialStep);
        }

        /// <summary>
        /// The same pattern repeats through the script. Set PauseGameFlow to hold the game while
        /// dialogs and highlights explain something, and add a UseCardTutorialAction blocker so no
        /// card can be played early. Then clear the blockers and wait for the exact card play the
        /// script expects.
        /// </summary>
        public virtual IEnumerator RunTutorial()
        {
            // _currentStepTime is still 0 here, so the first checkpoint's step_time is the whole
            // game time up to that checkpoint.
            SetupTutorialStep(0, "tut_start", tutorialComplete: false);
            _tutorialUI.TogglePlayingTutorial(true);
            _tutorialUI.PreventGuardTargetCancel(true);
            _tutorialUI.TogglePreventCardDrag(true);

            //Pause game flow until dialog is click off
            //Hide dealt cards
            AddActionBlocker<UseCardTutorialAction>();
            _gameController.PauseGameFlow = true;
            yield return new UnityEngine.WaitForSeconds(0.2f);

            _tutorialUI.ShowDialog();
            yield return _tutorialUI.WaitForDialogs(1, 3);

            // allow the post-turn stuff to happen before pausing again
            _gameController.PauseGameFlow = false;
            yield return new WaitForFrames(5);
            _gameController.PauseGameFlow = true;

            // Each WaitForCardDeal consumes one CardDealTutorialAction. Because that type is
            // unique, several deals reported before the wait collapse into one.
            yield return WaitForCardDeal();
            // Tutorial #2: Player gets two cards at the beginning of the game
            _tutorialUI.TogglePlayerCardHighlight(0, true);
            yield return _tutorialUI.WaitForDialog(4);
            yield return _tutorialUI.WaitForDialog(5);

            _gameController.PauseGameFlow = false;
            yield return WaitForCardDeal();

            _tutorialUI.DisablePlayerHand();
            // A PlayerTurnStartTutorialAction already in the queue ends this wait at once. Later
            // turn waits clear that type first, so only a fresh turn start counts.
            yield return WaitForAction<PlayerTurnStartTutorialAction>();

            _tutorialUI.ShowActionMessage(6);
            TutorialCheckpoint(10, "tut_cardinfo");
            // Opening the details of any other card is consumed and ignored; only opening a Priest
            // ends the wait.
            yield return WaitForCardOpened(CardData.eType.Priest);
            _tutorialUI.TogglePreventCardInfoClosing(true);

            _tutorialUI.ToggleCardDescriptionHighlight(true);
            yield return _tutorialUI.WaitForDialog(7);
            _tutorialUI.ToggleCardDescriptionHighlight(false);

            _tutorialUI.ToggleCardNumberHighlight(true);
            yield return _tutorialUI.WaitForDialog(8);
            _tutorialUI.ToggleCardNumberHighlight(false);

            //Override to close card detail and play card
            yield return _tutorialUI.WaitForDialog(81);
            _tutorialUI.TogglePreventCardInfoClosing(false);

            _tutorialUI.ShowActionMessage(9);

            yield return WaitForCardClosed(CardData.eType.Priest);
            TutorialCheckpoint(20, "tut_cardplay");

            _tutorialUI.ShowActionMessage(10);
            _tutorialUI.EnablePlayerHand();
            // Removes the UseCardTutorialAction blocker added at the start, so the card-play wait
            // below installs the only filter on card use.
            ClearActionBlockers();
            _tutorialUI.ToggleAIHUDHighlight(true);
            _tutorialUI.DisablePlayerHandCard(1);
            yield return WaitForPriestDialogOpened();

            _tutorialUI.ShowActionMessage(11);
            // The helper rejects any card use that is not a Priest and unpauses the game when the
            // Priest is played. It clears every blocker once it sees the play.
            yield return WaitForCardPlayed(CardData.eType.Priest);
            _tutorialUI.EnablePlayerHand();


            _tutorialUI.TogglePlayerCardHighlight(0, false);
            _tutorialUI.ToggleAIHUDHighlight(false);

            _tutorialUI.DisablePlayerHand();
            _gameController.PauseGameFlow = true;
            _tutorialUI.TogglePlayerHUDHighlight(true);
            yield return _tutorialUI.WaitForDialog(12);
            _tutorialUI.TogglePlayerHUDHighlight(false);

            TutorialCheckpoint(30, "tut_moveinfo");
            _gameController.PauseGameFlow = false;

            //Target AI
            yield return WaitForCardPlayed(CardData.eType.Guard, 7);

            yield return new UnityEngine.WaitForSeconds(0.2f);

            _tutorialUI.TogglePreventMoveInfoClosing(true);
            // The move description is kept on screen for the dialogs that follow. Closing it is
            // allowed again just before waiting for the Guard card to close.
            _tutorialUI.StopAutoCloseOfMoveDialog();

            _gameController.PauseGameFlow = true;


            yield return _tutorialUI.WaitForDialog(13);

            _tutorialUI.ToggleMoveInfoHighlight(true);
            yield return _tutorialUI.WaitForDialog(14);
            _tutorialUI.ToggleMoveInfoHighlight(false);

            _tutorialUI.ToggleMoveInfoSegmentHighlight(0, true);
            yield return _tutorialUI.WaitForDialog(15);
            _tutorialUI.ToggleMoveInfoSegmentHighlight(0, false);

            _tutorialUI.ToggleMoveInfoSegmentHighlight(1, true);
            yield return _tutorialUI.WaitForDialog(16);
            _tutorialUI.ToggleMoveInfoSegmentHighlight(1, false);

            _tutorialUI.ToggleMoveInfoSegmentHighlight(2, true);
            yield return _tutorialUI.WaitForDialog(17);
            _tutorialUI.ToggleMoveInfoSegmentHighlight(2, false);

            //Repeat
            _tutorialUI.ToggleMoveInfoSegmentHighlight(1, true);
            yield return _tutorialUI.WaitForDialog(18);
            _tutorialUI.ToggleMoveInfoSegmentHighlight(1, false);

            _tutorialUI.ShowActionMessage(181);

            _tutorialUI.ToggleMoveInfoSegmentHighlight(0, true);
            _tutorialUI.ToggleMoveInfoSegmentHighlight(1, true);
            _tutorialUI.ToggleMoveInfoSegmentHighlight(2, true);

            yield return WaitForAction<MoveDescriptionCycledTutorialAction>();

            _tutorialUI.ToggleMoveInfoSegmentHighlight(0, false);
            _tutorialUI.ToggleMoveInfoSegmentHighlight(1, false);
            _tutorialUI.ToggleMoveInfoSegmentHighlight(2, false);

            _tutorialUI.ShowActionMessage(182);

            //Continue to close move description
            _tutorialUI.TogglePreventMoveInfoClosing(false);

            yield return WaitForCardClosed(CardData.eType.Guard);

            TutorialCheckpoint(40, "tut_handmaid");
            // Drops any further description-cycle actions recorded while the description stayed
            // open.
            ClearTriggeredActions<MoveDescriptionCycledTutorialAction>();

            //Block player from playing cards until AI's next play
            AddActionBlocker<UseCardTutorialAction>();

            yield return new UnityEngine.WaitForSeconds(0.5f);

            _gameController.PauseGameFlow = false;

            yield return new UnityEngine.WaitForSeconds(1.5f); //Simulate thinking

            _tutorialUI.ShowActionMessage(19);

            yield return WaitForCardDeal();
            _tutorialUI.DisablePlayerHand();

            // Removes stale turn-start actions, so the wait below only ends on a new player turn.
            ClearTriggeredActions<PlayerTurnStartTutorialAction>();
            yield return WaitForAction<PlayerTurnStartTutorialAction>();

            _tutorialUI.TogglePlayerCardHighlight(1, true);
            yield return WaitForCardOpened(CardData.eType.Princess);
            yield return _tutorialUI.WaitForDialog(20);

            _tutorialUI.ShowActionMessage(21);
            yield return WaitForCardClosed(CardData.eType.Princess);

            yield return new UnityEngine.WaitForSeconds(0.6f);

            _tutorialUI.ShowActionMessage(22);

            _tutorialUI.TogglePlayerCardHighlight(0, true);
            _tutorialUI.TogglePlayerCardHighlight(1, false);
            yield return WaitForCardOpened(CardData.eType.Handmaid);

            _tutorialUI.ToggleCardDescriptionHighlight(true);

            _tutorialUI.ShowActionMessage(23);
            yield return WaitForCardClosed(CardData.eType.Handmaid);
            _tutorialUI.ToggleCardDescriptionHighlight(false);

            yield return new UnityEngine.WaitForSeconds(0.5f);

            _tutorialUI.ShowActionMessage(24);

            ClearActionBlockers();
            _tutorialUI.EnablePlayerHandCard(0);
            _tutorialUI.TogglePlayerHUDHighlight(true);
            // Only the first hand card is enabled, and WaitForCardPlayed blocks any card use other
            // than a Handmaid.
            yield return WaitForCardPlayed(CardData.eType.Handmaid);
            _tutorialUI.TogglePlayerHUDHighlight(false);           

            // checkIsLocalPlayer is not set, so a Priest played by any player ends this wait.
            yield return WaitForCardPlayed(CardData.eType.Priest);

            TutorialCheckpoint(50, "tut_kingswap");

            //Tutorial prompt
            yield return new UnityEngine.WaitForSeconds(0.2f);
            _tutorialUI.StopAutoCloseOfMoveDialog();

            _gameController.PauseGameFlow = true;

            AddActionBlocker<UseCardTutorialAction>();

            yield return _tutorialUI.WaitForDialogs(25, 26);
            _tutorialUI.CloseMoveDialog();

            _gameController.PauseGameFlow = false;

            yield return WaitForCardDeal();
            _tutorialUI.DisablePlayerHand();

            ClearTriggeredActions<PlayerTurnStartTutorialAction>();
            yield return WaitForAction<PlayerTurnStartTutorialAction>();

            _tutorialUI.ShowActionMessage(27);
            _tutorialUI.TogglePlayerCardHighlight(1, true);
            yield return WaitForCardOpened(CardData.eType.King);
            _tutorialUI.TogglePlayerCardHighlight(1, false);

            _tutorialUI.ToggleCardDescriptionHighlight(true);
            yield return _tutorialUI.WaitForDialog(28);

            _tutorialUI.ShowActionMessage(29);
            _tutorialUI.ToggleCardDescriptionHighlight(false);
            yield return WaitForCardClosed(CardData.eType.King);

            yield return _tutorialUI.WaitForDialog(30);

            ClearActionBlockers();
            _tutorialUI.EnablePlayerHandCard(1);
            _tutorialUI.ShowActionMessage(31);
            _tutorialUI.TogglePlayerCardHighlight(1, true);
            _tutorialUI.ToggleAIHUDHighlight(true);
            yield return WaitForCardPlayed(CardData.eType.King);
            _tutorialUI.ToggleAIHUDHighlight(false);

            TutorialCheckpoint(60, "tut_deckinfo");
            yield return new WaitForFrames(5);
            _gameController.PauseGameFlow = true;

            yield return new UnityEngine.WaitForSeconds(1f);

            _tutorialUI.ToggleDeckHighlight(true);
            // Paired with MoveDialog(1f) at the end of the deck explanation.
            _tutorialUI.MoveDialog(0.87f);
            yield return _tutorialUI.WaitForDialogs(32, 34);
            _gameController.PauseGameFlow = false;

            yield return new UnityEngine.WaitForSeconds(0.2f);
            _tutorialUI.ToggleDeckHighlight(false);
            _tutorialUI.MoveDialog(1f);

            TutorialCheckpoint(70, "tut_prince_discard");
            yield return WaitForCardPlayed(CardData.eType.Prince);
            yield return new UnityEngine.WaitForSeconds(0.2f);

            _tutorialUI.TogglePreventMoveInfoClosing(true);
            _tutorialUI.StopAutoCloseOfMoveDialog();
            yield return _tutorialUI.WaitForDialog(35);
            _tutorialUI.TogglePreventMoveInfoClosing(false);

            _tutorialUI.CloseMoveDialog();
            // Guard targets stay restricted from here until ReenableGuardTargets after the
            // round-win dialogs.
            _tutorialUI.DisableOtherGuardTargets(6);

            yield return WaitForCardDeal();
            _tutorialUI.DisablePlayerHand();
            yield return WaitForCardDeal();
            _tutorialUI.DisablePlayerHand();

            ClearTriggeredActions<PlayerTurnStartTutorialAction>();
            yield return WaitForAction<PlayerTurnStartTutorialAction>();

            TutorialCheckpoint(80, "tut_guard_knockout");

            AddActionBlocker<UseCardTutorialAction>();
            yield return _tutorialUI.WaitForDialogs(36, 37);

            _tutorialUI.TogglePlayerCardHighlight(0, true);

            _tutorialUI.ShowActionMessage(38);

            ClearActionBlockers();
            _tutorialUI.ToggleAIHUDHighlight(true);
            _tutorialUI.EnablePlayerHandCard(0);

            yield return WaitForGuardTargetDialogOpened();

            // Paired with ResetDialogDepth once the Guard play has been seen.
            _tutorialUI.SetDialogDepth(9);

            yield return WaitForCardPlayed(CardData.eType.Guard);

            TutorialCheckpoint(90, "tut_round_win");

            _tutorialUI.ResetDialogDepth();
            _tutorialUI.ToggleAIHUDHighlight(false);
            _gameController.PauseGameFlow = true;

            _tutorialUI.StopAutoCloseOfMoveDialog();
            yield return _tutorialUI.WaitForDialog(39);
            _tutorialUI.CloseMoveDialog();

            yield return WaitForAction<HeartEarnedTutorialAction>();

            _tutorialUI.ToggleHeartContainerHighlight(true);

            yield return _tutorialUI.WaitForDialogs(40, 42);

            _tutorialUI.ToggleHeartContainerHighlight(false);

            _gameController.PauseGameFlow = false;
            _tutorialUI.ReenableGuardTargets();
            _tutorialUI.HideDialog();
            // The game runs freely until a RoundEndTutorialAction is consumed. Card use is not
            // blocked in this stretch, because the last card-play wait cleared every blocker.
            yield return WaitForRoundEnd();

            AddActionBlocker<UseCardTutorialAction>();
            yield return WaitForCardDeal();
            _tutorialUI.DisablePlayerHand();
            yield return WaitForCardDeal();
            _tutorialUI.DisablePlayerHand();

            ClearTriggeredActions<PlayerTurnStartTutorialAction>();
            yield return WaitForAction<PlayerTurnStartTutorialAction>();
            _tutorialUI.ShowDialog();
            TutorialCheckpoint(100, "tut_stars");



            yield return _tutorialUI.WaitForDialog(43);

            _tutorialUI.ShowActionMessage(44);
            _tutorialUI.TogglePlayerCardHighlight(0, true);
            yield return WaitForCardOpened(CardData.eType.Guard);
            _tutorialUI.TogglePlayerCardHighlight(0, false);

            _tutorialUI.ToggleStarsHighlight(true);
            yield return _tutorialUI.WaitForDialogs(45, 47);

            _tutorialUI.ShowActionMessage(48);
            _tutorialUI.ToggleStarsHighlight(false);
            // ignoreCardType lets the closing of any card end the wait, not only the Guard opened
            // above.
            yield return WaitForCardClosed(CardData.eType.Guard, ignoreCardType: true);
            TutorialCheckpoint(110, "tut_bankinfo");

            _tutorialUI.MoveDialog(0.87f);
            _tutorialUI.ToggleBankHighlight(true);
            yield return _tutorialUI.WaitForDialogs(49, 50);

            _tutorialUI.ShowActionMessage(51);
            _tutorialUI.ToggleBankHighlight(false);
            _tutorialUI.MoveDialog(1f);

            TutorialCheckpoint(120, "tut_guard_guess_fail");

            _tutorialUI.ToggleAIHUDHighlight(true);
            _tutorialUI.TogglePlayerCardHighlight(0, true);
            _tutorialUI.DisableOtherGuardTargets(1);
            ClearActionBlockers();

            _tutorialUI.EnablePlayerHandCard(0);
            yield return WaitForGuardTargetDialogOpened();
            _tutorialUI.EnablePlayerHand();

            _tutorialUI.SetDialogDepth(9);

            yield return WaitForCardPlayed(CardData.eType.Guard);

            _tutorialUI.ResetDialogDepth();

            yield return new UnityEngine.WaitForSeconds(0.2f);
            _tutorialUI.StopAutoCloseOfMoveDialog();

            _tutorialUI.ToggleAIHUDHighlight(false);
            _tutorialUI.TogglePlayerCardHighlight(0, false);
            _tutorialUI.ReenableGuardTargets();
            _gameController.PauseGameFlow = true;

            yield return _tutorialUI.WaitForDialog(52);
            _tutorialUI.CloseMoveDialog();

            _tutorialUI.HideDialog();
            _gameController.PauseGameFlow = false;

            yield return WaitForCardPlayed(CardData.eType.Handmaid);

            yield return new UnityEngine.WaitForSeconds(0.2f);

            AddActionBlocker<UseCardTutorialAction>();

            yield return WaitForCardDeal();
            _tutorialUI.DisablePlayerHand();

            ClearTriggeredActions<PlayerTurnStartTutorialAction>();
            yield return WaitForAction<PlayerTurnStartTutorialAction>();

            TutorialCheckpoint(130, "tut_countess_bluff");
            _tutorialUI.ShowDialog();

            yield return _tutorialUI.WaitForDialogs(53, 54);

            _tutorialUI.ShowActionMessage(55);

            _tutorialUI.TogglePlayerCardHighlight(0, true);
            _tutorialUI.TogglePlayerHUDHighlight(true);
            ClearActionBlockers();

            _tutorialUI.EnablePlayerHandCard(0);
            yield return WaitForCardPlayed(CardData.eType.Countess);
            _tutorialUI.TogglePlayerCardHighlight(0, false);
            _tutorialUI.TogglePlayerHUDHighlight(false);

            // Waits for a Guard use with GuardTargetCard 5 from any player. The helper also
            // unpauses the game if it was paused.
            yield return WaitForCardPlayed(CardData.eType.Guard, 5);
            _gameController.PauseGameFlow = true;

            yield return new UnityEngine.WaitForSeconds(0.2f);
            _tutorialUI.StopAutoCloseOfMoveDialog();
            yield return _tutorialUI.WaitForDialogs(56, 57);
            _tutorialUI.CloseMoveDialog();

            _gameController.PauseGameFlow = false;

            yield return WaitForCardDeal();
            _tutorialUI.DisablePlayerHand();

            ClearTriggeredActions<PlayerTurnStartTutorialAction>();
            yield return WaitForAction<PlayerTurnStartTutorialAction>();

            // The blocker added here is removed on the next line, so the card-play wait below is
            // the only filter on card use.
            AddActionBlocker<UseCardTutorialAction>();
            ClearActionBlockers();
            _tutorialUI.ShowActionMessage(59);
            _tutorialUI.TogglePlayerHUDHighlight(true);
            _tutorialUI.TogglePlayerCardHighlight(1, true);
            _tutorialUI.EnablePlayerHandCard(1);
            // checkIsLocalPlayer makes the helper reject a Prince played by anyone but the local
            // human player.
            yield return WaitForCardPlayed(CardData.eType.Prince, checkIsLocalPlayer: true);
            _tutorialUI.TogglePlayerHUDHighlight(false);
            _tutorialUI.HideDialog();

            yield return WaitForCardDeal();
            _tutorialUI.DisablePlayerHand();
            ClearActionBlockers();
            // A second local Prince play is awaited after the next deal. Blockers were just
            // cleared, so only this wait's filter applies.
            yield return WaitForCardPlayed(CardData.eType.Prince, checkIsLocalPlayer: true);

            yield return new UnityEngine.WaitForSeconds(0.2f);

            AddActionBlocker<UseCardTutorialAction>();

            yield return WaitForCardDeal();
            _tutorialUI.DisablePlayerHand();
            yield return WaitForCardDeal();
            _tutorialUI.DisablePlayerHand();

            ClearTriggeredActions<PlayerTurnStartTutorialAction>();
            yield return WaitForAction<PlayerTurnStartTutorialAction>();

            TutorialCheckpoint(140, "tut_baron_knockout");

            _tutorialUI.ShowDialog();
            _tutorialUI.ShowActionMessage(60);

            _tutorialUI.TogglePlayerCardHighlight(1, true);
            yield return WaitForCardOpened(CardData.eType.Baron);
            _tutorialUI.ToggleCardDescriptionHighlight(true);
            yield return _tutorialUI.WaitForDialog(61);
            _tutorialUI.ToggleCardDescriptionHighlight(false);

            _tutorialUI.ShowActionMessage(62);
            yield return WaitForCardClosed(CardData.eType.Baron);

            _tutorialUI.ToggleAIHUDHighlight(true);
            ClearActionBlockers();

            _tutorialUI.EnablePlayerHandCard(1);
            yield return WaitForCardPlayed(CardData.eType.Baron);;
            _tutorialUI.ToggleAIHUDHighlight(false);

            TutorialCheckpoint(150, "tut_complete");

            _gameController.PauseGameFlow = true;

            _tutorialUI.ToggleHeartContainerHighlight(true);

            yield return _tutorialUI.WaitForDialogs(63, 64);

            _tutorialUI.ToggleHeartContainerHighlight(false);
            _gameController.PauseGameFlow = false;

            // Tutorial-mode UI restrictions are switched off before the dialog is disabled and the
            // final step is published. Card dragging stays prevented until after CompleteTutorial.
            _tutorialUI.TogglePlayingTutorial(false);
            _tutorialUI.PreventGuardTargetCancel(false);

            yield return _tutorialUI.DisableDialog();

            CompleteTutorial();
            _tutorialUI.TogglePreventCardDrag(false);
        }

        /// <summary>
        /// Ends on an event-log toggle that reports IsOpen. Toggles reporting closed are consumed
        /// and discarded along the way.
        /// </summary>
        protected IEnumerator WaitForEventLogOpened()
        {
            yield return WaitForAction<ToggleEventLogTutorialAction>(toggleEventLog =>
            {
                return toggleEventLog.IsOpen;
            });
        }

        /// <summary>
        /// Ends on an event-log toggle with IsOpen false; open toggles seen first are discarded.
        /// </summary>
        protected IEnumerator WaitForEventLogClosed()
        {
            yield return WaitForAction<ToggleEventLogTutorialAction>(toggleEventLog =>
            {
                return !toggleEventLog.IsOpen;
            });
        }

        /// <summary>
        /// Ends on a Priest view dialog toggle that reports open; close toggles seen first are
        /// dropped.
        /// </summary>
        protected IEnumerator WaitForPriestDialogOpened()
        {
            yield return WaitForAction<TogglePriestViewDialogTutorialAction>(togglePriestDialog =>
            {
                return togglePriestDialog.IsOpen == true;
            });
        }

        /// <summary>
        /// Ends on a Priest view dialog toggle that reports closed; open toggles seen first are
        /// dropped.
        /// </summary>
        protected IEnumerator WaitForPriestDialogClosed()
        {
            yield return WaitForAction<TogglePriestViewDialogTutorialAction>(togglePriestDialog =>
            {
                return togglePriestDialog.IsOpen == false;
            });
        }

        /// <summary>
        /// Any GuardTargetDialogOpenedTutorialAction ends the wait; it carries no condition.
        /// </summary>
        protected IEnumerator WaitForGuardTargetDialogOpened()
        {
            yield return WaitForAction<GuardTargetDialogOpenedTutorialAction>();
        }

        /// <summary>
        /// Looks up the toggled card in _gameState.Index by CardId to compare its type. Toggles
        /// that close a card, or that are for another card type, are consumed and lost.
        /// </summary>
        protected IEnumerator WaitForCardOpened(Game.Data.CardData.eType cardType)
        {
            yield return WaitForAction<ToggleCardTutorialAction>(toggleCardAction =>
            {
                return toggleCardAction.IsOpen && _gameState.Index.Get(toggleCardAction.CardId).Data.Type == cardType;
            });
        }

        protected IEnumerator WaitForRoundEnd()
        {
            yield return WaitForAction<RoundEndTutorialAction>();
        }

        /// <summary>
        /// With ignoreCardType true, any close ends the wait and the card is never looked up.
        /// Otherwise the closed card must be of cardType.
        /// </summary>
        protected IEnumerator WaitForCardClosed(CardData.eType cardType, bool ignoreCardType = false)
        {
            yield return WaitForAction<ToggleCardTutorialAction>(toggleCardAction =>
            {
                if (ignoreCardType)
                    return !toggleCardAction.IsOpen;
                else
                    return !toggleCardAction.IsOpen && _gameState.Index.Get(toggleCardAction.CardId).Data.Type == cardType;
            });
        }

        /// <summary>
        /// Installs a blocker, waits for the first recorded UseCardTutorialAction, then clears
        /// every blocker, including any the caller added. The blocker passes every action that is
        /// not a card use. It rejects a card use of another type, a use whose GuardTargetCard
        /// differs from requestedGuardTarget (-1 means any), or, with checkIsLocalPlayer, a use by
        /// someone other than the local human. Blockers combine as an AND, so RunTutorial clears
        /// blockers before each of these waits; otherwise an earlier card-use blocker would reject
        /// the expected play.
        /// </summary>
        protected IEnumerator WaitForCardPlayed(CardData.eType cardType, int requestedGuardTarget = -1, bool checkIsLocalPlayer = false)
        {
            AddActionBlocker(action =>
            {
                var useCardAction = action as UseCardTutorialAction;
                if (useCardAction.IsNull())
                    return true;
                if (_gameState.Index.Get(useCardAction.CardId).Data.Type == cardType)
                {
                    // Example: requestedGuardTarget 7 and a matching-type use with GuardTargetCard
                    // 3 returns false, so that use is blocked and not recorded.
                    if (requestedGuardTarget != -1 && useCardAction.GuardTargetCard != requestedGuardTarget)
                        return false;
                    if (checkIsLocalPlayer && !_gameController.IsLocalHuman(useCardAction.PlayerId))
                        return false;
                    // Unpauses the game as the expected card is let through, so the play can
                    // resolve even if the script had paused the flow.
                    if (_gameController.PauseGameFlow)
                        _gameController.PauseGameFlow = false;
                    return true;
                }
                else
                    return false;
            });
            yield return WaitForAction<UseCardTutorialAction>();
            ClearActionBlockers();
        }

        protected IEnumerator WaitForCardDeal()
        {
            yield return WaitForAction<CardDealTutorialAction>();

            // wait a frame here for the card to enter the HandView so
            // that we don't call DisablePlayerHand on an empty player-hand-panel
            yield return new WaitForFrames(1);
        }

        /// <summary>
        /// Entry point for game events. It returns true only when a blocker rejects the action, and
        /// a rejected action is not recorded. A card use while pauseTurnTrack is set is neither
        /// checked nor recorded; the processor gets WaitForResumeTurnTrack as its routine and false
        /// is returned.
        /// </summary>
        public bool ProcessTutorialAction(TutorialAction action, TutorialActionProcessor processor)
        {
            logger.Info("Tutorial process event");

            if (pauseTurnTrack && action is UseCardTutorialAction)
            {
                processor.routine = WaitForResumeTurnTrack();
                return false;
            }

            if (IsActionBlocked(action))
                return true;

            // GetType compares exact types, so only instances of precisely a listed type replace
            // each other; a subclass instance is kept alongside them.
            _triggeredActions.RemoveAll(triggeredAction => triggeredAction.GetType() == action.GetType() &&
                _uniqueActions.Contains(triggeredAction.GetType()));
            _triggeredActions.Add(action);
            return false;
        }

        /// <summary>
        /// Checks the blockers in the order they were added and stops at the first that returns
        /// false. It changes no state.
        /// </summary>
        public bool IsActionBlocked(TutorialAction action)
        {
            foreach (var actionBlocker in _actionBlockers)
            {
                if (!actionBlocker(action))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Polls every frame until pauseTurnTrack becomes false.
        /// </summary>
        protected IEnumerator WaitForResumeTurnTrack()
        {
            logger.Info("[TUTORIAL] Waiting for resume turn track");
            while (pauseTurnTrack)
                yield return null;
            logger.Info("[TUTORIAL] Resumed turn track");
        }

        /// <summary>
        /// Polls once per frame. GetTriggeredAction removes the first action of type T before
        /// condition is tested, so an action that fails the condition is discarded rather than left
        /// for a later wait. A null condition accepts any T.
        /// </summary>
        protected IEnumerator WaitForAction<T>(Func<T, bool> condition) where T : TutorialAction
        {
            T action = null;
            while ((action = GetTriggeredAction<T>()).IsNull() || (condition != null && !condition(action)))
                yield return null;
        }

        protected IEnumerator WaitForAction<T>() where T : TutorialAction
        {
            yield return WaitForAction<T>(null);
        }

        /// <summary>
        /// Find matches with is, so subclasses of T count too. When nothing matches, Find gives
        /// null, Remove(null) changes nothing, and null is returned.
        /// </summary>
        protected T GetTriggeredAction<T>() where T : TutorialAction
        {
            var action = _triggeredActions.Find(triggeredAction => triggeredAction is T);
            _triggeredActions.Remove(action);
            if (!action.IsNull())
                logger.Info(action.ToString());
            return action as T;
        }

        /// <summary>
        /// Removes every queued action of type T. RunTutorial calls it before a wait so that only
        /// actions recorded afterwards can satisfy that wait.
        /// </summary>
        protected void ClearTriggeredActions<T>() where T : TutorialAction
        {
            _triggeredActions.RemoveAll(action => action is T);
        }

        protected void AddActionBlocker(Func<TutorialAction, bool> condition)
        {
            _actionBlockers.Add(condition);
        }

        /// <summary>
        /// Blocks every action of type T and lets all others through. It stays in place until
        /// ClearActionBlockers, which WaitForCardPlayed also calls.
        /// </summary>
        protected void AddActionBlocker<T>() where T : TutorialAction
        {
            AddActionBlocker(requestedAction => !(requestedAction is T));
        }

        /// <summary>
        /// Removes all blockers at once, including those installed by WaitForCardPlayed and by
        /// AddActionBlocker&lt;T&gt;.
        /// </summary>
        protected void ClearActionBlockers()
        {
            _actionBlockers.Clear();
        }
    }
}
