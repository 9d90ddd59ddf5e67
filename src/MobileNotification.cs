using Garmerel.Native.Crossplatform;

/// <summary>
/// Local reminders (lives full, come back), scheduled through the native notification plugin.
/// </summary>
public static class MobileNotification
{
    public static void Init()
    {
        Notification.Init();
    }

    /// <summary>
    /// secondsInterval is the delay from now, in seconds.
    /// </summary>
    public static void Create(int id, string notifyBar, string title, string text, int secondsInterval)
    {
        Notification.Create(id, notifyBar, title, text, secondsInterval);
    }

    public static void CancelAll()
    {
        Notification.CancelAll();
    }
}
