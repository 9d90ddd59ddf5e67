/*
 * Static wrapper over an Android Java local-notification plugin. Init must run before Create,
 * Cancel or CancelAll, since they call notificationSDK; the two badge methods do nothing.
 */
using UnityEngine;
using Garmerel.Native;

namespace Garmerel.Native.Crossplatform
{
	public class Notification
	{
		private static AndroidJavaClass notificationSDK;

		public static void Init()
		{
			if (notificationSDK == null)
			{
				notificationSDK = new AndroidJavaClass("unity.pfplugins.com.notification.LocalDelegate");
			}
		}

		public static void Create(int id, string notifyBar, string title, string description, int secondInterval)
		{
			notificationSDK.CallStatic("LocalNotify", id, notifyBar, title, description, secondInterval);
		}

		public static void Cancel(int notificationID)
		{
			notificationSDK.CallStatic("Cancel", notificationID);
		}

		public static void CancelAll()
		{
			notificationSDK.CallStatic("CancelAll");
		}

		public static void CleanIconBudge()
		{
			
		}

		public static void SetIconBudge(int count)
		{
			
		}
	}
}
