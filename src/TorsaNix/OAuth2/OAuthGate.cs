using System;
using System.Collections.Generic;
using System.Text;
using BestHTTP;
using Newtonsoft.Json;
using RentaBex.Common.Plugin.Domain.Data;
using TorsaNix.Web;
using UnityEngine;

namespace TorsaNix.OAuth2
{
	/// <summary>
	/// Holds the OAuth tokens and hands them to the endpoints. A request that needs a user gets the
	/// user's access token; when there is none it is renewed with the refresh token, and when that
	/// fails too the sign-on UI set with SetSSOHandler is asked to sign the player in. Requests that
	/// arrive meanwhile wait for the same outcome. Other requests use a token of the game itself
	/// (client credentials). The refresh token is kept in PlayerPrefs, so a sign-in outlives the
	/// session. Every callback runs on the main thread.
	/// </summary>
	public class OAuthGate
	{
		private const string RefreshTokenPrefsKey = "TorsaNix.OAuth2.RefreshToken";

		/// <summary>
		/// Tokens are renewed this many seconds before the server would turn them down.
		/// </summary>
		private const int ExpiryMargin = 30;

		private readonly NetworkParameters _parameters;

		private string _userToken;
		private DateTime _userTokenExpiry;
		private string _appToken;
		private DateTime _appTokenExpiry;

		private readonly List<Action<string, WebError>> _waitingForUser = new List<Action<string, WebError>>();
		private readonly List<Action<string, WebError>> _waitingForApp = new List<Action<string, WebError>>();
		private bool _refreshing;
		private bool _fetchingAppToken;

		/// <summary>
		/// The sign-on in progress; its callbacks count only while it is the current one.
		/// </summary>
		private object _ssoSession;

		private Action<Action<string, string, Action<OAuthError>>, Action, Action> _ssoHandler;

		[Serializable]
		private class TokenAnswer
		{
			public string access_token;
			public string token_type;
			public int expires_in;
			public string refresh_token;
		}

		public OAuthGate(NetworkParameters parameters)
		{
			_parameters = parameters;
			RefreshToken = PlayerPrefs.HasKey(RefreshTokenPrefsKey) ? PlayerPrefs.GetString(RefreshTokenPrefsKey) : null;
			if (string.IsNullOrEmpty(RefreshToken))
			{
				RefreshToken = null;
			}
		}

		/// <summary>
		/// The signed-in player's refresh token; null when nobody is signed in.
		/// </summary>
		public string RefreshToken { get; private set; }

		public bool HasValidUserToken
		{
			get { return !string.IsNullOrEmpty(_userToken) && DateTime.UtcNow < _userTokenExpiry; }
		}

		/// <summary>
		/// The handler shows the sign-on UI. It gets a function that signs in with a login (or email)
		/// and password, the action to call once signed in, and the action to call when the player
		/// gives up.
		/// </summary>
		public void SetSSOHandler(Action<Action<string, string, Action<OAuthError>>, Action, Action> handler)
		{
			_ssoHandler = handler;
		}

		/// <summary>
		/// Signs in with a login or email and a password (the password grant). onComplete gets null
		/// on success, otherwise the server's error.
		/// </summary>
		public void Authenticate(string username, string password, Action<OAuthError> onComplete)
		{
			var form = "grant_type=password&username=" + Uri.EscapeDataString(username ?? string.Empty)
				+ "&password=" + Uri.EscapeDataString(password ?? string.Empty);
			RequestToken(form, (answer, error) =>
			{
				if (error == null)
				{
					SetUserTokens(answer);
				}

				if (onComplete != null)
				{
					onComplete(error == null ? null : error.GetOAuthError);
				}
			});
		}

		/// <summary>
		/// Forgets the player's tokens here and on the server. Requests waiting for a user fail.
		/// </summary>
		public void LogOut()
		{
			if (RefreshToken != null)
			{
				var revoke = new HTTPRequest(Combine(_parameters.OAuthBaseURL, "revoke"), HTTPMethods.Post);
				SetForm(revoke, "token=" + Uri.EscapeDataString(RefreshToken));
				revoke.Send();
			}

			_userToken = null;
			SetRefreshToken(null);
			_ssoSession = null;
			FailUserWaiters(new WebError(401, new OAuthError("access_denied", "Signed out.")));
		}

		/// <summary>
		/// Gives the signed-in player's access token, signing in first when needed.
		/// </summary>
		internal void GetUserToken(Action<string, WebError> ready)
		{
			if (HasValidUserToken)
			{
				ready(_userToken, null);
				return;
			}

			_waitingForUser.Add(ready);
			if (_refreshing || _ssoSession != null)
			{
				return;
			}

			if (RefreshToken != null)
			{
				RefreshUserToken();
			}
			else
			{
				StartSSO();
			}
		}

		/// <summary>
		/// Gives the game's own access token (client credentials).
		/// </summary>
		internal void GetAppToken(Action<string, WebError> ready)
		{
			if (!string.IsNullOrEmpty(_appToken) && DateTime.UtcNow < _appTokenExpiry)
			{
				ready(_appToken, null);
				return;
			}

			_waitingForApp.Add(ready);
			if (_fetchingAppToken)
			{
				return;
			}

			_fetchingAppToken = true;
			RequestToken("grant_type=client_credentials", (answer, error) =>
			{
				_fetchingAppToken = false;
				if (error == null)
				{
					_appToken = answer.access_token;
					_appTokenExpiry = DateTime.UtcNow.AddSeconds(Math.Max(0, answer.expires_in - ExpiryMargin));
				}

				var waiting = _waitingForApp.ToArray();
				_waitingForApp.Clear();
				foreach (var waiter in waiting)
				{
					Call(waiter, error == null ? _appToken : null, error);
				}
			});
		}

