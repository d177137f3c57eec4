using System;
using BestHTTP;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.OAuth2;
using TorsaNix.Web;

namespace TorsaNix.RestApi
{
	/// <summary>
	/// The accounts whose email address is the given one, ignoring case (GET users/search/email).
	/// Search results carry only ids and logins.
	/// </summary>
	public class SearchByEmailEndpoint : RestEndpoint<PaginatedResult<User>>
	{
		private readonly string _email;
		private readonly Extras _extras;

		public SearchByEmailEndpoint(OAuthGate gate, NetworkParameters parameters, string email, Extras extras)
			: base(gate, parameters)
		{
			_email = email;
			_extras = extras;
		}

		protected override Access Needs { get { return Access.Game; } }
		protected override HTTPMethods Method { get { return HTTPMethods.Get; } }

		protected override string Path
		{
			get { return "users/search/email?email=" + Escape(_email) + "&extras=" + _extras.ToString().ToLowerInvariant(); }
		}

		public void Execute(Action<PaginatedResult<User>, WebError> onComplete)
		{
			Send(onComplete);
		}
	}
}
