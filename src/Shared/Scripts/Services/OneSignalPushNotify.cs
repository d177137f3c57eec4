/*
 * Starts the OneSignal SDK with the key from LoveLetterGlobalSettings when Initialize runs.
 * Notifications arriving while the app is in focus are shown as system notifications, and the
 * service reports "OneSignal" as its push platform.
 */
using UnityEngine;
using Zenject;

namespace Shared.Scripts.Services
{
    public class OneSignalPushNotify : IInitializable, IPushNotifyService
    {
        public void Initialize()
        {
            OneSignal.StartInit(LoveLetterGlobalSettings.OneSignalKey)
                .HandleNotificationOpened(HandleNotificationOpened)
                .EndInit();

            OneSignal.inFocusDisplayType = OneSignal.OSInFocusDisplayOption.Notification;
        }

        /// <summary>
        /// Opened notifications are accepted and take no further action.
        /// </summary>
        private void HandleNotificationOpened(OSNotificationOpenedResult result)
        {
        }

        public string GetPushPlatform()
        {
            return "OneSignal";
        }
    }
}
