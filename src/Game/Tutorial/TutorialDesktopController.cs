/*
 * Runs the desktop tutorial as one long coroutine that mixes game progress with numbered dialogs,
 * highlights and input locks. RunTutorial lets the game run by setting PauseGameFlow to false
 * until a deal, turn start or particular card play is reported, then sets it to true to hold the
 * game while dialogs are read. Card use is gated by adding a UseCardTutorialAction blocker and
 * later clearing blockers, together with enabling only the hand card meant to be played.
 * TutorialCheckpoint calls with rising numbers mark progress, and the toggles set at the start are
 * undone around CompleteTutorial.
 */
namespace Game.Tutorial
{
	using System;
	using System.Collections;
	using Assets.Game.CoreLogic;
	using CoreLogic;
	using Data;
	using DG.Tweening;
	using global::Shared.Scripts;
	using global::Shared.Scripts.Services;
	using UnityEngine;

	/// <summary>
	/// Desktop variant of TutorialController; desktop-only calls such as dialog moves and
	/// highlights go through _tutorialDesktopUI, while the base class's _tutorialUI is used for the
	/// shared calls.
	/// </summary>
	public class TutorialDesktopController : TutorialController
	{
		private readonly TutorialDesktopUI _tutorialDesktopUI;

		public TutorialDesktopController(TutorialDesktopUI tutorialUI, GameController gameController, GameState gameState, GameTimerService gameTimer, PubSubService pubSub) : base(tutorialUI, gameController, gameState, gameTimer, pubSub)
		{
			// Same object the base constructor receives, kept here with its concrete type so
			// desktop methods can be called without casting.
			_tutorialDesktopUI = tutorialUI;
		}

