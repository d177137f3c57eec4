/*
 * Dialog that asks for a single login entry. It treats the entry as both email and login. It
 * finishes on Enter, OK, or Cancel, and Cancel also sends a cancel message up the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;

namespace Shared.Scripts.NordadexSSO
{
	public class SSOLoginDialog : SSODialog
	{
		[SerializeField]
		InputField _loginEmailEntry;
		
		bool _allowEnter;
		
		public void CompleteDialog()
		{
			// The same text is stored as both email and login, so either form can be looked up.
			_context.userEmail = _loginEmailEntry.text;
			_context.userLogin = _loginEmailEntry.text;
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
			_loginEmailEntry.text = string.Empty;

			while (!_completed)
			{
				// Enter counts only if the field was focused on the previous frame. _allowEnter is
				// recalculated from focus on every frame without a press.
				if (_allowEnter && (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)))
				{
					CompleteDialog();
					_allowEnter = false;
				}
				else
				{
					_allowEnter = _loginEmailEntry.isFocused;
				}

				yield return null;
			}
		}
	}
}
