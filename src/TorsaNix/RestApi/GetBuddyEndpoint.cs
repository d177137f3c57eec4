using System;
using BestHTTP;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.OAuth2;
using TorsaNix.RestApi.GameLeaderboard;
using TorsaNix.Web;

namespace TorsaNix.RestApi
{
	/// <summary>
	/// The signed-in player's buddies (GET users/me/buddies), as players with no rank or score. A
	/// start or size below zero means the whole list.
	/// </summary>
	public class GetBuddyEndpoint : RestEndpoint<PaginatedResult<Player>>
	{
		private readonly int _start;
		private readonly int _size;

		public GetBuddyEndpoint(OAuthGate gate, NetworkParameters parameters, int start, int size)
			: base(gate, parameters)
		{
			_start = start;
			_size = size;
		}

		protected override Access Needs { get { return Access.User; } }
		protected override HTTPMethods Method { get { return HTTPMethods.Get; } }
		protected override string Path { get { return "users/me/buddies?start=" + _start + "&size=" + _size; } }

		public void Execute(Action<PaginatedResult<Player>, WebError> onComplete)
		{
			Send(onComplete);
		}
	}
}
