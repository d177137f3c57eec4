namespace Shared.Scripts.Services
{
    /// <summary>
    /// A push notification provider.
    /// </summary>
    public interface IPushNotifyService
    {
        /// <summary>
        /// The provider's name for analytics, or null when there is none.
        /// </summary>
        string GetPushPlatform();
    }
}
