using Garmerel.Native.Crossplatform;

/// <summary>
/// The app icon's notification badge: cleared when the game starts and when it quits. Scheduled
/// reminders are left to MobileNotification.
/// </summary>
public static class AppNotification
{
    public static void Init()
    {
        Notification.Init();
        Notification.CleanIconBudge();
    }

    public static void Clear()
    {
        Notification.CleanIconBudge();
    }
}
