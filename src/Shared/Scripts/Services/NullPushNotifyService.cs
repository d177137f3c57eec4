/*
 * Implements IPushNotifyService with a GetPushPlatform that returns null.
 */
namespace Shared.Scripts.Services
{
    public class NullPushNotifyService : IPushNotifyService
    {
        public string GetPushPlatform()
        {
            return null;
        }
    }
}
