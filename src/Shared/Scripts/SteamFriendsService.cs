/*
 * Fills the inherited Friends list from the Steam client and invites chosen friends through it,
 * each invite carrying the invite prefix followed by the room key. Both methods take the client
 * from the injected SteamService and, when it is null, log and return; GetFriends still calls
 * OnComplete then, with the list left empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Shared.Scripts.Services;
using Zenject;

namespace Shared.Scripts
{
    /// <summary>
    /// The player's Steam friends, online ones first; invites go through Steam, which starts the
    /// friend's game with the invite key on its command line.
    /// </summary>
    public class SteamFriendsService : IFriendsService
    {
        [Inject]
        private SteamService _steam;

        public override void GetFriends(Action OnComplete)
        {
            Friends.Clear();
            var client = _steam.Client;
            if (client == null)
            {
                Log("Steam is not running");
                OnComplete();
                return;
            }

            client.Friends.Refresh();
            // Online friends sort before offline ones because true ranks above false in a
            // descending sort; names run ascending within each group.
            foreach (var friend in client.Friends.AllFriends.OrderByDescending(f => f.IsOnline).ThenBy(f => f.Name))
            {
                Friends.Add(new FriendEntry(friend.Id, friend.Name, friend.IsOnline));
            }
            OnComplete();
        }

        public override void SendInvites(List<FriendEntry> recipients, string roomKey)
        {
            var client = _steam.Client;
            if (client == null)
            {
                Log("Steam is not running");
                return;
            }

            foreach (var recipient in recipients)
            {
                var friend = client.Friends.Get(recipient.uId);
                if (friend == null || !friend.InviteToGame(LoveLetterGlobalSettings.InvitePrefix + roomKey))
                {
                    Log("Could not invite " + recipient.Name);
                }
            }
        }
    }
}
