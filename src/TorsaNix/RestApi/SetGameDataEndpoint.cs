using System;
using System.Collections.Generic;
using BestHTTP;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.OAuth2;
using TorsaNix.Web;

namespace TorsaNix.RestApi
{
	/// <summary>
	/// Saves entries of the signed-in player's data for a game (PUT games/{game}/data). The given
	/// keys replace the stored ones and the others stay; the result is the whole stored map.
	/// </summary>
	public class SetGameDataEndpoint : RestEndpoint<Dictionary<string, string>>
	{
		private readonly string _game;
		private readonly Dictionary<string, string> _data;

		public SetGameDataEndpoint(OAuthGate gate, NetworkParameters parameters, string game, Dictionary<string, string> data)
			: base(gate, parameters)
		{
			_game = game;
			_data = data;
		}

		protected override Access Needs { get { return Access.User; } }
		protected override HTTPMethods Method { get { return HTTPMethods.Put; } }
		protected override string Path { get { return "games/" + Escape(_game) + "/data"; } }

		protected override object Body
		{
			get { return _data ?? new Dictionary<string, string>(); }
		}

		public void Execute(Action<Dictionary<string, string>, WebError> onComplete)
		{
			Send(onComplete);
		}
	}
}
