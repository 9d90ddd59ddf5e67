/*
 * Decides whether the installed app is older than the version the server reports and, if so, shows
 * an update prompt that opens the store link. Check resets the update flag and stores the
 * callback, then requests the version, or reports an error straight away when offline.
 * OnVersionGet compares either the freshly parsed server version, which it also saves, or the last
 * saved one. The success callback runs only when no prompt is shown, and then at most once.
 */
using System;
using Newtonsoft.Json.Linq;
using Garmerel.Native.Crossplatform;
using UnityEngine;

public class AppVersionChecker {
	private static Action _onCheckSuccessfulFinish;

	public static bool IsAppNeedUpdate { get; private set; }

	public static void Check (Action onSuccessCallback) {
		IsAppNeedUpdate = false;
		_onCheckSuccessfulFinish = onSuccessCallback;
		if (DeviceInfo.IsNetworkAvailable()) {
			TALTETRA.RequestSettings.CheckVersion(OnVersionGet);
		} else {
			OnVersionGet(TALTETRA.Request.ResponseStatus.ERROR, "No internet");
		}
	}

	private static void OnVersionGet (TALTETRA.Request.ResponseStatus status, string response) {
		if (status == TALTETRA.Request.ResponseStatus.OK) {
			string appVersion = GetAppVersionFromResponse(response);
			SettingsManager.SetServerAppVersion(appVersion);
			// IsAppVersionActual returns null when either version is empty; !null is null, so "??
			// false" treats an unknown result as up to date and finishes the check.
			if (!IsAppVersionActual(appVersion) ?? false) {
				ShowInfoWindow();
			} else {
				FinishAfterServerResponse();
			}
		} else {
			// On request failure or no network, falls back to the version saved from the last
			// successful response.
			if (!IsAppVersionActual(SettingsManager.GetServerAppVersion()) ?? false) {
				ShowInfoWindow();
			} else {
				FinishAfterServerResponse();
			}
		}
	}

	private static void FinishAfterServerResponse () {
		if (_onCheckSuccessfulFinish != null) {
			_onCheckSuccessfulFinish();
			// Cleared after the call so a repeated finish cannot invoke it twice.
			_onCheckSuccessfulFinish = null;
		}
	}

	private static string GetAppVersionFromResponse (string response) {
		string result = string.Empty;
		JToken responseObject = null;
		try {
			JObject responseJson = JObject.Parse(response);
			responseObject = responseJson["response"];
		} catch (Exception exc) {
			Debug.Log("Caught exception! Can't parse app version response. Error text: " + exc);
		}
		if (responseObject != null) {
			JToken dataJson = responseObject["data"];
			// An empty "data" array is treated like a missing version, so the result stays empty.
			if (dataJson != null && dataJson.ToString() != "[]") {
				JToken appVersionJson = dataJson["app_version"];
				if (appVersionJson != null) {
					result = appVersionJson.ToString();
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Missing or non-numeric parts become 0 and parts past the third are ignored, e.g. "1.2" gives
	/// [1,2,0] and "1.x.3" gives [1,0,3].
	/// </summary>
	private static int[] ParseVersionString (string appVersion) {
		int[] numbers = { 0, 0, 0 };
		string[] versionParts = appVersion.Split('.');
		for (int i = 0; i < versionParts.Length && i < numbers.Length; i++) {
			int.TryParse(versionParts[i], out numbers[i]);
		}
		return numbers;
	}

	public static bool? IsAppVersionActual (string versionFromServer) {
		bool? result = null;
		if (!string.IsNullOrEmpty(DeviceInfo.BundleVersion) && !string.IsNullOrEmpty(versionFromServer)) {
			int[] serverNumbers = ParseVersionString(versionFromServer);
			int[] currNumbers = ParseVersionString(DeviceInfo.BundleVersion);
			Debug.Log("-appupd: Current app version = " + DeviceInfo.BundleVersion + "; new app version = " + versionFromServer);
			// The first differing part decides, so current 1.4.0 against server 1.3.9 returns true
			// at 4 > 3; equal versions fall through to true.
			for (int i = 0; i < currNumbers.Length; i++) {
				if (currNumbers[i] < serverNumbers[i]) {
					return false;
				} else if (currNumbers[i] > serverNumbers[i]) {
					return true;
				}
			}
			return true;
		}
		return result;
	}

	private static void OnUserConfirm () {
		Debug.Log("-appupd: User confirmed app update");
		Application.OpenURL(Main.playStoreLink);
		// Shows the prompt again after opening the store, so it stays on screen.
		ShowInfoWindow();
	}

	private static void ShowInfoWindow () {
		WindowsManager.instance.ShowInfo(WindowTitle, WindowDescription, ButtonTitle, OnUserConfirm);
		IsAppNeedUpdate = true;
	}

	private static string WindowTitle {
		get {
			return Main.GetApplicationSystemLanguage() == "ru" ? "Доступно обновление!" : "Update is available!";
		}
	}

	private static string WindowDescription {
		get {
			return Main.GetApplicationSystemLanguage() == "ru" ? "Отличные новости! Доступна новая версия игры." : "Good news! A new version of the game is available.";
		}
	}

	private static string ButtonTitle {
		get {
			return Main.GetApplicationSystemLanguage() == "ru" ? "Обновить" : "Update";
		}
	}

}
