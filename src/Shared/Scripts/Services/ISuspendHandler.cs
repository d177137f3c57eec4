namespace Shared.Scripts.Services
{
    /// <summary>
    /// Told by the ApplicationLifecycleService when the application is paused or loses focus.
    /// </summary>
    public interface ISuspendHandler
    {
        void OnSuspend();
    }
}
