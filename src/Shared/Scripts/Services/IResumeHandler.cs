namespace Shared.Scripts.Services
{
    /// <summary>
    /// Told by the ApplicationLifecycleService when the application comes back after a suspend.
    /// </summary>
    public interface IResumeHandler
    {
        void OnResume();
    }
}
