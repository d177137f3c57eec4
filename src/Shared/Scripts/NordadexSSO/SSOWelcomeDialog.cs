/*
 * Dialog that asks for an email address and a newsletter choice. It completes only once the email
 * passes format validation.
 */
using Game.Localisation;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TorsaNix.Utils;
using Zenject;

namespace Shared.Scripts.NordadexSSO
{
	public class SSOWelcomeDialog : SSODialog
	{
		[Inject]
		public DialogService _dialogs;

		[Inject]
		LLLocalisationService _localisation;
		
		[SerializeField]
		InputField _emailEntry;

		bool _allowEnter;
		
		public void SetSubscribeNewsletter( bool subscribe )
		{
			_context.subscribeNewsletter = subscribe;
		}
		
		public void CompleteDialog()
		{
			// First ensure email has been validated
			if (string.IsNullOrEmpty(_emailEntry.text) || !EmailFormatValidator.IsValidEmail(_emailEntry.text))
			{
				StartCoroutine(_dialogs.RunOKDialog(_localisation.GetText("sso_invalid_email_title"), _localisation.GetText("sso_invalid_email_message")));
				return;
			}
			
			_context.userEmail = _emailEntry.text;

			_completed = true;
		}

		public void CancelDialog()
		{
			GameMessage.SendMsgUp(gameObject, new NordadexSSOUI.CancelMsg());
			_completed = true;
		}

		protected override IEnumerator DialogRoutine()
		{
			// Clear any previously entered text
			_emailEntry.text = string.Empty;

			while (!_completed)
			{
				// Enter goes through the same validation as the button. After a rejected Enter,
				// _allowEnter is false, and it is recalculated from focus on the next frame.
				if (_allowEnter && (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)))
				{
					CompleteDialog();
					_allowEnter = false;
				}
				else
				{
					_allowEnter = _emailEntry.isFocused;
				}

				yield return null;
			}
		}
	}
}
