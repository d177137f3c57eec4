using System;
using AiUnity.NLog.Core;
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Services
{
	/// <summary>
	/// Deep links for game invites. A shared link carries the room key after
	/// LoveLetterGlobalSettings.InvitePrefix; a link the game is opened with hands its key to
	/// GameInviteService, which the boot and title scenes claim.
	/// </summary>
	public class DeepLinkService : MonoBehaviour
	{
		[Inject] private GameInviteService _gameInvite;

		private NLogger _logger;
		private NLogger logger
		{
			get { return _logger = _logger ?? NLogManager.Instance.GetLogger(this); }
		}

		/// <summary>
		/// The link the game was opened with, if any.
		/// </summary>
		private void Start()
		{
			if (!string.IsNullOrEmpty(Application.absoluteURL))
			{
				OnLinkOpened(Application.absoluteURL);
			}
		}

		/// <summary>
		/// This platform has no share sheet, so the link is printed to the log for the player to pass on.
		/// </summary>
		public void ShareLink(string key)
		{
			var link = MakeLink(key);
			logger.Info("Share link: " + link);
		}

		/// <summary>
		/// Takes a link the game was opened with. The key runs from the invite prefix to the next
		/// '&amp;' or '#'; a link without the prefix is only logged.
		/// </summary>
		public void OnLinkOpened(string link)
		{
			var start = link.IndexOf(LoveLetterGlobalSettings.InvitePrefix, StringComparison.Ordinal);
			if (start < 0)
			{
				logger.Info("Link without an invite: " + link);
				return;
			}

			var key = link.Substring(start + LoveLetterGlobalSettings.InvitePrefix.Length);
			var end = key.IndexOfAny(new[] { '&', '#' });
			if (end >= 0)
			{
				key = key.Substring(0, end);
			}
			key = Uri.UnescapeDataString(key);

			logger.Info("Invite from link: " + key);
			_gameInvite.AddInvite(key);
		}

		/// <summary>
		/// The app's own scheme, so the link opens the game rather than a web page.
		/// </summary>
		private static string MakeLink(string key)
		{
			return Application.identifier + "://invite?" + LoveLetterGlobalSettings.InvitePrefix + Uri.EscapeDataString(key);
		}
	}
}
