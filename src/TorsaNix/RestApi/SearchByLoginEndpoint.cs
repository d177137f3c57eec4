using System;
using BestHTTP;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.OAuth2;
using TorsaNix.Web;

namespace TorsaNix.RestApi
{
	/// <summary>
	/// The accounts whose login is the given one, ignoring case (GET users/search/login). A start
	/// or size below zero means the whole list. Search results carry only ids and logins.
	/// </summary>
	public class SearchByLoginEndpoint : RestEndpoint<PaginatedResult<User>>
	{
		private readonly string _login;
		private readonly Extras _extras;
		private readonly int _start;
		private readonly int _size;

		public SearchByLoginEndpoint(OAuthGate gate, NetworkParameters parameters, string login, Extras extras, int start, int size)
			: base(gate, parameters)
		{
			_login = login;
			_extras = extras;
			_start = start;
			_size = size;
		}

		protected override Access Needs { get { return Access.Game; } }
		protected override HTTPMethods Method { get { return HTTPMethods.Get; } }

		protected override string Path
		{
			get
			{
				return "users/search/login?login=" + Escape(_login) + "&extras=" + _extras.ToString().ToLowerInvariant()
					+ "&start=" + _start + "&size=" + _size;
			}
		}

		public void Execute(Action<PaginatedResult<User>, WebError> onComplete)
		{
			Send(onComplete);
		}
	}
}
