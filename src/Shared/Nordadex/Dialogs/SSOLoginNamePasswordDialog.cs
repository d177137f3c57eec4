/*
 * Dialog for choosing a new login and password. Each edit clears that field's validity, disables
 * OK, and restarts a debounced check coroutine. The login check asks the SSO service whether the
 * login already has a user ID. The password check asks the service for a strength score. Whichever
 * check succeeds second enables OK, and only if the other is already valid. DialogRoutine clears
 * the fields and loops every frame until _completed is set.
 */
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using Game.Localisation;
using Shared.Scripts.NordadexSSO;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;
using Zenject;

namespace Shared.Nordadex.Dialogs
{
	public class SSOLoginNamePasswordDialog : SSODialog
	{
		[SerializeField, Required]
		InputField _loginEntry;

		[SerializeField, Required]
		InputField _passwordEntry;

		[SerializeField, Required]
		Button _okButton;

		[SerializeField, Required] 
		TextMeshProUGUI _loginNote;

		[SerializeField, Required]
		TextMeshProUGUI _passwordNote;

		[SerializeField, Required]
		Slider _passwordStrengthSlider;

		[Inject]
		LLLocalisationService _localisation;

		NLogger _logger;

		Coroutine _passwordCheckRoutine;
		Coroutine _loginCheckRoutine;
		private bool _loginValid;
		private bool _passwordValid;

		bool _allowEnter;

		/// <summary>
		/// The logger is created on first use and then reused.
		/// </summary>
		NLogger logger => _logger = _logger ?? NLogManager.Instance.GetLogger(this);

		void Update()
		{
			// Tab moves focus from login to password, and Shift+Tab moves it back. This only
			// happens while the field being left is focused.
			if (Input.GetKeyDown(KeyCode.Tab))
			{
				if (Input.GetKey(KeyCode.LeftShift))
				{
					if (_passwordEntry.isFocused)
					{
						_passwordEntry.DeactivateInputField();
						_loginEntry.ActivateInputField();
					}
				}
				else
				{
					if (_loginEntry.isFocused)
					{
						_loginEntry.DeactivateInputField();
						_passwordEntry.ActivateInputField();
					}
				}
			}
		}

		public void SetSubscribeNewsletter(bool subscribe)
		{
			_context.subscribeNewsletter = subscribe;
		}

		public void CompleteDialog()
		{
			// This guard keeps a click from submitting before both asynchronous checks have
			// passed. Setting _completed ends the DialogRoutine loop.
			if (!_loginValid || !_passwordValid ) return;

			_context.userLogin = _loginEntry.text;
			_context.userPassword = _passwordEntry.text;
			_completed = true;
		}


		public void OnLoginEntryUpdated()
		{
			_loginValid = false;
			_okButton.interactable = false;
			// Check if name is valid by time input is validated at 0.5 second intervals
			if (_loginCheckRoutine != null)
				StopCoroutine(_loginCheckRoutine);
			// Stopping the earlier routine means each keystroke restarts the 0.5 second wait. Only
			// the check for the latest text can set _loginValid.
			_loginCheckRoutine = StartCoroutine(CheckLogin());
			// if the field is empty don't show min length error
			_loginNote.gameObject.SetActive(_loginEntry.text.Length > 0);
		}

		public void OnPasswordEntryUpdated()
		{
			_passwordValid = false;
			_okButton.interactable = false;
			// Check if password is strong enough by time input is validated at 0.5 second intervals
			if (_passwordCheckRoutine != null)
				StopCoroutine(_passwordCheckRoutine);
			_passwordCheckRoutine = StartCoroutine(CheckPassword());
			_passwordNote.gameObject.SetActive(_passwordEntry.text.Length > 0);
		}

		protected override IEnumerator DialogRoutine()
		{
			// Clear any previously entered text
			_loginEntry.text = string.Empty;
			_passwordEntry.text = string.Empty;
			// clear and disable all the notes
			_loginNote.gameObject.SetActive(false);
			_passwordNote.gameObject.SetActive(false);
			
			// The notes get their default texts again, because earlier checks may have changed
			// them.
			_loginNote.text = _localisation.GetText("sso_login_too_short");
			_passwordNote.text = _localisation.GetText("sso_password_too_weak");
			
			// deactivate ok button
			_okButton.interactable = false;
			
			while (!_completed)
			{
				// _allowEnter tells whether a field was focused on the previous frame. So Enter
				// submits only when the user was just typing in the dialog.
				if (_allowEnter && (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)))
				{
					// OK being interactable means both checks passed for the current text.
					if (_loginEntry.text.Length > 0 && _passwordEntry.text.Length > 0 &&
					    _okButton.interactable)
					{
						CompleteDialog();
						_allowEnter = false;
					}
					else
					{
						_allowEnter = _loginEntry.isFocused || _passwordEntry.isFocused;
					}
				}
				else
				{
					_allowEnter = _loginEntry.isFocused || _passwordEntry.isFocused;
				}

				yield return null;
			}
		}

		protected IEnumerator CheckLogin()
		{
			// Validate 
			if (string.IsNullOrEmpty(_loginEntry.text) || _loginEntry.text.Length <= 4)
			{
				_loginNote.text = _localisation.GetText("sso_login_too_short");
				_loginValid = false;

				yield break;
			}

			// Wait 0.5 seconds after no key presses
			yield return new WaitForSeconds(0.5f);

			_context.userLogin = _loginEntry.text;
			// The ID is reset first so that a nonzero value after the lookup can only mean an
			// existing user has this login.
			_context.userID = 0;

			yield return _context.ssoService.FindUserIDByLogin(_context);

			// Login is taken
			if (_context.userID != 0)
			{
				_loginNote.text = _localisation.GetText("sso_login_exists");
				_loginValid = false;
			}
			// Login is available
			else
			{
				_loginNote.text = _localisation.GetText("sso_dialog_ok");
				_loginValid = true;
				// OK is enabled only if the password check has already passed. CheckPassword does
				// the mirror of this.
				if (_passwordValid)
				{
					_okButton.interactable = true;
				}
			}
		}

		protected IEnumerator CheckPassword()
		{
			// Wait 0.5 seconds after no key presses
			yield return new WaitForSeconds(0.5f);

			yield return _context.ssoService.EvaluatePassword(_passwordEntry.text, (result, error) =>
			{
				if (error != null)
				{
					logger.Warn(error.ToString());
					_passwordValid = false;
					return;
				}

				_passwordStrengthSlider.value = result.score;
				
				// A score of 1 is rejected and a score of 2 is accepted.
				if (result.score < 2)
				{
					_passwordNote.text = _localisation.GetText("sso_password_too_weak");
					_passwordValid = false;
				}
				else
				{
					_passwordNote.text = _localisation.GetText("sso_dialog_ok");
					_passwordValid = true;
					if (_loginValid)
					{
						_okButton.interactable = true;
					}
				}
			});
		}
	}
}
