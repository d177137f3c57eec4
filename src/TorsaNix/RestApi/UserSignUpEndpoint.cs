using System;
using BestHTTP;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.OAuth2;

namespace TorsaNix.RestApi
{
	/// <summary>
	/// Creates an account (POST users); the backend mails the activation link. A refusal comes as
	/// an OAuth error whose error_description says why, in words fit for the player.
	/// </summary>
	public class UserSignUpEndpoint : RestEndpoint<User>
	{
		private readonly string _login;
		private readonly string _password;
		private readonly string _email;
		private readonly bool _newsletter;

		public UserSignUpEndpoint(OAuthGate gate, NetworkParameters parameters, string login, string password, string email, bool newsletter)
			: base(gate, parameters)
		{
			_login = login;
			_password = password;
			_email = email;
			_newsletter = newsletter;
		}

		protected override Access Needs { get { return Access.Game; } }
		protected override HTTPMethods Method { get { return HTTPMethods.Post; } }
		protected override string Path { get { return "users"; } }

		protected override object Body
		{
			get { return new { login = _login, password = _password, email = _email, newsletter = _newsletter }; }
		}

		public void Execute(Action<User, OAuthError> onComplete)
		{
			Send((user, error) => onComplete(user, error == null ? null : error.GetOAuthError));
		}
	}
}
