/*
 * Online event object holding one flag, Success, for a connection result.
 */
namespace Game.Shared.Online
{
    public class ConnectEvent : IOnlineEvent
    {
        public bool Success;
    }
}
