using UnityEngine;
using System.Collections.Generic;

public class OneSignalController : MonoBehaviour
{
		/// <summary>
		/// Text built from the last opened notification; cleared again in Start.
		/// </summary>
		string extraMessage;
		#region  Variables
		public static string PushToken = string.Empty;
		public string OneSignal_AppId = "YOUR_ONESIGNAL_APP_ID";
		public string GoogleProjectNumber = "YOUR_GOOGLE_PROJECT_NUMBER";
		#endregion Variables

		#region  Methods

		// Use this for initialization
		void Start ()
		{
				extraMessage = null;
		}

		// Gets called when the player opens the notification.
		private void HandleNotification (string message, Dictionary<string, object> additionalData, bool isActive)
		{
				Debug.Log ("GameControllerExample:HandleNotification:message" + message);

				extraMessage = "Notification opened with text: " + message;

				if (additionalData != null) {
						if (additionalData.ContainsKey ("discount")) {
								// The cast fails if the "discount" value is not a string.
								extraMessage = (string)additionalData ["discount"];
						} else if (additionalData.ContainsKey ("actionSelected")) {
								extraMessage = "Pressed ButtonId: " + additionalData ["actionSelected"];
						}
				}
				Debug.Log (extraMessage);
		}
		// Gets called when app gets tokens - usefull for us to register player for push notification
		private void IdsAvailable (string playerID, string pushToken)
		{
				Debug.Log (string.Format ("OneSignal.IdsAvailable: player {0} token {1}", playerID, pushToken));

				// Kept in a static field so other code can read the push token without a reference
				// to this component.
				PushToken = pushToken;
		}
		#endregion Methods
}
