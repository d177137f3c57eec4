/*
 * Pause overlay built on the settings screen that reports as a bool task whether the player chose
 * to quit. RunDialog shows the screen and starts a coroutine that stores the task and waits for it
 * to complete. Closing the screen through Hide completes it with false. QuitGame runs a yes/no
 * confirmation, and a yes completes it with true. The _online flag from RunDialog only selects the
 * confirmation text.
 */
using System.Collections;
using Game.Localisation;
using Game.Scenes;
using NLog;
using Shared.Scripts;
using Shared.Scripts.Services;
using Sirenix.OdinInspector;
using UnityEngine;
using Zenject;

namespace LoveLetter.Scenes {
	public class LLPauseScreenRoot : LLSettingsRoot {
		[Inject] private LLLocalisationService _localisation;

		private AsyncTask<bool> _result;
		private bool _online;

		[SerializeField] [Required] private ChoiceDialogRoot _confirmDialog;

		public AsyncTaskStatusT<bool> RunDialog ( bool online ) {
			AsyncTask<bool> result = new AsyncTask<bool>(); 
			_online = online;
			Show();

			StartCoroutine(RunDialogRoutine(result));
			return (result);
		}

		private IEnumerator RunDialogRoutine ( AsyncTask<bool> result ) {
			_result = result;
			
			while (!result.IsComplete) yield return null;
		}

		public override void Hide () {
			// Completes with false before the base hide, so a plain close always reports "keep
			// playing".
			_result.Complete(false);

			base.Hide();
		}

		public void QuitGame () {
			StartCoroutine(ConfirmDialogRoutine());
		}

		private IEnumerator ConfirmDialogRoutine () {
			_confirmDialog.gameObject.SetActive(true);

			AsyncTask<bool> confirmResult = new AsyncTask<bool>();
			// The body text depends on online play; the confirmation dialog fills confirmResult.
			yield return _confirmDialog.DialogRoutine(confirmResult,
				_localisation.GetText("ui_multiplayer_quit_game_title"),
				_localisation.GetText(_online ? "ui_multiplayer_quit_game_blurb" : "ui_leave_game"),
				_localisation.GetText("ui_common_yes"),
				_localisation.GetText("ui_common_no"),
				false);
			yield return confirmResult;

			_confirmDialog.Reset();
			// On yes, Hide is popped from the back button and the task is completed with true. On
			// no, the pause screen stays open and only the confirmation is dismissed.
			if (confirmResult.Result) {
				_backButtonManager.Pop(Hide, true);
				_result.Complete(true);
			}

			_confirmDialog.gameObject.SetActive(false);
		}
	}
}