		/// <summary>
		/// The server turned this token down (expired or revoked), so it is not handed out again.
		/// </summary>
		internal void Reject(string token)
		{
			if (token == null)
			{
				return;
			}

			if (token == _userToken)
			{
				_userToken = null;
			}

			if (token == _appToken)
			{
				_appToken = null;
			}
		}

		internal float RequestTimeout
		{
			get { return _parameters.RequestTimeout > 0 ? _parameters.RequestTimeout : 30f; }
		}

		/// <summary>
		/// The address of path under root, whichever of them carries the slash.
		/// </summary>
		internal static Uri Combine(string root, string path)
		{
			return new Uri((root ?? string.Empty).TrimEnd('/') + "/" + path.TrimStart('/'));
		}

		private void RefreshUserToken()
		{
			_refreshing = true;
			RequestToken("grant_type=refresh_token&refresh_token=" + Uri.EscapeDataString(RefreshToken), (answer, error) =>
			{
				_refreshing = false;
				if (error == null)
				{
					SetUserTokens(answer);
					ResolveUserWaiters();
					return;
				}

				// Without an answer the refresh token may still be good: keep it for later.
				if (error.status < 0 || error.status >= 500)
				{
					FailUserWaiters(error);
					return;
				}

				// The refresh token was turned down: the player has to sign in again.
				SetRefreshToken(null);
				StartSSO();
			});
		}

		private void StartSSO()
		{
			if (_ssoHandler == null)
			{
				FailUserWaiters(new WebError(401, new OAuthError("access_denied", "Signing in is not possible here.")));
				return;
			}

			var session = new object();
			_ssoSession = session;
			_ssoHandler(Authenticate, () => EndSSO(session, true), () => EndSSO(session, false));
		}

		private void EndSSO(object session, bool succeeded)
		{
			// A sign-on UI may report more than once (or after a newer one began); only the first
			// report of the current sign-on counts.
			if (_ssoSession != session)
			{
				return;
			}

			_ssoSession = null;
			if (succeeded && HasValidUserToken)
			{
				ResolveUserWaiters();
			}
			else
			{
				FailUserWaiters(new WebError(401, new OAuthError("access_denied",
					succeeded ? "Signing in gave no token." : "Signing in was cancelled.")));
			}
		}

		private void ResolveUserWaiters()
		{
			var waiting = _waitingForUser.ToArray();
			_waitingForUser.Clear();
			foreach (var waiter in waiting)
			{
				Call(waiter, _userToken, null);
			}
		}

		private void FailUserWaiters(WebError error)
		{
			var waiting = _waitingForUser.ToArray();
			_waitingForUser.Clear();
			foreach (var waiter in waiting)
			{
				Call(waiter, null, error);
			}
		}

		private static void Call(Action<string, WebError> callback, string token, WebError error)
		{
			try
			{
				callback(token, error);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		private void SetUserTokens(TokenAnswer answer)
		{
			_userToken = answer.access_token;
			_userTokenExpiry = DateTime.UtcNow.AddSeconds(Math.Max(0, answer.expires_in - ExpiryMargin));
			if (!string.IsNullOrEmpty(answer.refresh_token))
			{
				SetRefreshToken(answer.refresh_token);
			}
		}

		private void SetRefreshToken(string token)
		{
			RefreshToken = token;
			if (token == null)
			{
				PlayerPrefs.DeleteKey(RefreshTokenPrefsKey);
			}
			else
			{
				PlayerPrefs.SetString(RefreshTokenPrefsKey, token);
			}

			PlayerPrefs.Save();
		}

		private void SetForm(HTTPRequest request, string form)
		{
			request.SetHeader("Content-Type", "application/x-www-form-urlencoded");
			request.SetHeader("Accept", "application/json");
			request.RawData = Encoding.UTF8.GetBytes(form + "&client_id=" + Uri.EscapeDataString(_parameters.ClientId ?? string.Empty));
			request.Timeout = TimeSpan.FromSeconds(RequestTimeout);
		}

		/// <summary>
		/// Posts a grant to the token endpoint; done gets the answer or the error.
		/// </summary>
		private void RequestToken(string form, Action<TokenAnswer, WebError> done)
		{
			var request = new HTTPRequest(Combine(_parameters.OAuthBaseURL, "token"), HTTPMethods.Post, (req, response) =>
			{
				var error = WebError.FromRequest(req, response);
				TokenAnswer answer = null;
				if (error == null)
				{
					try
					{
						answer = JsonConvert.DeserializeObject<TokenAnswer>(response.DataAsText);
					}
					catch (JsonException e)
					{
						error = new WebError(response.StatusCode, "Unreadable token answer: " + e.Message);
					}

					if (error == null && (answer == null || string.IsNullOrEmpty(answer.access_token)))
					{
						error = new WebError(response.StatusCode, "The token answer holds no token.");
					}
				}

				done(answer, error);
			});
			SetForm(request, form);
			request.Send();
		}
	}
}
