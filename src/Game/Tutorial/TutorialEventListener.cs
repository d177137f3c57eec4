/*
 * Connects the game's action and event pipelines to a TutorialController. Card-use actions and a
 * fixed set of game and UI events are wrapped as tutorial actions and passed to the controller,
 * which can refuse queued actions through its blockers or supply a routine for processing them.
 */
namespace Game.Tutorial
{
	using System.Collections;
	using CoreLogic;
	using UI.Events;

	public class TutorialEventListener : IGameActionHandler, IGameEventHandler
	{
		private TutorialController _tutorialController;

		public TutorialEventListener(TutorialController tutorialController)
		{
			_tutorialController = tutorialController;
		}

		/// <summary>
		/// Each queued action is checked against the controller's blockers; any action other than
		/// UseCardAction converts to null, and that null is what IsActionBlocked receives.
		/// </summary>
		public bool CanQueueAction(IGameAction action)
		{
			TutorialAction tutorialAction = ConvertAction(action);
			return !_tutorialController.IsActionBlocked(tutorialAction);
		}

		/// <summary>
		/// Returns false and leaves processor untouched for actions that do not convert; otherwise
		/// the controller's result is returned and the routine on the new TutorialActionProcessor
		/// is copied onto the game's processor as it is.
		/// </summary>
		public bool ProcessAction(IGameAction action, GameActionProcessor processor)
		{
			TutorialAction tutorialAction = ConvertAction(action);
			if (tutorialAction == null)
			{
				return false;
			}

			TutorialActionProcessor tutorialProcessor = new TutorialActionProcessor();
			bool result = _tutorialController.ProcessTutorialAction(tutorialAction, tutorialProcessor);
			processor.routine = tutorialProcessor.routine;

			return result;
		}

		public IEnumerator ProcessGameEvent(IGameEvent gameEvent)
		{
			TutorialAction tutorialAction = ConvertEvent(gameEvent);
			if (tutorialAction == null)
			{
				yield break;
			}

			// The controller's return value is ignored for events, and the coroutine yields once
			// more after handing the action over.
			_tutorialController.ProcessTutorialAction(tutorialAction, new TutorialActionProcessor());

			yield return null;
		}

		private TutorialAction ConvertEvent(IGameEvent gameEvent)
		{
			// The checks are separate ifs, so an event matching several of these types ends as the
			// last match, and an event matching none gives null.
			TutorialAction tutorialAction = null;
			if (gameEvent is ToggleCardEvent)
			{
				tutorialAction = new ToggleCardTutorialAction(gameEvent as ToggleCardEvent);
			}

			if (gameEvent is ToggleEventLogEvent)
			{
				tutorialAction = new ToggleEventLogTutorialAction(gameEvent as ToggleEventLogEvent);
			}

			if (gameEvent is GuardTargetDialogOpenedEvent)
			{
				tutorialAction = new GuardTargetDialogOpenedTutorialAction();
			}

			if (gameEvent is TogglePriestViewDialogEvent)
			{
				tutorialAction = new TogglePriestViewDialogTutorialAction(gameEvent as TogglePriestViewDialogEvent);
			}

			if (gameEvent is RoundEndEvent)
			{
				tutorialAction = new RoundEndTutorialAction();
			}

			if (gameEvent is MoveDescriptionCycledEvent)
			{
				tutorialAction = new MoveDescriptionCycledTutorialAction();
			}

			if (gameEvent is CardDealEvent)
			{
				tutorialAction = new CardDealTutorialAction();
			}

			if (gameEvent is HeartEarnedEvent)
			{
				tutorialAction = new HeartEarnedTutorialAction();
			}

			if (gameEvent is PlayerTurnStartEvent)
			{
				tutorialAction = new PlayerTurnStartTutorialAction();
			}

			return tutorialAction;
		}

		private TutorialAction ConvertAction(IGameAction action)
		{
			// Only UseCardAction is converted; every other action gives null.
			TutorialAction tutorialAction = null;
			if (action is UseCardAction)
			{
				tutorialAction = new UseCardTutorialAction(action as UseCardAction);
			}

			return tutorialAction;
		}
	}
}
