/*
 * Collects the game's HUDs, hand, card and move dialogs, guard dialog and scene elements so
 * tutorial steps can drive them through simple calls. These calls cover the tutorial dialog,
 * localised message keys, highlights, card enabling and dialog locks. SetupUI has to finish as a
 * coroutine before any dialog or depth method is used, because it assigns _tutorialDialog and
 * _dialogCamera and records the camera depth that ResetDialogDepth restores. Message methods build
 * a key from a prefix and a number, and the blocking variants wait on the dialog's routine for
 * each message. The stored current step is what ExitGame passes to the game root when pausing.
 */
using DG.Tweening;
using Shared.Scripts.Services;
using System.Collections;
using UnityEngine;
using LoveLetter.Scenes;

namespace Game.Tutorial
{
	public class TutorialUI
	{
		protected Game.Scenes.LLGameRoot _gameRoot;
		protected SceneDirector _director;
		protected LLTutorialDialogRoot _tutorialDialog;
		protected PlayerHUD _playerHUD, _aiHUD;
		protected Game.UI.PlayerHand _playerHand;
		protected Game.Localisation.LLLocalisationService _localisationService;
		protected LLCardInfoDialogRoot _cardInfoView;
		protected LLMoveViewDialogRoot _moveInfoView;
		protected LLGuardSelectDialogRoot _guardSelectDialog;
		protected RectTransform _deck, _bank, _logButton;
		protected Camera _dialogCamera;
		/// <summary>
		/// Captured once in SetupUI, before any SetDialogDepth call can change it, so
		/// ResetDialogDepth can return to the scene's own depth.
		/// </summary>
		protected float _originalCameraDepth;
		/// <summary>
		/// Kept up to date by UpdateCurrentTutorialStep and handed to PauseGame by ExitGame.
		/// </summary>
		protected TutorialStep _currentStep;

		/// <summary>
		/// The message number is appended directly to a prefix: message 3 becomes "tut_msg3", or
		/// "tut_msg_pc3" for the PC variant.
		/// </summary>
		protected readonly string _tutorialMsgPrefixPC = "tut_msg_pc";
		protected readonly string _defaultMsgPrefix = "tut_msg";
		public TutorialUI(Game.Scenes.LLGameRoot gameRoot, Game.Localisation.LLLocalisationService localisationService, SceneDirector director, PlayerHUD playerHUD, PlayerHUD aiHUD, Game.UI.PlayerHand playerHand, LLCardInfoDialogRoot cardInfoRoot, LLMoveViewDialogRoot moveViewRoot, LLGuardSelectDialogRoot guardSelect, RectTransform deck, RectTransform bank, RectTransform logButton)
		{
			_gameRoot = gameRoot;
			_localisationService = localisationService;
			_director = director;
			_playerHUD = playerHUD;
			_aiHUD = aiHUD;
			_playerHand = playerHand;
			_cardInfoView = cardInfoRoot;
			_moveInfoView = moveViewRoot;
			_guardSelectDialog = guardSelect;
			_deck = deck;
			_bank = bank;
			_logButton = logButton;
		}

		/// <summary>
		/// Defines whether or not the player can currently interact with cards
		/// </summary>
		public void TogglePlayingTutorial(bool playing)
		{
			_playerHand.PlayingTutorial = playing;
		}

		/// <summary>
		/// Yields the scene load and then the root's Ready before touching the dialog. Hide(0)
		/// hides it instantly. Waiting for localisation last means that, once this coroutine
		/// completes, SetDialogMessage can look up terms.
		/// </summary>
		public virtual IEnumerator SetupUI()
		{
			var tutorialDialogScene = _director.AddNewScene<LLTutorialDialogRoot>();
			yield return tutorialDialogScene;
			yield return tutorialDialogScene.Root.Ready;
			_tutorialDialog = tutorialDialogScene.Root;
			_tutorialDialog.Init(this);
			_tutorialDialog.Hide(0);
			_dialogCamera = _tutorialDialog.GetComponent<Camera>();
			_originalCameraDepth = _dialogCamera.depth;

			yield return _localisationService.Ready;
		}

