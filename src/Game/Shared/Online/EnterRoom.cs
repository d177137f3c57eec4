/*
 * Marker online event without data; the type itself is the signal.
 */
namespace Game.Shared.Online
{
    public class EnterRoom : IOnlineEvent
    {
    }
}
