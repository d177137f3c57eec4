/*
 * Keeps track of the signed-in Nordadex user and owns the OAuth gate used for requests. Zenject
 * calls Initialize after injection. It creates the gate, sends its SSO prompts through DisplaySSO,
 * records the system language and restores any user saved in PlayerPrefs. SetUser saves or clears
 * that user, and both it and LoadUser end by calling UserService.OnLogin. CheckAuthorisation makes
 * a test request with the session and clears the saved user when it fails. OAuthGate stays null
 * until Initialize has run.
 */
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using RentaBex.Common.Plugin.Domain.Data;
using RentaBex.Common.Plugin.Utils;
using TorsaNix.OAuth2;
using TorsaNix.RestApi;
using TorsaNix.Utils;
using TorsaNix.Web;
using Game.Localisation;
using Shared.Scripts.Services;
using System;
using UnityEngine;
using Zenject;

namespace Shared.Nordadex
{
	/// <summary>
	/// This service wraps some general Nordadex interactions (such as the Oauth Gate). These allow us to manage a user and user authentication
	/// </summary>
	public class NordadexService : MultifunctionLogging, IInitializable
	{
		[Inject] private NetworkParameters _networkParameters;
		[Inject] private UserService _userService;
		[Inject] private LLLocalisationService _localisation;

		NLogger _logger;
		OAuthGate _oauthGate;

		/// <summary>
		/// Receives the gate's authenticate callback (two strings plus an error callback), a
		/// success callback and an abort callback; if it is unset, DisplaySSO aborts at once.
		/// </summary>
		public Action<Action<string, string, Action<OAuthError>>, Action, Action> ssoHandler;

		NLogger logger { 
			get
			{
				// Fetched on first use and cached in _logger.
				_logger = _logger == null ? NLogManager.Instance.GetLogger(this): _logger;
				return _logger;
			}
		}

		public OAuthGate OAuthGate { get {  return _oauthGate; } }
		public NetworkParameters NetworkParameters { get { return _networkParameters; } }
		public User CurrentUser { get; private set; }
		public string Language { get; private set; }

		public Channel Channel
		{
			get
			{
				// Any platform other than iPhone and Android, including the editor and desktop
				// builds, reports the steam channel.
				switch(Application.platform)
				{
					case RuntimePlatform.IPhonePlayer: return Channel.appstore;
					case RuntimePlatform.Android: return Channel.googleplay;
					default:
						return Channel.steam;
				}
			}
		}

		public void SetUser(User user)
		{
			CurrentUser = user;
			if(user == null)
			{
				PlayerPrefs.DeleteKey(CalmeFenGlobalSettings.AsmKeyUserLogin);
				PlayerPrefs.DeleteKey(CalmeFenGlobalSettings.AsmKeyUserEmail);
				PlayerPrefs.DeleteKey(CalmeFenGlobalSettings.AsmKeyUserValidated);
				PlayerPrefs.DeleteKey(CalmeFenGlobalSettings.AsmKeyUserId);
			}
            else
            {
				PlayerPrefs.SetString(CalmeFenGlobalSettings.AsmKeyUserLogin, user.LoginName);
				PlayerPrefs.SetString(CalmeFenGlobalSettings.AsmKeyUserEmail, user.Email);
				// Stored as 1 or 0; LoadUser reads only 1 back as true.
				PlayerPrefs.SetInt(CalmeFenGlobalSettings.AsmKeyUserValidated, user.Validated.Value == true ? 1 : 0);
				PlayerPrefs.SetInt(CalmeFenGlobalSettings.AsmKeyUserId, user.UserId);
			}
			// Writes the preferences to disk now rather than waiting for the application to quit.
			PlayerPrefs.Save();
			logger.Info("Saved User");

			// Called on logout too, when user is null.
			_userService.OnLogin();
		}

		void LoadUser()
        {
			User.Builder userBuilder = new User.Builder();
			CurrentUser = null;
			// CurrentUser is set only if at least one stored key was found, so a device with
			// nothing saved keeps a null user even when the build succeeds.
			bool populated = false;
			if (PlayerPrefs.HasKey(CalmeFenGlobalSettings.AsmKeyUserLogin))
			{
				userBuilder.LoginName(PlayerPrefs.GetString(CalmeFenGlobalSettings.AsmKeyUserLogin));
				populated = true;
			}
			if (PlayerPrefs.HasKey(CalmeFenGlobalSettings.AsmKeyUserEmail))
			{
				userBuilder.Email(PlayerPrefs.GetString(CalmeFenGlobalSettings.AsmKeyUserEmail));
				populated = true;
			}
			if (PlayerPrefs.HasKey(CalmeFenGlobalSettings.AsmKeyUserValidated))
			{
				userBuilder.Validated(PlayerPrefs.GetInt(CalmeFenGlobalSettings.AsmKeyUserValidated)== 1 ? true : false);
				populated = true;
			}
			if (PlayerPrefs.HasKey(CalmeFenGlobalSettings.AsmKeyUserId))
			{
				int uid = PlayerPrefs.GetInt(CalmeFenGlobalSettings.AsmKeyUserId);
				// A stored ID of 0 or below counts as absent and does not mark the user as
				// populated.
				if (uid > 0)
				{
					userBuilder.UserId(uid);
					populated = true;
				}
			}
			Either<User, Builder<User>.BuilderErrors[]> result = userBuilder.Build(false);
			// On a build error CurrentUser stays null, but OnLogin is still called below.
			if (result.Error != null)
			{
				logger.Warn("Error loading user data: " + result.Error);
			}
			else
			{
				if (populated)
				{
					logger.Info("Loaded saved User");
					CurrentUser = result.Value;
				}
			}
			_userService.OnLogin();
		}

		void DisplaySSO(Action<string, string, Action<OAuthError>> authenticate, Action onSSOSucceeded, Action abortSSO)
        {
            if (ssoHandler != null)
            {
				ssoHandler.Invoke(authenticate, onSSOSucceeded, abortSSO);
			}
            else
            {
				abortSSO();
			}
        }

		public void Initialize()
		{
			logger.Info("Initialising the Nordadex Service");
			_oauthGate = new OAuthGate(_networkParameters);
			_oauthGate.SetSSOHandler(DisplaySSO);
			// The two-letter code comes from the system language that Unity reports, not from any
			// user choice.
			Language = LanguageHelper.Get2LetterISOCodeFromSystemLanguage(Application.systemLanguage);

			LoadUser();
		}

		public void CheckAuthorisation(Action OnSuccess)
        {
			// When nobody is logged in, nothing happens and OnSuccess is not called.
			if (_userService.IsLoggedIn())
			{
				// If there is no refresh token, the login is cleared at once and OnSuccess is
				// never called.
				if(string.IsNullOrEmpty(OAuthGate.RefreshToken))
                {
					InvalidateLogin();
				}
                else
                {
					GetBuddyEndpoint endpoint = new GetBuddyEndpoint(_oauthGate, _networkParameters, -1, -1);
					endpoint.Execute((result, webError) =>
					{
						// Only errors whose status is above -1, for example 401, clear the login.
						// A status of -1 or below, or no error at all, goes on to OnSuccess.
						if (webError != null &&
							webError.status > -1)
						{
							InvalidateLogin();
						}
						else
						{
							OnSuccess();
						}
					});
				}
				
			}
		}

        /// <summary>
        /// Clears the saved user through SetUser, which also notifies UserService, then logs the
        /// localised expiry text.
        /// </summary>
        private void InvalidateLogin()
        {
			SetUser(null);
            Log(_localisation.GetText("ASM_refresh_expired"));
        }
    }
}
