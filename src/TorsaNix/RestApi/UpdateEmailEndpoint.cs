using System;
using BestHTTP;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.OAuth2;
using TorsaNix.Web;

namespace TorsaNix.RestApi
{
	/// <summary>
	/// Sets the signed-in player's email address (PUT users/me/email); the backend mails a new
	/// activation link to it, so sending the same address again resends the activation email.
	/// </summary>
	public class UpdateEmailEndpoint : RestEndpoint<object>
	{
		private readonly string _email;

		public UpdateEmailEndpoint(OAuthGate gate, NetworkParameters parameters, string email)
			: base(gate, parameters)
		{
			_email = email;
		}

		protected override Access Needs { get { return Access.User; } }
		protected override HTTPMethods Method { get { return HTTPMethods.Put; } }
		protected override string Path { get { return "users/me/email"; } }

		protected override object Body
		{
			get { return new { email = _email }; }
		}

		public void Execute(Action<WebError> onComplete)
		{
			Send((result, error) => onComplete(error));
		}
	}
}
