using System;
using BestHTTP;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.OAuth2;
using TorsaNix.Web;

namespace TorsaNix.RestApi
{
	/// <summary>
	/// The signed-in player's own account (GET users/me). Asks the player to sign in when nobody is.
	/// </summary>
	public class GetUserDetailsEndpoint : RestEndpoint<User>
	{
		private readonly Extras _extras;

		public GetUserDetailsEndpoint(OAuthGate gate, NetworkParameters parameters, Extras extras)
			: base(gate, parameters)
		{
			_extras = extras;
		}

		protected override Access Needs { get { return Access.User; } }
		protected override HTTPMethods Method { get { return HTTPMethods.Get; } }
		protected override string Path { get { return "users/me?extras=" + _extras.ToString().ToLowerInvariant(); } }

		public void Execute(Action<User, WebError> onComplete)
		{
			Send(onComplete);
		}
	}
}
