/*
 * Online event carrying nothing; receiving this type is the whole message.
 */
namespace Game.Shared.Online
{
    public class ExitLobby : IOnlineEvent
    {
    }
}
