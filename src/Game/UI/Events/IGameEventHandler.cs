using System.Collections;

namespace Game.UI.Events
{
    /// <summary>
    /// Registered with GameEventController.AddHandler; each handler's routine runs to its end
    /// before the next handler sees the event.
    /// </summary>
    public interface IGameEventHandler
    {
        IEnumerator ProcessGameEvent( IGameEvent gameEvent );
    }
}
