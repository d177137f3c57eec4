/*
 * Serves a fixed, hard-coded list of seven friends in place of a live friends backend. GetFriends
 * fills the shared Friends list and calls the completion callback before it returns, and invites
 * are refused outright.
 */
using System;
using System.Collections.Generic;

namespace Shared.Scripts
{    
    public class DebugFriendsService : IFriendsService
    {
        public override void GetFriends(Action OnComplete)
        {
            // Cleared first, so calling this again does not duplicate the entries.
            Friends.Clear();
            // Each row goes through LeaderboardEntry so FriendEntry takes its id, name and avatar
            // from it. All seven share id 77, and FriendEntry equality compares Id, so any two of
            // these entries compare equal.
            Friends.AddRange(new List<FriendEntry>()
            {
                new FriendEntry(new LeaderboardEntry(1, 77, 3333360, "debug", "Billy_Mitchell", "https://pbs.twimg.com/media/DljbJ5BX4AE3r_L.jpg:large", null)),
                new FriendEntry(new LeaderboardEntry(2, 77, 1247700, "debug", "Robbie_Lakeman", "https://upload.wikimedia.org/wikipedia/en/e/e1/Donkey_kong.png", null)),
                new FriendEntry(new LeaderboardEntry(3, 77, 50000, "debug", "ASS", "https://avatars.example/debug3.png", null)),
                new FriendEntry(new LeaderboardEntry(4, 77, 20000, "debug", "Tits_McGee", "https://www.mariowiki.com/images/1/11/Waluigidsicon.png", null)),
                new FriendEntry(new LeaderboardEntry(5, 77, 595, "debug", "debug_player", "https://avatars.example/debug5.png", null)),
                new FriendEntry(new LeaderboardEntry(6, 77, 100, "debug", "Wheatley", "https://upload.wikimedia.org/wikipedia/en/9/94/Wheatley.png", null)),
                new FriendEntry(new LeaderboardEntry(7, 77, 69, "debug", "nice", "https://www.mariowiki.com/images/d/d1/MyS_emblem_Waluigi.png", null)),
            });
            
            // Runs synchronously on the caller's stack, so the list is already filled when the
            // callback runs.
            OnComplete();
        }

        public override void SendInvites(List<FriendEntry> recipients, string roomKey)
        {
            // Callers must not request invites from this service; every call throws.
            throw new NotImplementedException("Send Invites is not available in debug");
        }
    }
}
