using System;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.OAuth2;
using TorsaNix.Web;

namespace TorsaNix.RestApi
{
	/// <summary>
	/// Base of the REST endpoints. Gets a token from the gate (the player's or the game's own, as
	/// the endpoint needs), sends the request under NetworkParameters.RestAPIBaseURL with the body as
	/// JSON, and reads the JSON answer as TResult. An answer of 401 makes the gate drop that token,
	/// and the request is tried once more with a new one. The callback runs on the main thread.
	/// </summary>
	public abstract class RestEndpoint<TResult>
	{
		protected enum Access
		{
			/// <summary>
			/// The game's own token is enough.
			/// </summary>
			Game,

			/// <summary>
			/// A signed-in player is needed; the player is asked to sign in when there is none.
			/// </summary>
			User,
		}

		private readonly OAuthGate _gate;
		private readonly NetworkParameters _parameters;

		protected RestEndpoint(OAuthGate gate, NetworkParameters parameters)
		{
			_gate = gate;
			_parameters = parameters;
		}

		protected abstract Access Needs { get; }

		protected abstract HTTPMethods Method { get; }

		/// <summary>
		/// The path under the API's root address, with its query.
		/// </summary>
		protected abstract string Path { get; }

		/// <summary>
		/// What is sent as JSON; null sends no body.
		/// </summary>
		protected virtual object Body
		{
			get { return null; }
		}

		protected static string Escape(string value)
		{
			return Uri.EscapeDataString(value ?? string.Empty);
		}

		/// <summary>
		/// Sends the request; done gets the result, or the error (and a default result).
		/// </summary>
		protected void Send(Action<TResult, WebError> done)
		{
			Send(done, false);
		}

		private void Send(Action<TResult, WebError> done, bool retried)
		{
			Action<string, WebError> withToken = (token, tokenError) =>
			{
				if (tokenError != null)
				{
					done(default(TResult), tokenError);
					return;
				}

				var request = new HTTPRequest(OAuthGate.Combine(_parameters.RestAPIBaseURL, Path), Method, (req, response) =>
				{
					var error = WebError.FromRequest(req, response);
					if (error != null && error.status == 401 && !retried)
					{
						_gate.Reject(token);
						Send(done, true);
						return;
					}

					var result = default(TResult);
					if (error == null)
					{
						result = Read(response, out error);
					}

					done(result, error);
				});
				request.SetHeader("Authorization", "Bearer " + token);
				request.SetHeader("Accept", "application/json");
				var body = Body;
				if (body != null)
				{
					request.SetHeader("Content-Type", "application/json");
					request.RawData = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body));
				}

				request.Timeout = TimeSpan.FromSeconds(_gate.RequestTimeout);
				request.Send();
			};

			if (Needs == Access.User)
			{
				_gate.GetUserToken(withToken);
			}
			else
			{
				_gate.GetAppToken(withToken);
			}
		}

		private static TResult Read(HTTPResponse response, out WebError error)
		{
			error = null;
			var text = response.DataAsText;
			if (string.IsNullOrEmpty(text))
			{
				return default(TResult);
			}

			try
			{
				return JsonConvert.DeserializeObject<TResult>(text);
			}
			catch (JsonException e)
			{
				error = new WebError(response.StatusCode, "Unreadable answer: " + e.Message);
				return default(TResult);
			}
		}
	}
}
