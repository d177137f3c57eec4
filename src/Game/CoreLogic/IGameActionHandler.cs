namespace Game.CoreLogic
{
    /// <summary>
    /// Joined to GameController.AddActionHandler. CanQueueAction may veto an action before it is
    /// queued; ProcessAction returns true once the action is handled, and may set the processor's
    /// routine for the controller to run first.
    /// </summary>
    public interface IGameActionHandler
    {
        bool CanQueueAction(IGameAction action);
        bool ProcessAction(IGameAction action, GameActionProcessor processor);
    }
}
