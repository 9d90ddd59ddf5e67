/*
 * Exposes device facts through an Android Java plugin class and offers a throttled internet check.
 * Init must run first, because every plugin-backed property calls javaClass, which stays null
 * until then. IsNetworkAvailable makes a real check at most once per five seconds. It pings a
 * fallback host only if the first fails and caches the result for the calls in between.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using PFExtensions;
using UnityEngine;
using UnityEngine.Advertisements;

namespace Garmerel.Native.Crossplatform
{
	public class DeviceInfo : MonoBehaviour
	{
		/// <summary>
		/// Starting at 0 means the first availability call always runs a real ping; until then the
		/// cached result is false.
		/// </summary>
		private static int _prevTimestamp = 0;
		private static bool _lastResult = false;
		private static Func<string, bool> _pingFunc;

		public static void Init()
		{
			// A second Init returns early, so only one DeviceInfo game object is created.
			if (javaClass != null)
				return;

			GameObject deviceInfo = new GameObject("DeviceInfo");
			deviceInfo.AddComponent<DeviceInfo>();
			javaClass = new AndroidJavaClass("unity.pfplugins.com.deviceinfo.DeviceInfoDelegate");
		}

		public static string UsedRamMemory
		{
			get
			{
				return javaClass.CallStatic<String>("UsedRamMemory");
			}
		}

		public static int SDKVersion
		{
			get
			{
				return javaClass.CallStatic<Int32>("APIVersion");
			}
		}

		public static string BundleVersion
		{
			get
			{
				return javaClass.CallStatic<String>("GetBundleVersion", Android.GetUnityActivity());
			}
			private set { }
		}

		public enum NETWORK_TYPE
		{
			GPRS = 1,
			EDGE = 2,
			UMTS = 3,
			HSDPA = 8,
			HSUPA = 9,
			HSPA = 10,
		};

		public static string SystemVersion
		{
			get
			{
				return String.Empty;
			}
		}

		public static string Platform
		{
			get
			{
				string p = String.Empty;
				p = "and";
				return p;
			}
		}

		public static string SystemLanguage
		{
			get
			{
				string l = String.Empty;
				l = javaClass.CallStatic<String>("GetSystemLanguage");
				return l;
			}
		}
		
		public static int NetworkType
		{
			get
			{
				return javaClass.CallStatic<int>("NetworkType", Android.GetUnityActivity());
			}
		}

		private static AndroidJavaClass javaClass;

		/// <summary>
		/// Example: a check at timestamp 100 caches its result; a call at 103 returns the cache,
		/// and a call at 105 pings again, since 105 − 100 is not below 5.
		/// </summary>
		public static bool IsNetworkAvailable()
		{
			if (HasInternetCheckTimeoutPassed())
			{
				var destinations = new string[] { "http://cdn2.pingcheck.example/ping.txt", "http://cdn7.pingcheck.example/ping.txt" };
				SetPingFunction();
				var isAvbl = _pingFunc(destinations[0]);
				if (!isAvbl)
				{
					isAvbl = _pingFunc(destinations[1]);
				}
				
				PrintPingResult(isAvbl);
				_lastResult = isAvbl;
				return isAvbl;
			}

			return _lastResult;
		}

		public static bool IsRooted
		{
			get
			{
				return javaClass.CallStatic<bool>("IsRooted");
			}
		}

		public static bool IsAppInstalled(string parameter)
		{
			return IsAppInstalledOnAndroid(parameter);
		}

		/// <summary>
		/// getLaunchIntentForPackage returns null for a package that is absent or has no launcher.
		/// An exception in that call is logged and also leaves null, so the result is false.
		/// </summary>
		private static bool IsAppInstalledOnAndroid(string bundleId)
		{
			try
			{
				AndroidJavaObject activity = DeviceInfo.Android.GetUnityActivity();
				AndroidJavaObject packageManager = activity.Call<AndroidJavaObject>("getPackageManager");
				AndroidJavaObject launchIntent = null;
				try
				{
					launchIntent = packageManager.Call<AndroidJavaObject>("getLaunchIntentForPackage", bundleId);
				}
				catch (Exception ex)
				{
					UnityEngine.Debug.LogWarning("AppDetector: Can't find app: " + ex.ToString());
				}

				return (launchIntent != null);
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.Log("AppDetector: Caught exception: " + ex.ToString());
			}
			return false;
		}

		private static bool IsAppInstalledOnIos(string urlScheme)
		{
			return false;
		}

		private static bool HasInternetCheckTimeoutPassed()
		{
			int unixTimestamp = PFExtension.GetTimestamp();
			if (unixTimestamp - _prevTimestamp < 5)
				return false;

			_prevTimestamp = unixTimestamp;
			return true;
		}

		private static void SetPingFunction()
		{
			_pingFunc = Ping;
		}

		/// <summary>
		/// Succeeds only when the host resolves, the status is 200 through 298, and the first 80
		/// characters read contain "OK". Any exception, including the 2500 ms timeout, yields
		/// false.
		/// </summary>
		private static bool Ping(string url)
		{
			UnityEngine.Debug.Log("Ping url: " + url);

			string str = string.Empty;
			Uri target = WebHosts.Resolve(url, out string offline); // game hosts go to the local server; others are unreachable
			if (target == null) { Debug.Log(offline); return false; }
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(target);
			request.Timeout = 2500;
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					if ((int)response.StatusCode >= 299 || (int)response.StatusCode < 200)
						return false;

					using (StreamReader reader = new StreamReader(response.GetResponseStream()))
					{
						char[] text = new char[80];

						reader.Read(text, 0, text.Length);
						foreach (char c in text)
							str += c;

						return str.Contains("OK");
					}
				}
			}
			catch (Exception e)
			{
				Debug.Log(e.Message);
			}
			
			return false;
		}

		private static void PrintPingResult(bool isAvbl)
		{
			UnityEngine.Debug.Log(isAvbl ? "Ping has been successfully done, internet is <color=green>available</color>" : "Ping failed, internet is <color=red>not available</color>");
		}

		public class Android
		{
			public static AndroidJavaClass GetUnityPlayer()
			{
				return new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			}

			/// <summary>
			/// Reads the static currentActivity field of Unity's UnityPlayer Java class.
			/// </summary>
			public static AndroidJavaObject GetUnityActivity()
			{
				return Android.GetUnityPlayer().GetStatic<AndroidJavaObject>("currentActivity");
			}
		}
	}
}
