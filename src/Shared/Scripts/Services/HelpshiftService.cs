/*
 * Runs the Helpshift support SDK on Android only, and falls back to support web pages elsewhere.
 * Load installs the SDK and ties its user login to the user service's login events. The FAQ and
 * conversation calls choose between the SDK screen and a browser page. Before each page opens, the
 * scene director is told of it.
 */
using System.Collections;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Game.Scenes;
using Helpshift;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Services
{    
	public class HelpshiftService : AsyncService
	{
		[Inject]
		private UserService _userService;

		[Inject]
		private SceneDirector _director;

		[Inject]
		private PubSubService _pubSub;
		
		public class CustomerSupportMessage
		{
			public string open_path;
			public string error_message;
		}

		private HelpshiftSdk _helpshift;
		
		private NLogger _logger = null;

		private NLogger logger
		{
			get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
		}
		
		private static bool SupportedPlatform => Application.platform == RuntimePlatform.Android;
		
		protected override IEnumerator LoadRoutine()
		{
			if (SupportedPlatform)
			{
				logger.Info("Installing Helpshift");
				_helpshift = HelpshiftSdk.getInstance();
				// Subscribed only where the SDK was installed, so login changes never reach an
				// unset SDK instance.
				_userService.LoginHandler += OnLoginChanged;

				var hsconfig = new Dictionary<string, object>();
				// The SDK's in-app notifications are turned off at install.
				hsconfig["enableInAppNotification"] = "no";

				_helpshift.install(LoveLetterGlobalSettings.HelpShiftKey, LoveLetterGlobalSettings.HelpShiftApp, LoveLetterGlobalSettings.HelpShiftAPIKey, hsconfig);
			}
			else
			{
				logger.Info("Skipping Helpshift because this is not a mobile device");
			}
			
			// Completes after one frame on every platform, so loading never waits on Helpshift.
			yield return null;
		}

		public void ShowFAQs()
		{
			// Published on every call, before any platform check, so each FAQ request is recorded
			// even when the browser fallback runs.
			_pubSub.Publish(CalmeFenChannels.Helpshift, new CustomerSupportMessage()
			{
				open_path = "customer_support_button",
				error_message = null
			});
			
			if (SupportedPlatform && _helpshift != null)
			{
				// An Android OS string that mentions API-19 is sent to the web page instead of the
				// SDK screen.
				if (SystemInfo.operatingSystem.Contains("Android") && SystemInfo.operatingSystem.Contains("API-19"))
				{
					_director.OnWebPage();
					Application.OpenURL(CalmeFenGlobalSettings.HelpshiftFAQURL);
				}
				else
				{
					_helpshift.showFAQs();
				}
			}
			else
			{
				_director.OnWebPage();
				Application.OpenURL(CalmeFenGlobalSettings.HelpshiftFAQURL);
			}
		}
		
		public void ShowConversation()
		{
			if (SupportedPlatform && _helpshift != null)
			{
				if (SystemInfo.operatingSystem.Contains("Android") && SystemInfo.operatingSystem.Contains("API-19"))
				{
					_director.OnWebPage();
					Application.OpenURL(CalmeFenGlobalSettings.HelpshiftConversationURL);
				}
				else
				{
					_helpshift.showConversation();
				}
			}
			else
			{
				_director.OnWebPage();
				Application.OpenURL(CalmeFenGlobalSettings.HelpshiftConversationURL);
			}
		}

		public void OnLoginChanged(object sender, LoginEventArgs e)
		{
			if (SupportedPlatform)
			{
				// The UID, email and username come from the event; the login check itself asks the
				// user service.
				if (_userService.IsLoggedIn())
				{
					var hsuser = new HelpshiftUser.Builder(e.UID.ToString(), e.Email)
						.setName(e.Username)
						.build();

					_helpshift.login(hsuser);
					logger.Info("Helpshift logged in with " + hsuser.identifier + "," + hsuser.name + "," + hsuser.email);
				}
				else
				{
					logger.Info("Helpshift logged out");
					_helpshift.logout();
				}
			}
		}
	}
}
