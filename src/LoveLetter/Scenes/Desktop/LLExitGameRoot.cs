namespace LoveLetter.Scenes.Desktop
{
	using DG.Tweening;
	using Shared.Scripts;
	using Shared.Scripts.Services;
	using System;
	using System.Collections;
	using UnityEngine;
	using Zenject;
	using LoveLetter.Scripts.Audio;
	using System.Collections.Generic;
	using Shared.Scripts.UI;

	/// <summary>
	/// Root for the exit game dialog.
	/// </summary>
	public class LLExitGameRoot : SceneRoot
	{
		#region Inspector Variables

		[SerializeField] private CanvasGroup _container;
		[SerializeField] private CanvasGroup _fade;

		#endregion

		#region Injected Variables.

		[Inject] private BackButtonManager _backButtonManager;
		[Inject] private GameTimerService _gameTimerService;
		[Inject] private LLSFXService _sfx;
		[Inject] private FrameRateService _fpsService;

		#endregion

		#region Private Variables

		private bool _completed;
		private AsyncTask<int> _result;
		private readonly float _rotAmount = 70f;

		#endregion

		#region Public

		/// <summary>
		/// Awake this instance.
		/// </summary>
		public void Awake()
		{
			this.gameObject.SetActive(false);
		}

		/// <summary>
		/// Shows the exit dialog, returning an async task that completes when the player exits or cancels.
		/// </summary>
		/// <returns>An async task reporting the result of the dialog.</returns>
		public AsyncTaskStatusT<int> RunDialog()
		{
			// Registers Cancel so the back button closes the dialog; Cancel and ExitGame both pop
			// this same delegate.
			_backButtonManager.Push(Cancel);

			gameObject.SetActive(true);

			// Reset on each run so a dialog reopened after a cancel waits again instead of hiding
			// at once.
			_completed = false;

			AsyncTask<int> result = new AsyncTask<int>();

			StartCoroutine(RunDialogRoutine(result));

			return result;
		}

		private IEnumerator RunDialogRoutine(AsyncTask<int> result)
		{
			_result = result;

			Show();

			// Polls each frame until Cancel or ExitGame sets the flag, then plays the hide
			// animation.
			while(!_completed)
			{
				yield return null;
			}

			Hide();
		}

		/// <summary>
		/// Trigger any opening animations here.
		/// </summary>
		public void Show()
		{
			_fade.alpha = 0f;
			_container.alpha = 0f;

			gameObject.SetActive(true);

			_fade.DOFade(1f, 0.4f);
			_container.DOFade(1f, 0.1f);

			// Starts turned by -70 degrees on y; the blendable rotate below adds +70, so it ends
			// facing front.
			_container.transform.localEulerAngles = new Vector3(0.0f, -_rotAmount, 0.0f);
			_container.transform.localScale = Vector3.zero;

			_container.transform.DOScale(1f, 0.4f).SetEase(Ease.OutSine);
			_container.transform.DOBlendableLocalRotateBy(new Vector3(0.0f, _rotAmount, 0.0f), 0.4f).SetEase(Ease.OutSine).SetFrameRatePriority(_fpsService, FrameRatePriority.High);
		}

		/// <summary>
		/// Triggers the fade out and scale down, then hides the dialog.
		/// </summary>
		public virtual void Hide()
		{
			// Writes PlayerPrefs to disk on every close, whether the player cancels or exits.
			PlayerPrefs.Save();

			// Hide animation <-------
			_sfx.PlayEffect(LLSFXRepo.EventSoundEffect.MenuSelect);

			_fade.DOFade(0f, 0.3f);
			_container.DOFade(0f, 0.3f);
			_container.transform.DOBlendableLocalRotateBy(new Vector3(0.0f, -_rotAmount, 0.0f), 0.25f);
			
			_container.transform.DOScale(0f, 0.3f).SetFrameRatePriority(_fpsService, FrameRatePriority.High).OnComplete(() =>
			{
				// Deactivated only after the scale tween ends so the fade and rotation can play
				// out.
				this.gameObject.SetActive(false);
			});
		}

		/// <summary>
		/// Cancels the Exit dialogue.
		/// </summary>
		public void Cancel()
		{
			_backButtonManager.Pop(Cancel, false);
			_result.Cancel();
			_completed = true;
		}

		/// <summary>
		/// Exits the game.
		/// </summary>
		public void ExitGame()
		{
			_backButtonManager.Pop(Cancel, false);
			// The result completes with 0 before Application.Quit, so listeners hear about the
			// exit first.
			_result.Complete(0);
			_completed = true;
			Application.Quit();
		}

		/// <summary>
		/// Saves the application settings on application close.
		/// </summary>	
		private void OnApplicationQuit()
		{
			_gameTimerService.PlayerQuitApplication();

			// Resolution Settings
			string[] split = new string[2];
			// Defaults written when no saved resolution and screen mode are both present.
			split[0] = "1280";
			split[1] = "720";

			if(PlayerPrefs.HasKey("SelectedResolution")
			   && PlayerPrefs.HasKey("SelectedScreenMode"))
			{
				string selectedResolution = PlayerPrefs.GetString("SelectedResolution");
				// A saved value is expected in "WIDTHxHEIGHT" form; int.Parse below throws if
				// either part is not a number or the value has no 'x'.
				split = selectedResolution.Split('x');
			}

			int fullscreen = Screen.fullScreen ? 1 : 0;
			PlayerPrefs.SetInt("Screenmanager Resolution Width", int.Parse(split[0]));
			PlayerPrefs.SetInt("Screenmanager Resolution Height", int.Parse(split[1]));
			PlayerPrefs.SetInt("Screenmanager Is Fullscreen Mode", fullscreen);
		}

		#endregion

	}
}
