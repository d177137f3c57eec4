/*
 * Base for friend providers. A subclass fills the shared Friends list in GetFriends, then signals
 * completion, and sends room invites; localisation is injected for its use.
 */
using System;
using System.Collections.Generic;
using Zenject;

namespace Shared.Scripts
{    
    public abstract class IFriendsService : MultifunctionLogging
    {
        public readonly List<FriendEntry> Friends = new List<FriendEntry>();
        
        [Inject]
        protected Game.Localisation.LLLocalisationService _localisation;
        
        public abstract void GetFriends(Action OnComplete);
        public abstract void SendInvites(List<FriendEntry> recipients, string roomKey);
    }
}
