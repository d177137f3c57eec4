namespace Game.UI.Events
{
    /// <summary>
    /// Marker for everything sent through GameEventController.TriggerEvent; handlers test the
    /// concrete type to see what happened.
    /// </summary>
    public interface IGameEvent
    {
    }
}
