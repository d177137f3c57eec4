/*
 * Data-free online event; only its type tells the receiver anything.
 */
namespace Game.Shared.Online
{
    public class ExitRoom : IOnlineEvent
    {
    }
}
