using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Patterns;
using AiUnity.NLog.Core;
using RentaBex.Common.Plugin.Domain;
using Shared.Nordadex;
using Shared.Scripts.Services;
using TorsaNix.RestApi;
using Zenject;

namespace Shared.Scripts
{
	/// <summary>
	/// Friends from the signed-in player's Nordadex buddies. Nordadex has no way to deliver game
	/// invites, so SendInvites only records them; players share the room key instead.
	/// </summary>
	public class NordadexFriendsService : IFriendsService
	{
		[Inject] private NordadexService _nordadex;
		[Inject] private UserService _userService;

		private NLogger _logger;
		private NLogger logger
		{
			get
			{
				_logger = _logger ?? NLogManager.Instance.GetLogger(this);
				return _logger;
			}
		}

		/// <summary>
		/// Replaces Friends with the buddy list. OnComplete runs in every case, after an error too
		/// (which is passed to Log first), so the list always stops loading.
		/// </summary>
		public override void GetFriends(Action OnComplete)
		{
			if (!_userService.IsLoggedIn())
			{
				Friends.Clear();
				Log(_localisation.GetText("ASM_API005"));
				OnComplete();
				return;
			}

			var endpoint = new GetBuddyEndpoint(_nordadex.OAuthGate, _nordadex.NetworkParameters, -1, -1);
			endpoint.Execute((result, webError) =>
			{
				Friends.Clear();
				if (webError != null)
				{
					if (webError is ApiResponseError)
					{
						Log(_localisation.GetText("ASM_" + webError.ToChildError<ApiResponseError>().error_code));
					}
					else
					{
						Log(webError.GetOAuthError.error_description);
					}

					OnComplete();
					return;
				}

				Friends.AddRange(result.Elements.Select(buddy => new FriendEntry(buddy.Id, buddy.Name, buddy.Avatar)));
				OnComplete();
			});
		}

		public override void SendInvites(List<FriendEntry> recipients, string roomKey)
		{
			logger.Info("Invites to room " + roomKey + " for " + string.Join(", ", recipients.Select(f => f.Name).ToArray())
				+ " are not delivered: Nordadex has no game invites.");
		}
	}
}
