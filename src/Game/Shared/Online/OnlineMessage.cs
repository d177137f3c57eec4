/*
 * Online event type wrapping one Phoenix message in its Message field.
 */
using Phoenix;

namespace Game.Shared.Online
{
    public class OnlineMessage : IOnlineEvent
    {
        public global::Phoenix.Message Message;
    }
}
