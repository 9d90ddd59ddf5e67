/*
 * Keeps the device's unique id, storing it in PlayerPrefs under "uniqueId" and, except on FB_AND
 * builds, in shared storage through an Android Java plugin. When neither store has an id, it
 * requests one from the server sync. Callers wait through a shared callback list that is flushed
 * once resolution succeeds or gives up. Init must come first because Save, Read and ClearSave call
 * javaClass on non-FB_AND builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Garmerel.Native;
using Garmerel.Native.Crossplatform;
using TALTETRA;
using static TALTETRA.Request;
using Newtonsoft.Json.Linq;

namespace Garmerel.Native.Crossplatform
{
	public class SharedPrefs
	{
		private static readonly List<Action> Callbacks = new List<Action>();
		public static bool isStoragePermissionDenied = false;
		public const string FILE_NAME = "IndikotVk_100.id";

		private static string _uniqueId = String.Empty;

		/// <summary>
		/// The getter trims newlines, spaces and carriage returns. The setter stores the raw value
		/// and calls AppsFlyerHelper.TryInitialize on every assignment.
		/// </summary>
		public static string UniqueId
		{
			get
			{
				var trimChars = new [] { '\n', ' ', '\r' };
				string uniqueId = _uniqueId.Trim(trimChars);
				
				return uniqueId;
			}
			set
			{
				_uniqueId = value;
				ActionsAfterIdSet();
			}
		}
		static void ActionsAfterIdSet()
		{
			AppsFlyerHelper.TryInitialize();
		}

		public static bool isInvoked = false;
		public static bool isFirstGeneration = false;
		const string SYNC_API = "mobile_sync";

		/// <summary>
		/// The callback is queued before any check. While a sync request is pending, later calls
		/// just queue and return; their callbacks run when that request finishes. Each other exit
		/// flushes all queued callbacks immediately.
		/// </summary>
		public static void GenerateUniqueId(string query = "", Action internalCallback = null)
		{
			Debug.Log("---------- GenerateUniqueId");

			if (internalCallback != null)
				Callbacks.Add(internalCallback);

			if (isInvoked)
			{
				Debug.Log("---------- GenerateUniqueId. Already invoked");
				return;
			}

			if (!string.IsNullOrEmpty(UniqueId))
			{
				Debug.Log("---------- UniqueId already generated: " + UniqueId);
				ApplyCallbacks();
				return;
			}

			if (query.Contains(SYNC_API))
			{
				Debug.Log("---------- GenerateUniqueId. Call from sync");
				ApplyCallbacks();
				return;
			}

			string storedId = Read("/Garmerel/" + FILE_NAME);
			if (!string.IsNullOrEmpty(storedId))
			{
				Debug.Log("---------- UniqueId is already in the file or PlayerPrefs: " + UniqueId);
				UniqueId = storedId;
				ApplyCallbacks();
				return;
			}

			if (!Native.Crossplatform.DeviceInfo.IsNetworkAvailable())
			{
				Debug.Log("---------- GenerateUniqueId. Internet not available");
				ApplyCallbacks();
				return;
			}

			Debug.Log("---------- GenerateUniqueId. Try sync");
			string platform = SettingsManager.GetPlatform();
			string id = SettingsManager.GetId();
			
			// Takes response.data.user.device_id when present and persists it. Callbacks run
			// whatever the status, so waiters are released even when the request fails.
			RequestSync.Default(platform, id, (status, callback) =>
			{
				if (status == TALTETRA.Request.ResponseStatus.OK)
				{
					var message = JToken.Parse(callback);
					if (message["response"] != null && message["response"]["data"] != null && message["response"]["data"]["user"] != null)
					{
						var deviceId = (string)message["response"]["data"]["user"]["device_id"];
						if (!string.IsNullOrEmpty(deviceId))
						{
							UniqueId = deviceId;
							Save("/Garmerel", FILE_NAME, UniqueId);
						}
					}
				}
				ApplyCallbacks();
			}, true, false);
			isInvoked = true;
		}

		/// <summary>
		/// The list is copied and cleared before invoking, so a callback that queues another one
		/// lands in the next batch rather than changing the list mid-loop.
		/// </summary>
		static void ApplyCallbacks()
		{
			isInvoked = false;
			Action[] calls = Callbacks.ToArray();
			Callbacks.Clear();
			foreach (Action call in calls)
				call();
		}

		static AndroidJavaClass javaClass;

		public static void Init()
		{
			if (javaClass != null)
			{
				return;
			}
			if (Main.instance.pfevents.BuildName() != PFEvents.FB_AND)
				javaClass = new AndroidJavaClass("unity.pfplugins.com.sharedpreferences.SharedPrefsDelegate");
			
			UniqueId = Read("/Garmerel/" + FILE_NAME);
			Debug.Log("---------- Shared Prefs uniqueId on init: " + UniqueId);
		}

		/// <summary>
		/// Empty values are ignored. PlayerPrefs is always written, and the Java store only on
		/// non-FB_AND builds; isFirstGeneration then becomes true.
		/// </summary>
		public static void Save(string directory, string key, string val)
		{
			if (string.IsNullOrEmpty(val)) return;
			PlayerPrefs.SetString("uniqueId", val);
			PlayerPrefs.Save();
			if (Main.instance.pfevents.BuildName() != PFEvents.FB_AND)
			{
				Debug.Log("SAVED");
				javaClass.CallStatic("Save", directory, key, val);
			}
			else
			{
				Debug.Log("NOT SAVED");
			}
			isFirstGeneration = true;
		}

		/// <summary>
		/// A failing Java read marks storage permission as denied. An empty result from either
		/// cause falls back to the PlayerPrefs copy, and is empty when neither store holds a value.
		/// </summary>
		public static string Read(string key)
		{
			string val = string.Empty;
			try
			{
				if (Main.instance.pfevents.BuildName() != PFEvents.FB_AND)
				{
					val = javaClass.CallStatic<string>("Read", key);
				}
			}
			catch (Exception)
			{
				isStoragePermissionDenied = true;
				Debug.LogWarning("No storage permission");
			}
			
			if (String.IsNullOrEmpty(val) && PlayerPrefs.HasKey("uniqueId"))
			{
				val = PlayerPrefs.GetString("uniqueId");
			}
			
			return val;
		}

		public static void AddCallback(Action callback)
		{
			Callbacks.Add(callback);
		}

		/// <summary>
		/// Overwrites the Java-side entry with an empty string as well as deleting the PlayerPrefs
		/// key.
		/// </summary>
		public static void ClearSave()
		{
			PlayerPrefs.DeleteKey("uniqueId");
			if (Main.instance.pfevents.BuildName() != PFEvents.FB_AND)
			{
				javaClass.CallStatic("Save", "/Garmerel", FILE_NAME, string.Empty);
			}
			Debug.Log("==== UniqueId cleared");
		}
	}
}
