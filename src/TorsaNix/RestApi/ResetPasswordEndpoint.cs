/*
 * Asks the backend, with game access rather than user access, to start a password reset for a user
 * id; the response body is dropped and only the error reaches the caller.
 */
using System;
using BestHTTP;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.OAuth2;
using TorsaNix.Web;

namespace TorsaNix.RestApi
{
	/// <summary>
	/// Has the backend mail a password-reset link to the account's address
	/// (POST users/{id}/password/reset).
	/// </summary>
	public class ResetPasswordEndpoint : RestEndpoint<object>
	{
		private readonly int _userId;

		public ResetPasswordEndpoint(OAuthGate gate, NetworkParameters parameters, int userId)
			: base(gate, parameters)
		{
			_userId = userId;
		}

		protected override Access Needs { get { return Access.Game; } }
		protected override HTTPMethods Method { get { return HTTPMethods.Post; } }
		/// <summary>
		/// The id is an int, so it needs no escaping, unlike the game name in GetGameDataEndpoint.
		/// </summary>
		protected override string Path { get { return "users/" + _userId + "/password/reset"; } }

		public void Execute(Action<WebError> onComplete)
		{
			Send((result, error) => onComplete(error));
		}
	}
}
