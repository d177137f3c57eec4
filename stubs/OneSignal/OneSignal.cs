// Stand-in for the OneSignal Unity SDK (push notifications on mobile): initialises and never
// receives a notification.
public class OneSignal
{
    public enum OSInFocusDisplayOption { None, InAppAlert, Notification }

    public delegate void NotificationOpened(OSNotificationOpenedResult result);

    public static OSInFocusDisplayOption inFocusDisplayType = OSInFocusDisplayOption.InAppAlert;
    public static string AppId { get; private set; }
    public static bool Initialised { get; private set; }

    static NotificationOpened _opened;

    public static UnityBuilder StartInit(string appId) => new UnityBuilder(appId);

    public class UnityBuilder
    {
        readonly string _appId;
        NotificationOpened _opened;

        internal UnityBuilder(string appId) { _appId = appId; }

        public UnityBuilder HandleNotificationOpened(NotificationOpened handler)
        {
            _opened = handler;
            return this;
        }

        public void EndInit()
        {
            AppId = _appId;
            OneSignal._opened = _opened;
            Initialised = true;
        }
    }
}

/// <summary>What a user opened: a notification and the action taken on it.</summary>
public class OSNotificationOpenedResult
{
}
