namespace LoveLetter.Scenes.Desktop
{
	using Assets.Game.CoreLogic;
	using Game.Scenes;
	using Game.Tutorial;
	using Game.UI;
	using Game.UI.Events;
	using UnityEngine;
	using UnityEngine.UI;
	using System.Collections;

	/// <summary>
	/// Root for the desktop version of game scene.
	/// </summary>
	public class LLGameDesktopRoot : LLGameRoot
	{
		/// <summary>
		/// Sets up a tutorial and starts it.
		/// </summary>
		/// <param name="gameState">The game state.</param>
		/// <param name="cardInfoViewRoot">The card info dialog root.</param>
		/// <param name="moveViewRoot">The move dialog root.</param>
		/// <param name="guardSelectRoot">The guard select dialog root.</param>
		/// <returns>The tutorial setup coroutine.</returns>
		protected override IEnumerator SetupTutorial(GameState gameState, LLCardInfoDialogRoot cardInfoViewRoot, LLMoveViewDialogRoot moveViewRoot, LLGuardSelectDialogRoot guardSelectRoot)
		{
			// Takes the first PlayerHand found under this root; the tutorial UI is built around
			// that hand.
			PlayerHand playerHand = GetComponentInChildren<PlayerHand>();

			TutorialDesktopUI tutorialUI = new TutorialDesktopUI(this, _localisationService, _director, _playerTutorialHUD, _aiTutorialHUD, playerHand, cardInfoViewRoot, moveViewRoot, guardSelectRoot, _deck, _bank, _logButton);
			TutorialDesktopController tutorialController = new TutorialDesktopController(tutorialUI, _gameController, gameState, _gameTimerService, _pubSub); // listens to game events, and triggers tutorial events
			TutorialEventListener tutorialListener = new TutorialEventListener(tutorialController); // directs game events towards the tutorial itself
			
			// The listener is registered with both the game event and action pipelines so the
			// tutorial sees events and player actions.
			GameEventController.AddHandler(tutorialListener);
			_gameController.AddActionHandler(tutorialListener);

            // Wait for any new information to come through
            yield return tutorialController.SetupTutorial();

            StartCoroutine(tutorialController.RunTutorial());
		}

		/// <summary>
		/// Handles when the game gains or loses focus.
		/// This triggers the in-game timer to start only when the game has focus.
		/// </summary>
		/// <param name="hasFocus">If the game has focus..</param>
		protected override void OnApplicationFocus(bool hasFocus)
		{
			// With the setting on, the base class handles focus; otherwise the timer is blocked
			// while focus is lost and unblocked when it returns.
			if(PlayerPrefs.HasKey("pause_when_out_of_focus") && PlayerPrefs.GetInt("pause_when_out_of_focus") == 1)
			{
				base.OnApplicationFocus(hasFocus);
			}
			else
			{  
				if(hasFocus)
				{
					// Blockers are added and removed in pairs, so each focus loss must be matched
					// by a regain.
					_gameTimerService.RemoveTimerBlocker();
				}
				else
				{
					_gameTimerService.AddTimerBlocker();
				}
			}
		}
	}
}
