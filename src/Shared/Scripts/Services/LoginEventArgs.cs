using System;

namespace Shared.Scripts.Services
{
	/// <summary>
	/// Who is signed in after a login change; a signed-out player has UID 0 and no email.
	/// </summary>
	public class LoginEventArgs : EventArgs
	{
		public int UID { get; private set; }
		public string Email { get; private set; }
		public string Username { get; private set; }

		public LoginEventArgs(int uid, string email, string username)
		{
			UID = uid;
			Email = email;
			Username = username;
		}
	}
}
