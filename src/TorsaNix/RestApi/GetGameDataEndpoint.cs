/*
 * Sends a GET with user access for one game's saved data, escaping the game name into the path,
 * and hands the caller a string map.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.OAuth2;
using TorsaNix.Web;

namespace TorsaNix.RestApi
{
	/// <summary>
	/// The signed-in player's saved data for a game: a map of strings (GET games/{game}/data).
	/// </summary>
	public class GetGameDataEndpoint : RestEndpoint<Dictionary<string, string>>
	{
		private readonly string _game;

		public GetGameDataEndpoint(OAuthGate gate, NetworkParameters parameters, string game)
			: base(gate, parameters)
		{
			_game = game;
		}

		protected override Access Needs { get { return Access.User; } }
		protected override HTTPMethods Method { get { return HTTPMethods.Get; } }
		protected override string Path { get { return "games/" + Escape(_game) + "/data"; } }

		public void Execute(Action<Dictionary<string, string>, WebError> onComplete)
		{
			// On success the caller always gets a map, which is empty when the reply had no body;
			// with an error, the data is passed on as it came.
			Send((data, error) => onComplete(error == null && data == null ? new Dictionary<string, string>() : data, error));
		}
	}
}