		/// <summary>
		/// On standalone builds the PC key is used only if that term exists, otherwise the default.
		/// For example, message 5 uses "tut_msg_pc5" when defined and "tut_msg5" otherwise, and
		/// non-standalone builds always use the default.
		/// </summary>
		public void SetDialogMessage(int msgNum, float transitionDuration = 0.6f)
		{
			string prefix = _defaultMsgPrefix;

			if (CalmeFenGlobalSettings.platformInfo.isStandalone && _localisationService.TermExists(_tutorialMsgPrefixPC + msgNum))
			{
				prefix = _tutorialMsgPrefixPC;
			}
			_tutorialDialog.SetText(prefix + msgNum, transitionDuration);
		}

		public void ShowDialog()
		{
			_tutorialDialog.Show();
		}
		public void HideDialog()
		{
			_tutorialDialog.Hide(0.5f);
		}
		public IEnumerator DisableDialog()
		{
			yield return _tutorialDialog.DisableDialog();
		}

		/// <summary>
		/// shows a message in the dialog box and doesn't wait for the user to continue
		/// </summary>
		public void ShowActionMessage(int msgNum, float transitionDuration = 0.6f)
		{
			SetDialogMessage(msgNum, transitionDuration);
		}

		/// <summary>
		/// Shows the message with the default 0.6 s transition and does not continue until the
		/// dialog's blocking routine ends.
		/// </summary>
		public IEnumerator WaitForDialog(int msgNum)
		{
			SetDialogMessage(msgNum);
			yield return _tutorialDialog.RunBlockingRoutine();
		}

		/// <summary>
		/// The range is inclusive and shown one message at a time, so 3 to 5 shows 3, 4 and 5. A
		/// start greater than the end shows nothing.
		/// </summary>
		public IEnumerator WaitForDialogs(int startMsgNum, int endMsgNum)
		{
			for (int i = startMsgNum; i <= endMsgNum; i++)
			{
				yield return WaitForDialog(i);
			}
		}

		/// <summary>
		/// default move positions are top and bottom, but other tut steps may override to keep the strings definitions simpler
		/// </summary>
		public virtual void MoveDialog(float yPosPercent)
		{
			_tutorialDialog.MoveDialog(yPosPercent, 0.5f);
		}

		/// <summary>
		/// The dialog camera's depth sets its draw order among cameras, so raising it draws the
		/// dialog over other camera views.
		/// </summary>
		public void SetDialogDepth(float depth)
		{
			_dialogCamera.depth = depth;
		}
		public void ResetDialogDepth()
		{
			SetDialogDepth(_originalCameraDepth);
		}

		public void ExitGame()
		{
			_gameRoot.PauseGame(_currentStep);
		}

		public void UpdateCurrentTutorialStep(TutorialStep currStep)
		{
			_currentStep = currStep;
		}

		#region Highlight methods

		public void ToggleCardDescriptionHighlight(bool highlighted)
		{
			if (highlighted) { _cardInfoView.HighlightCardDescription(); }
			else { _cardInfoView.StopHighlightCardDescription(); }
		}

		public void TogglePlayerHUDHighlight(bool highlighted)
		{
			if (highlighted) { _playerHUD.HighlightHUD(); }
			else { _playerHUD.StopHighlightHUD(); }
		}

		public void ToggleAIHUDHighlight(bool highlighted)
		{
			if (highlighted) { _aiHUD.HighlightHUD(); }
			else { _aiHUD.StopHighlightHUD(); }
		}

		public void TogglePlayerCardHighlight(int card, bool highlighted)
		{
			if (highlighted) { _playerHand.HighlightCard(card); }
			else { _playerHand.StopHighlightCard(card); }
		}

		public void ToggleMoveInfoHighlight(bool highlighted)
		{
			if (highlighted) { _moveInfoView.HighlightMoveInfoContainer(); }
			else { _moveInfoView.StopHighlightMoveInfoContainer(); }
		}

		public void ToggleMoveInfoSegmentHighlight(int index, bool highlighted)
		{
			if (highlighted) { _moveInfoView.HighlightMoveInfoSegment(index); }
			else { _moveInfoView.StopHighlightMoveInfoSegment(index); }
		}

		public void ToggleHeartContainerHighlight(bool highlighted)
		{
			if (highlighted) { _playerHUD.HighlightHeartContainer(); }
			else { _playerHUD.StopHighlightHeartContainer(); }
		}

