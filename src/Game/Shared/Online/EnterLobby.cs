/*
 * Online event with no fields; its type alone is the whole message.
 */
namespace Game.Shared.Online
{
    public class EnterLobby : IOnlineEvent
    {
    }
}
