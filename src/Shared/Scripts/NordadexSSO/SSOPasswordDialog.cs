/*
 * Dialog that collects the password into the shared context. Cancel and "forgot password" send
 * messages up the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

namespace Shared.Scripts.NordadexSSO
{
	public class SSOPasswordDialog : SSODialog
	{
		[SerializeField]
		InputField _passwordEntry;
		
		bool _allowEnter;
		
		public void CompleteDialog()
		{
			_context.userPassword = _passwordEntry.text;
			_completed = true;
		}

		public void CancelDialog()
		{
			GameMessage.SendMsgUp(gameObject, new NordadexSSOUI.CancelMsg());
			_completed = true;
		}
		
		public void ForgotPassword()
		{
			// _completed is not set here, so the dialog loop keeps running while the reset request
			// is handled higher up.
			GameMessage.SendMsgUp(gameObject, new NordadexSSOUI.ResetPasswordMsg());
		}

		protected override IEnumerator DialogRoutine()
		{
			// Clear any previously entered text
			_passwordEntry.text = string.Empty;

			while (!_completed)
			{
				// Enter submits only after a frame in which the password field was focused.
				if (_allowEnter && (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)))
				{
					CompleteDialog();
					_allowEnter = false;
				}
				else
				{
					_allowEnter = _passwordEntry.isFocused;
				}

				yield return null;
			}
		}
	}
}