		/// <summary>
		/// Highlighting starts an endless yoyo pulse to 1.1 scale every 0.5 s. Because that loop
		/// never ends by itself, turning it off kills every tween on the transform before easing
		/// back to scale 1 in 0.1 s.
		/// </summary>
		public void ToggleDeckHighlight(bool highlighted)
		{
			if (highlighted)
			{
				_deck.transform.DOScale(1.1f, .5f).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				_deck.transform.DOKill();
				_deck.transform.DOScale(1, .1f);
			}
		}

		public void ToggleStarsHighlight(bool highlighted)
		{
			if (highlighted) { _cardInfoView.HighlightStars(); }
			else { _cardInfoView.StopHighlightStars(); }
		}

		public void ToggleCardNumberHighlight(bool highlighted)
		{
			if (highlighted) { _cardInfoView.HighlightCardNumber(); }
			else { _cardInfoView.StopHighlightCardNumber(); }
		}

		public void ToggleBankHighlight(bool highlighted)
		{
			if (highlighted)
			{
				// Same endless pulse as the deck, but larger at 1.25.
				_bank.transform.DOScale(1.25f, .5f).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				_bank.transform.DOKill();
				_bank.transform.DOScale(1, .1f);
			}
		}

		public void ToggleLogButtonHighlight(bool highlighted)
		{
			if (highlighted)
			{
				// Pulse to 1.25 scale. The off branch must DOKill the endless loop before
				// restoring scale 1.
				_logButton.transform.DOScale(1.25f, .5f).SetLoops(-1, LoopType.Yoyo);
			}
			else
			{
				_logButton.transform.DOKill();
				_logButton.transform.DOScale(1, .1f);
			}
		}

		#endregion

		/// <summary>
		/// Disables the cards and turns the tutorial override on. EnablePlayerHand undoes both, so
		/// the two should be used as a pair.
		/// </summary>
		public void DisablePlayerHand()
		{
			_playerHand.DisableCards();
			_playerHand.ToggleTutorialOverride(true);
		}

		public void EnablePlayerHand()
		{
			_playerHand.EnableCards();
			_playerHand.ToggleTutorialOverride(false);
		}

		public void EnablePlayerHandCard(int idx)
		{
			_playerHand.EnableCard(idx);
		}

		public void DisablePlayerHandCard(int idx)
		{
			_playerHand.DisableCard(idx);
		}

		public void CloseMoveDialog()
		{
			// Closes the move dialog only while it is active in the hierarchy, so calling this
			// when it is already closed does nothing.
			if (_moveInfoView.gameObject.activeInHierarchy)
				_moveInfoView.TutorialCloseDialog();
		}
		public void StopAutoCloseOfMoveDialog()
		{
			_moveInfoView.TutorialStopAutoClose();
		}

		#region snippet of GuardSelect methods for the tutorial since the tutorial handles all of this separately


		/// <summary>
		/// Leaves only the guard target at indexToKeep selectable. ReenableGuardTargets restores
		/// all of them.
		/// </summary>
		public void DisableOtherGuardTargets(int indexToKeep)
		{
			_guardSelectDialog.DisableAllSelectionsExceptFor(indexToKeep);
		}
		public void ReenableGuardTargets()
		{
			_guardSelectDialog.EnableAllGuardSelections();
		}

		/// <summary>
		/// Passing true removes the option to cancel the guard target choice, and false gives it
		/// back.
		/// </summary>
		public void PreventGuardTargetCancel(bool prevent)
		{
			if (prevent)
			{
				_guardSelectDialog.DisableCancelButton();
			}
			else
			{
				_guardSelectDialog.EnableCancelButton();
			}
		}

		#endregion

		/// <summary>
		/// after the cards are revealed, they can be closed by pressing shift, this prevents shift from working
		/// </summary>
		public void TogglePreventMoveInfoClosing(bool prevent)
		{
			_moveInfoView.PreventCardClosing(prevent);
		}

		public void TogglePreventCardInfoClosing(bool prevent)
		{
			_cardInfoView.PreventCardClosing(prevent);
		}

		/// <summary>
		/// Forwards the flag to the card info view's drag prevention.
		/// </summary>
		public void TogglePreventCardDrag(bool toggle)
		{
			_cardInfoView.TogglePreventCardDragging(toggle);
		}
	}
}
