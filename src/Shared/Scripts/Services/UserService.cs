using System;
using System.Collections;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using Game.CoreLogic;
using Game.Localisation;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Services
{
	/// <summary>
	/// Who the player is. A player signed in to a Nordadex account is known by that account's id and
	/// login, which NordadexService keeps in PlayerPrefs; anyone else plays as a guest with a random
	/// id that is kept between sessions. The name doubles as the online user id, so a guest's name
	/// carries the id.
	/// </summary>
	public class UserService : AsyncService
	{
		private const string GuestIdKey = "GuestUserId";
		private const string GuestNamePrefix = "Guest";

		[Inject(Optional = true)] private IFirstPartyService _firstParty = null;

		private NLogger _logger;
		private NLogger logger
		{
			get
			{
				_logger = _logger ?? NLogManager.Instance.GetLogger(this);
				return _logger;
			}
		}

		private bool _loaded;
		private bool _loggedIn;
		private int _userUID;
		private string _username;
		private string _email;

		/// <summary>
		/// Raised by OnLogin, after every sign-in, sign-out and the start-up load of the saved user.
		/// </summary>
		public event EventHandler<LoginEventArgs> LoginHandler;

		/// <summary>
		/// The account's id when signed in, otherwise the guest id.
		/// </summary>
		public int UserUID
		{
			get
			{
				EnsureLoaded();
				return _userUID;
			}
		}

		/// <summary>
		/// The account's login when signed in, otherwise "Guest" followed by the guest id.
		/// </summary>
		public string Username
		{
			get
			{
				EnsureLoaded();
				return _username;
			}
		}

		public bool IsLoggedIn()
		{
			EnsureLoaded();
			return _loggedIn;
		}

		protected override IEnumerator LoadRoutine()
		{
			EnsureLoaded();
			yield return null;
		}

		/// <summary>
		/// Called by NordadexService once it has saved (or cleared) the user: rereads who the player
		/// is and tells the listeners.
		/// </summary>
		public void OnLogin()
		{
			Load();
			logger.Info(_loggedIn ? "User signed in: " + _username + " (" + _userUID + ")" : "No user signed in, playing as " + _username);

			var handler = LoginHandler;
			if (handler != null)
			{
				handler(this, new LoginEventArgs(_loggedIn ? _userUID : 0, _loggedIn ? _email : null, _username));
			}
		}

		/// <summary>
		/// Gives a guest a new random id (and so a new name), for when the old one is already taken
		/// online. A signed-in player keeps the account's id.
		/// </summary>
		public void RegenerateUserId()
		{
			PlayerPrefs.SetInt(GuestIdKey, NewGuestId());
			PlayerPrefs.Save();
			Load();
			logger.Info("New user id: " + _username);
		}

		/// <summary>
		/// The name shown for a seat: the player's own for the first human seat ("you" for a guest),
		/// "player N" for other humans, the AI's name with its number for computer players.
		/// </summary>
		public string GetUserName(LLLocalisationService localisation, GameConfig.ePlayerType type, int idx = 0)
		{
			if (type == GameConfig.ePlayerType.AI)
			{
				return Numbered(localisation.GetText("gameconfig_ai"), idx);
			}

			if (idx == 0)
			{
				return IsLoggedIn() ? _username : localisation.GetText("name_you");
			}

			return Numbered(localisation.GetText("name_player_x"), idx + 1);
		}

		/// <summary>
		/// The player's id on the platform's own service (Steam), or null where there is none.
		/// </summary>
		public string GetFirstPartyUserID()
		{
			return _firstParty != null ? _firstParty.GetClientId() : null;
		}

		private static string Numbered(string text, int number)
		{
			return text.Contains("{n}") ? text.Replace("{n}", number.ToString()) : text + " " + number;
		}

		private void EnsureLoaded()
		{
			if (!_loaded)
			{
				Load();
			}
		}

		private void Load()
		{
			_loaded = true;
			var uid = PlayerPrefs.GetInt(CalmeFenGlobalSettings.AsmKeyUserId, 0);
			_loggedIn = uid > 0;
			if (_loggedIn)
			{
				_userUID = uid;
				_username = PlayerPrefs.GetString(CalmeFenGlobalSettings.AsmKeyUserLogin, string.Empty);
				_email = PlayerPrefs.GetString(CalmeFenGlobalSettings.AsmKeyUserEmail, string.Empty);
				return;
			}

			var guestId = PlayerPrefs.GetInt(GuestIdKey, 0);
			if (guestId <= 0)
			{
				guestId = NewGuestId();
				PlayerPrefs.SetInt(GuestIdKey, guestId);
				PlayerPrefs.Save();
			}

			_userUID = guestId;
			_username = GuestNamePrefix + guestId;
			_email = null;
		}

		private static int NewGuestId()
		{
			return new System.Random().Next(100000, 1000000);
		}
	}
}
