/*
 * Reports whether the device currently has a network connection.
 */
using Garmerel.Native.Crossplatform;

public static class InternetHelper
{
    public static bool Available()
    {
        return DeviceInfo.IsNetworkAvailable();
    }
}