		/// <summary>
		/// Plays the whole scripted match once; each yield waits for time, frames, a dismissed
		/// dialog or a reported game step, so the steps run strictly in order and a step the player
		/// never performs leaves the coroutine waiting there.
		/// </summary>
		public override IEnumerator RunTutorial()
		{
			// Step 0 under the start key; the lines after it lock guard-target cancelling and card
			// dragging and block card use until the first play step clears the blockers.
			SetupTutorialStep(0, "tut_start", false);
			_tutorialDesktopUI.TogglePlayingTutorial(true);
			_tutorialDesktopUI.PreventGuardTargetCancel(true);
			_tutorialDesktopUI.TogglePreventCardDrag(true);
			this.AddActionBlocker<UseCardTutorialAction>();
			// Held so the opening dialogs appear before any cards are dealt.
			_gameController.PauseGameFlow = true;

			yield return new WaitForSeconds(0.2f);

			_tutorialDesktopUI.ShowDialog();

			// Shows dialogs 1 through 3 in turn; the next single dialog below is 4.
			yield return _tutorialDesktopUI.WaitForDialogs(1, 3);

			_gameController.PauseGameFlow = false;

			// Unpausing for five frames lets the game advance toward its deal, then it is held
			// again while WaitForCardDeal waits for the deal to be reported.
			yield return new WaitForFrames(5);
			_gameController.PauseGameFlow = true;
			yield return WaitForCardDeal();
			_tutorialDesktopUI.TogglePlayerCardHighlight(0, true);

			yield return _tutorialDesktopUI.WaitForDialog(4);
			yield return _tutorialDesktopUI.WaitForDialog(5);

			// Released again for the next deal; the hand is disabled right after it so nothing can
			// be played during the card-info steps.
			_gameController.PauseGameFlow = false;
			yield return WaitForCardDeal();
			_tutorialDesktopUI.DisablePlayerHand();
			yield return this.WaitForAction<PlayerTurnStartTutorialAction>();

			_tutorialDesktopUI.ShowActionMessage(6, 0.6f); // Show action message: Open card description
			TutorialCheckpoint(10, "tut_cardinfo");
			yield return WaitForCardOpened(CardData.eType.Priest);
			// Card info is kept open while dialogs 7, 8 and 81 point at its description and
			// number, and closing is allowed again only when the player is asked to close it.
			_tutorialUI.TogglePreventCardInfoClosing(true);
			yield return _tutorialDesktopUI.MoveDialogWithX(0.5f, 0.49f, 0.5f);
			_tutorialDesktopUI.ToggleCardDescriptionHighlight(true);

			yield return _tutorialDesktopUI.WaitForDialog(7);

			_tutorialDesktopUI.ToggleCardDescriptionHighlight(false);
			yield return _tutorialDesktopUI.MoveDialogWithX(0.5f, 0.691f, 0.5f);
			_tutorialDesktopUI.ToggleCardNumberHighlight(true);

			yield return _tutorialDesktopUI.WaitForDialog(8);

			_tutorialDesktopUI.ToggleCardNumberHighlight(false);
			// The all-1f call follows most sections in this script that shifted the dialog aside.
			yield return _tutorialDesktopUI.MoveDialogWithX(1f, 1f, 1f);

			yield return _tutorialDesktopUI.WaitForDialog(81);

			_tutorialUI.TogglePreventCardInfoClosing(false);
			_tutorialDesktopUI.ShowActionMessage(9, 0.6f); // Show action message: Close card description
			yield return WaitForCardClosed(CardData.eType.Priest, false);
			TutorialCheckpoint(20, "tut_cardplay");
			_tutorialDesktopUI.ShowActionMessage(10, 0.6f); // Show action message: Play Priest
			// Blockers are cleared and the hand enabled, then card 1 is disabled, leaving card 0
			// (highlighted since the deal) as the only playable card while the AI HUD is
			// highlighted.
			_tutorialDesktopUI.EnablePlayerHand();
			ClearActionBlockers();

			_tutorialDesktopUI.ToggleAIHUDHighlight(true);
			_tutorialDesktopUI.DisablePlayerHandCard(1);
			// The target-select message is shown only once the Priest dialog has opened, and the
			// highlights are removed only after the Priest play is reported.
			yield return WaitForPriestDialogOpened();
			_tutorialDesktopUI.ShowActionMessage(11, 0.6f); // Show action message: Select target card
			yield return WaitForCardPlayed(CardData.eType.Priest);
			_tutorialDesktopUI.EnablePlayerHand();
			_tutorialDesktopUI.TogglePlayerCardHighlight(0, false);
			_tutorialDesktopUI.ToggleAIHUDHighlight(false);

			// After the Priest resolves the hand is locked and the game held so dialog 12 can
			// point at the player HUD.
			_tutorialDesktopUI.DisablePlayerHand();
			_gameController.PauseGameFlow = true;
			_tutorialDesktopUI.TogglePlayerHUDHighlight(true);

			yield return _tutorialDesktopUI.WaitForDialog(12);
			_tutorialDesktopUI.TogglePlayerHUDHighlight(false);
			TutorialCheckpoint(30, "tut_moveinfo");
			_gameController.PauseGameFlow = false;
			// The game runs again until this Guard play is reported, with 7 passed through as the
			// extra argument.
			yield return WaitForCardPlayed(CardData.eType.Guard, 7);

			yield return new WaitForSeconds(0.2f);

			// Move info is kept open and its auto-close stopped before pausing, so the move dialog
			// stays on screen for dialogs 13 to 18.
			_tutorialDesktopUI.TogglePreventMoveInfoClosing(true);
			_tutorialDesktopUI.StopAutoCloseOfMoveDialog();
			_gameController.PauseGameFlow = true;

			yield return _tutorialDesktopUI.WaitForDialog(13);
			yield return _tutorialDesktopUI.MoveDialogWithX(0.5f, 0.483f, 0.5f);
			_tutorialDesktopUI.ToggleMoveInfoHighlight(true);

			yield return _tutorialDesktopUI.WaitForDialog(14);
			_tutorialDesktopUI.ToggleMoveInfoHighlight(false);
			// Segments 0, 1 and 2 are lit one at a time for dialogs 15, 16 and 17, then segment 1
			// again for 18; only one is lit at any moment in this run.
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(0, true);

			yield return _tutorialDesktopUI.WaitForDialog(15);
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(0, false);
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(1, true);

			yield return _tutorialDesktopUI.WaitForDialog(16);
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(1, false);
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(2, true);

			yield return _tutorialDesktopUI.WaitForDialog(17);
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(2, false);
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(1, true);

			yield return _tutorialDesktopUI.WaitForDialog(18);
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(1, false);

			// All three segments are lit while waiting for the player to cycle the move
			// description, then all are unlit before the dialog moves back.
			_tutorialDesktopUI.ShowActionMessage(181, 0.6f);
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(0, true);
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(1, true);
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(2, true);
			yield return this.WaitForAction<MoveDescriptionCycledTutorialAction>();
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(0, false);
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(1, false);
			_tutorialDesktopUI.ToggleMoveInfoSegmentHighlight(2, false);

			yield return _tutorialDesktopUI.MoveDialogWithX(1f, 1f, 1f);
			_tutorialDesktopUI.ShowActionMessage(182, 0.6f);
			_tutorialDesktopUI.TogglePreventMoveInfoClosing(false);
			yield return WaitForCardClosed(CardData.eType.Guard, false);
			TutorialCheckpoint(40, "tut_handmaid");
			// The recorded cycle trigger is cleared once the move info closes, and card use is
			// blocked again before the next turn.
			this.ClearTriggeredActions<MoveDescriptionCycledTutorialAction>();
			this.AddActionBlocker<UseCardTutorialAction>();

			yield return new WaitForSeconds(0.5f);

			_gameController.PauseGameFlow = false;

			yield return new WaitForSeconds(1.5f);
			_tutorialDesktopUI.ShowActionMessage(19, 0.6f); // Show action message: Waiting for turn
			// The hand is disabled right after the deal, and turn-start triggers are cleared so an
			// earlier recorded turn start does not end the wait below.
			yield return WaitForCardDeal();
			_tutorialDesktopUI.DisablePlayerHand();
			this.ClearTriggeredActions<PlayerTurnStartTutorialAction>();
			yield return this.WaitForAction<PlayerTurnStartTutorialAction>();
			// The Princess in card 1 is only opened and explained; the highlight then moves to
			// card 0, the Handmaid the player will play.
			_tutorialDesktopUI.TogglePlayerCardHighlight(1, true);
			yield return WaitForCardOpened(CardData.eType.Princess);
			yield return _tutorialDesktopUI.WaitForDialog(20);
			_tutorialDesktopUI.ShowActionMessage(21, 0.6f); // Show action message: Close card description
			yield return WaitForCardClosed(CardData.eType.Princess, false);
			yield return new WaitForSeconds(0.6f);
			_tutorialDesktopUI.ShowActionMessage(22, 0.6f); // Show action message: Open second card
			_tutorialDesktopUI.TogglePlayerCardHighlight(0, true);
			_tutorialDesktopUI.TogglePlayerCardHighlight(1, false);
			yield return WaitForCardOpened(CardData.eType.Handmaid);
			_tutorialDesktopUI.ToggleCardDescriptionHighlight(true);
			_tutorialDesktopUI.ShowActionMessage(23, 0.6f); // Show action message: Close card description
			yield return WaitForCardClosed(CardData.eType.Handmaid, false);
			_tutorialDesktopUI.ToggleCardDescriptionHighlight(false);
			yield return new WaitForSeconds(0.5f);
			_tutorialDesktopUI.ShowActionMessage(24, 0.6f); // Show action message: Play handmaid
			// Only card 0 is enabled after the blockers are cleared, so the Handmaid is the single
			// playable card.
			ClearActionBlockers();
			_tutorialDesktopUI.EnablePlayerHandCard(0);
			_tutorialDesktopUI.TogglePlayerHUDHighlight(true);

			yield return WaitForCardPlayed(CardData.eType.Handmaid);
			_tutorialDesktopUI.TogglePlayerHUDHighlight(false);

			// The Priest wait follows with nothing new unlocked, and its move dialog is kept open
			// at the next checkpoint.
			yield return WaitForCardPlayed(CardData.eType.Priest);

			TutorialCheckpoint(50, "tut_kingswap");

			yield return new WaitForSeconds(0.2f);

			// StopAutoCloseOfMoveDialog is paired with the explicit CloseMoveDialog after dialogs
			// 25 and 26 are read.
			_tutorialDesktopUI.StopAutoCloseOfMoveDialog();
			_gameController.PauseGameFlow = true;
			this.AddActionBlocker<UseCardTutorialAction>();

			yield return _tutorialDesktopUI.WaitForDialogs(25, 26);

			_tutorialDesktopUI.CloseMoveDialog();
			_gameController.PauseGameFlow = false;
			yield return WaitForCardDeal();
			// Same lock-then-wait pattern as before: disable the new hand, clear old turn-start
			// triggers, then wait for the next turn.
			_tutorialDesktopUI.DisablePlayerHand();
			this.ClearTriggeredActions<PlayerTurnStartTutorialAction>();
			yield return this.WaitForAction<PlayerTurnStartTutorialAction>();

			_tutorialDesktopUI.ShowActionMessage(27, 0.6f); // Show action message: Open King card
			_tutorialDesktopUI.TogglePlayerCardHighlight(1, true);
			yield return WaitForCardOpened(CardData.eType.King);
			_tutorialDesktopUI.TogglePlayerCardHighlight(1, false);
			_tutorialDesktopUI.ToggleCardDescriptionHighlight(true);
			yield return _tutorialDesktopUI.WaitForDialog(28);
			_tutorialDesktopUI.ShowActionMessage(29, 0.6f); // Show action message: Close card description
			_tutorialDesktopUI.ToggleCardDescriptionHighlight(false);
			yield return WaitForCardClosed(CardData.eType.King, false);
			yield return _tutorialDesktopUI.WaitForDialog(30);
			ClearActionBlockers();
			// Card 1, the King opened above, is enabled alone after the blockers are cleared.
			_tutorialDesktopUI.EnablePlayerHandCard(1);
			_tutorialDesktopUI.ShowActionMessage(31, 0.6f); // Show action message: Play King card
			_tutorialDesktopUI.TogglePlayerCardHighlight(1, true);
			_tutorialDesktopUI.ToggleAIHUDHighlight(true);
			yield return WaitForCardPlayed(CardData.eType.King);
			_tutorialDesktopUI.ToggleAIHUDHighlight(false);
			TutorialCheckpoint(60, "tut_deckinfo");
			// Five frames pass after the King play before the game is held, then one more second
			// before the deck is highlighted.
			yield return new WaitForFrames(5);
			_gameController.PauseGameFlow = true;
			yield return new WaitForSeconds(1f);
			_tutorialDesktopUI.ToggleDeckHighlight(true);
			_tutorialDesktopUI.MoveDialog(0.758f);
			yield return _tutorialDesktopUI.WaitForDialogs(32, 34);

			_gameController.PauseGameFlow = false;
			yield return new WaitForSeconds(0.2f);

			// The deck highlight and dialog offset are undone only after the game has run for 0.2
			// s.
			_tutorialDesktopUI.ToggleDeckHighlight(false);
			_tutorialDesktopUI.MoveDialog(1f);
			TutorialCheckpoint(70, "tut_prince_discard");
			yield return WaitForCardPlayed(CardData.eType.Prince);

			yield return new WaitForSeconds(0.2f);

			// Move info is held open for dialog 35, then released and closed by hand.
			_tutorialDesktopUI.TogglePreventMoveInfoClosing(true);
			_tutorialDesktopUI.StopAutoCloseOfMoveDialog();

			yield return _tutorialDesktopUI.WaitForDialog(35);

			_tutorialDesktopUI.TogglePreventMoveInfoClosing(false);
			_tutorialDesktopUI.CloseMoveDialog();

			// Guard targets are limited with 6 from here until ReenableGuardTargets runs after the
			// round-win dialogs.
			_tutorialDesktopUI.DisableOtherGuardTargets(6);

			// Two deals pass before the next turn, and the hand is disabled after each so neither
			// new card can be played early.
			yield return WaitForCardDeal();
			_tutorialDesktopUI.DisablePlayerHand();
			yield return WaitForCardDeal();
			_tutorialDesktopUI.DisablePlayerHand();

			this.ClearTriggeredActions<PlayerTurnStartTutorialAction>();
			yield return this.WaitForAction<PlayerTurnStartTutorialAction>();

			TutorialCheckpoint(80, "tut_guard_knockout");
			// Card use stays blocked while dialogs 36 and 37 are read, then is unblocked with only
			// card 0 enabled.
			this.AddActionBlocker<UseCardTutorialAction>();

			yield return _tutorialDesktopUI.WaitForDialogs(36, 37);

			_tutorialDesktopUI.TogglePlayerCardHighlight(0, true);
			_tutorialDesktopUI.ShowActionMessage(38, 0.6f); // Show action message: Play Guard
			ClearActionBlockers();
			_tutorialDesktopUI.ToggleAIHUDHighlight(true);
			_tutorialDesktopUI.EnablePlayerHandCard(0);

			// Dialog depth is raised once the guard target dialog opens and reset after the Guard
			// play is reported.
			yield return WaitForGuardTargetDialogOpened();
			_tutorialDesktopUI.SetDialogDepth(9f);

			yield return WaitForCardPlayed(CardData.eType.Guard);
			TutorialCheckpoint(90, "tut_round_win");
			_tutorialDesktopUI.ToggleAIHUDHighlight(false);
			_tutorialDesktopUI.ResetDialogDepth();
			_gameController.PauseGameFlow = true;
			_tutorialDesktopUI.StopAutoCloseOfMoveDialog();

			yield return _tutorialDesktopUI.WaitForDialog(39);

			_tutorialDesktopUI.CloseMoveDialog();
			// The dialog moves toward the hearts only after a heart has been earned.
			yield return this.WaitForAction<HeartEarnedTutorialAction>();
			yield return _tutorialDesktopUI.MoveDialogWithX(0.55f, 0.371f, 1f);
			_tutorialDesktopUI.ToggleHeartContainerHighlight(true);
			yield return _tutorialDesktopUI.WaitForDialogs(40, 42);
			yield return _tutorialDesktopUI.MoveDialogWithX(1f, 1f, 1f);
			_tutorialDesktopUI.ToggleHeartContainerHighlight(false);
			_gameController.PauseGameFlow = false;
			_tutorialDesktopUI.ReenableGuardTargets();
			// The dialog is hidden through the round end, and card use is blocked across the two
			// deals of the new round.
			_tutorialDesktopUI.HideDialog();
			yield return WaitForRoundEnd();
			this.AddActionBlocker<UseCardTutorialAction>();
			yield return WaitForCardDeal();
			_tutorialDesktopUI.DisablePlayerHand();
			yield return WaitForCardDeal();
			_tutorialDesktopUI.DisablePlayerHand();

			this.ClearTriggeredActions<PlayerTurnStartTutorialAction>();
			yield return this.WaitForAction<PlayerTurnStartTutorialAction>();
			// The dialog hidden at round end is shown again for the next checkpoint.
			_tutorialDesktopUI.ShowDialog();
			TutorialCheckpoint(100, "tut_stars");
			yield return _tutorialDesktopUI.WaitForDialog(43);
			_tutorialDesktopUI.ShowActionMessage(44, 0.6f); // Show action message: Open new card
			_tutorialDesktopUI.TogglePlayerCardHighlight(0, true);
			yield return WaitForCardOpened(CardData.eType.Guard);
			_tutorialDesktopUI.TogglePlayerCardHighlight(0, false);
			// The stars are highlighted only after the new Guard card has been opened.
			yield return _tutorialDesktopUI.MoveDialogWithX(0.5f, 0.41f, 0.5f);
			_tutorialDesktopUI.ToggleStarsHighlight(true);

			yield return _tutorialDesktopUI.WaitForDialogs(45, 47);

			_tutorialDesktopUI.ShowActionMessage(48, 0.6f); // Show action message: Close card
			_tutorialDesktopUI.ToggleStarsHighlight(false);
			yield return WaitForCardClosed(CardData.eType.Guard, true);
			TutorialCheckpoint(110, "tut_bankinfo");
			// The dialog moves for the bank section straight from its stars position, without the
			// usual all-1f reset.
			yield return _tutorialDesktopUI.MoveDialogWithX(1f, 0.636f, 1f);
			_tutorialDesktopUI.ToggleBankHighlight(true);

			yield return _tutorialDesktopUI.WaitForDialogs(49, 50);

			_tutorialDesktopUI.ShowActionMessage(51, 0.6f); // Show action message: Play Guard
			_tutorialDesktopUI.ToggleBankHighlight(false);
			_tutorialDesktopUI.MoveDialog(1f);
			TutorialCheckpoint(120, "tut_guard_guess_fail");
			_tutorialDesktopUI.ToggleAIHUDHighlight(true);
			_tutorialDesktopUI.TogglePlayerCardHighlight(0, true);
			// Guard targets are limited with 1 and only card 0 is enabled; the whole hand is
			// enabled again once the guard target dialog opens.
			_tutorialDesktopUI.DisableOtherGuardTargets(1);
			ClearActionBlockers();
			_tutorialDesktopUI.EnablePlayerHandCard(0);

			yield return WaitForGuardTargetDialogOpened();
			_tutorialDesktopUI.SetDialogDepth(9f);
			_tutorialDesktopUI.EnablePlayerHand();

			yield return WaitForCardPlayed(CardData.eType.Guard);
			_tutorialDesktopUI.ResetDialogDepth();

			yield return new WaitForSeconds(0.2f);

			// The highlights and guard-target limit are removed before the game is held for dialog
			// 52.
			_tutorialDesktopUI.StopAutoCloseOfMoveDialog();
			_tutorialDesktopUI.ToggleAIHUDHighlight(false);
			_tutorialDesktopUI.TogglePlayerCardHighlight(0, false);
			_tutorialDesktopUI.ReenableGuardTargets();
			_gameController.PauseGameFlow = true;

			yield return _tutorialDesktopUI.WaitForDialog(52);

			_tutorialDesktopUI.CloseMoveDialog();
			_tutorialDesktopUI.HideDialog();
			_gameController.PauseGameFlow = false;
			// The Handmaid play is awaited while the game runs, after which card use is blocked
			// for the next deal.
			yield return WaitForCardPlayed(CardData.eType.Handmaid);

			yield return new WaitForSeconds(0.2f);

			this.AddActionBlocker<UseCardTutorialAction>();
			yield return WaitForCardDeal();
			_tutorialDesktopUI.DisablePlayerHand();
			this.ClearTriggeredActions<PlayerTurnStartTutorialAction>();
			yield return this.WaitForAction<PlayerTurnStartTutorialAction>();

			TutorialCheckpoint(130, "tut_countess_bluff");
			_tutorialDesktopUI.ShowDialog();
			yield return _tutorialDesktopUI.WaitForDialogs(53, 54);
			_tutorialDesktopUI.ShowActionMessage(55, 0.6f); // Show action message: Play Countess
			_tutorialDesktopUI.TogglePlayerCardHighlight(0, true);
			_tutorialDesktopUI.TogglePlayerHUDHighlight(true);
			ClearActionBlockers();
			_tutorialDesktopUI.EnablePlayerHandCard(0);
			// The Countess highlights are removed once it is played, then the game runs until a
			// Guard play passing 5 is reported.
			yield return WaitForCardPlayed(CardData.eType.Countess);
			_tutorialDesktopUI.TogglePlayerCardHighlight(0, false);
			_tutorialDesktopUI.TogglePlayerHUDHighlight(false);

			yield return WaitForCardPlayed(CardData.eType.Guard, 5);
			_gameController.PauseGameFlow = true;

			yield return new WaitForSeconds(0.2f);

			_tutorialDesktopUI.StopAutoCloseOfMoveDialog();
			yield return _tutorialDesktopUI.WaitForDialogs(56, 57);
			_tutorialDesktopUI.CloseMoveDialog();
			_gameController.PauseGameFlow = false;
			yield return WaitForCardDeal();

			_tutorialDesktopUI.DisablePlayerHand();
			this.ClearTriggeredActions<PlayerTurnStartTutorialAction>();
			yield return this.WaitForAction<PlayerTurnStartTutorialAction>();
			this.AddActionBlocker<UseCardTutorialAction>();

			ClearActionBlockers();
			// Only card 1 is enabled for the Prince, with the player HUD highlighted until that
			// play is reported.
			_tutorialDesktopUI.ShowActionMessage(59, 0.6f); // Show action message: Play Prince
			_tutorialDesktopUI.TogglePlayerHUDHighlight(true);
			_tutorialDesktopUI.TogglePlayerCardHighlight(1, true);
			_tutorialDesktopUI.EnablePlayerHandCard(1);
			yield return WaitForCardPlayed(CardData.eType.Prince, -1, true);
			_tutorialDesktopUI.TogglePlayerHUDHighlight(false);
			_tutorialDesktopUI.HideDialog();
			// The hand is locked after the next deal, and the blockers are cleared before a second
			// Prince play is awaited.
			yield return WaitForCardDeal();
			_tutorialUI.DisablePlayerHand();
			ClearActionBlockers();

			yield return WaitForCardPlayed(CardData.eType.Prince, -1, true);

			yield return new WaitForSeconds(0.2f);

			// Card use is blocked again across two deals, each followed by a hand lock, before the
			// final turn.
			this.AddActionBlocker<UseCardTutorialAction>();
			yield return WaitForCardDeal();
			_tutorialDesktopUI.DisablePlayerHand();
			yield return WaitForCardDeal();
			_tutorialDesktopUI.DisablePlayerHand();

			this.ClearTriggeredActions<PlayerTurnStartTutorialAction>();
			yield return this.WaitForAction<PlayerTurnStartTutorialAction>();

			TutorialCheckpoint(140, "tut_baron_knockout");
			_tutorialDesktopUI.ShowDialog();
			_tutorialDesktopUI.ShowActionMessage(60, 0.6f); // Show action message: Open Baron
			_tutorialDesktopUI.TogglePlayerCardHighlight(1, true);
			// The Baron in card 1 is opened and explained before it is enabled alone for play
			// against the highlighted AI HUD.
			yield return WaitForCardOpened(CardData.eType.Baron);
			_tutorialDesktopUI.ToggleCardDescriptionHighlight(true);
			yield return _tutorialDesktopUI.WaitForDialog(61);
			_tutorialDesktopUI.ToggleCardDescriptionHighlight(false);
			_tutorialDesktopUI.ShowActionMessage(62, 0.6f); // Show action message: Close Baron
			yield return WaitForCardClosed(CardData.eType.Baron, false);
			_tutorialDesktopUI.ToggleAIHUDHighlight(true);
			ClearActionBlockers();
			_tutorialDesktopUI.EnablePlayerHandCard(1);
			yield return WaitForCardPlayed(CardData.eType.Baron);
			_tutorialDesktopUI.ToggleAIHUDHighlight(false);

			TutorialCheckpoint(150, "tut_complete");
			// The game is held while the hearts are highlighted for dialogs 63 and 64, then
			// released.
			_gameController.PauseGameFlow = true;
			_tutorialDesktopUI.ToggleHeartContainerHighlight(true);
			yield return _tutorialDesktopUI.WaitForDialogs(63, 64);
			_tutorialDesktopUI.ToggleHeartContainerHighlight(false);
			_gameController.PauseGameFlow = false;
			// The tutorial-mode and guard-cancel toggles set at the start are turned off before
			// the dialog is disabled, and card dragging is restored only after CompleteTutorial.
			_tutorialDesktopUI.TogglePlayingTutorial(false);
			_tutorialDesktopUI.PreventGuardTargetCancel(false);

			yield return _tutorialDesktopUI.DisableDialog();

			CompleteTutorial();
			_tutorialDesktopUI.TogglePreventCardDrag(false);
		}
	}
}
