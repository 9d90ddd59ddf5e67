/*
 * Builds the sync requests for the social server and parses parts of the sync response. Default
 * sends a full device and profile sync, Levels sends the same data with level statistics, and
 * LevelComplete reports one level. While SharedPrefs reports a sync in flight, Default and Levels
 * queue a callback that rebuilds the query when it finally runs. Both builders read the stored
 * synchronized account, a platform and an id joined by an underscore, and store the passed pair
 * when the account is local. RequestSyncParser reads the library url from a response and pulls
 * ids, a language and a timestamp out of urls with lookaround regexes.
 */
using UnityEngine;
using System;
using TALTETRA;
using Newtonsoft.Json.Linq;
using Garmerel.Native.Crossplatform;

namespace TALTETRA
{
	public class RequestSync: Request
	{
		protected static string method = "mobile_sync";

		public RequestSync():base() {}

		public static void Default(string platformId, string socialId, Action<ResponseStatus, string> callback, bool noResponse = false, bool shortSync = false)
		{
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			// Social type defaults to VK and becomes OK only on the ok platform.
			Main.instance.server.SetSocialType(SocialType.VK);
			if (SettingsManager.IsPlatform("ok")) {
				Main.instance.server.SetSocialType(SocialType.OK);
			}
			Query query = GetDefaultQuery(platformId, socialId, noResponse, shortSync);

			// Wraps the caller's callback so the ad manager gets every result, even when no
			// callback was passed.
			Action<ResponseStatus, string> syncCallback = delegate(ResponseStatus responseStatus, string result) {
				if (callback != null) {
					callback(responseStatus, result);
				}
				AdvertisementManager.Instance.UpdateAds(result);
			};

			if (SharedPrefs.isInvoked) {
				Debug.Log("---------- mobile sync already in progress: " + SharedPrefs.isInvoked);
				// The deferred send rebuilds the query, so it reflects the state at the time it
				// actually goes out.
				SharedPrefs.AddCallback(delegate() {
					query = GetDefaultQuery(platformId, socialId, noResponse, shortSync);
					Main.instance.server.SendRequest(query, syncCallback);
				});
			} else {
				Main.instance.server.SendRequest(query, syncCallback);
			}
		}

		public static void Levels(string platformId, string socialId, bool noResponse = true, Action callback = null)
		{
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Query query = GetLevelStatisticQuery(platformId, socialId, noResponse);

			// Only signals completion; the status and result are dropped.
			Action<ResponseStatus, string> syncCallback = delegate(ResponseStatus responseStatus, string result) {
				if (callback != null) {
					callback();
				}
			};

			if (SharedPrefs.isInvoked) {
				Debug.Log("---------- mobile sync already in progress: " + SharedPrefs.isInvoked);
				SharedPrefs.AddCallback(delegate() {
					query = GetLevelStatisticQuery(platformId, socialId, noResponse);
					Main.instance.server.SendRequest(query, syncCallback);
				});
			} else {
				Main.instance.server.SendRequest(query, syncCallback);
			}
		}

		/// <summary>
		/// Sent at once, with no check for a sync in flight.
		/// </summary>
		public static void LevelComplete(string socialId, int level, Action<Request.ResponseStatus, string> callback)
		{
			Main.instance.server.SetServerType(ServerType.SERVER_TYPE_SOCIAL);
			Query query = GetLevelCompleteQuery(socialId, level);
			Main.instance.server.SendRequest(query, callback);
		}

		protected static Query GetDefaultQuery(string platformId, string socialId, bool noResponse, bool shortSync = false, bool needCalculateHash = true)
		{
			Query query = new Query();
			query.Add("method", method, false);
			query.Add("action", "default", false);
			query.Add("no_response", noResponse ? "1" : "0", false);
			query.Add("language", Main.GetApplicationSystemLanguage(), false);
			query.Add("device_language", Application.systemLanguage.ToString(), false);
			query.Add("device_os", SystemInfo.operatingSystem, false);
			query.Add("app_version", DeviceInfo.BundleVersion, false);
			query.Add("device_name", SystemInfo.deviceModel.ToString(), false);
			query.Add("device_id", SharedPrefs.UniqueId, false);
			query.Add("old_device_id", SystemInfo.deviceUniqueIdentifier, false);
			query.Add("device_type", SystemInfo.deviceType.ToString(), false);
			query.Add("prompt_referal_level", UserData.instance.bulbulyatorActive ? "0" : "1", false);

			string syncPlatform;
			string syncSocialID;
			string currentAccount = SettingsManager.GetSynchronizedAccount();
			// A missing account, or one without an underscore, counts as local with id 0;
			// otherwise e.g. vk_123 gives platform vk and id 123, and only the first two pieces
			// are used.
			if (string.IsNullOrEmpty(currentAccount) || !currentAccount.Contains("_")) {
				syncPlatform = "local";
				syncSocialID = "0";
			} else {
				string[] parts = currentAccount.Split('_');
				syncPlatform = parts[0];
				syncSocialID = parts[1];
			}

			// A stored non-local account that differs from the passed pair is overridden for this
			// query only and not saved; a local one is replaced in storage by the passed pair.
			if (syncPlatform != "local")
			{
				if (syncPlatform != platformId || syncSocialID != socialId) {
					syncPlatform = platformId;
					syncSocialID = socialId;
				}
			}
			else
			{
				SettingsManager.SetSynchronizedAccount(platformId + "_" + socialId);
			}

			// Currency is read for the resolved pair, which may differ from the passed one.
			query.Add("currency", UserDataManager.GetMoneyToAuthorizeFromJson(syncPlatform, syncSocialID).ToString(), false);
			Debug.Log("### SHORT SYNC? : " + shortSync);
			// A short sync sends level statistics; otherwise the current level is sent only when
			// the stored account was local.
			if (shortSync) {
				query.Add("level_statistics", UserDataManager.GetLevelStatisticToAuthorizeFromJson(syncPlatform, syncSocialID), false);
			} else if(syncPlatform.Equals("local")) {
				query.Add("level", UserDataManager.GetCurrentLevel(syncPlatform, syncSocialID), false);
			}

			// This flag follows the passed platform, not the stored account.
			query.Add("local", platformId == "local" ? "1" : "0", false);
			query.Add("pid", socialId, false);
			string platform = "and";
			query.Add("platform", platform, false);
			query.Add("first_name", UserData.instance.firstName, false);
			query.Add("last_name", UserData.instance.lastName, false);
			// The avatar goes as a one-element JSON array with its link, size 50 and square 1.
			if (UserData.instance.avatar != null) {
				JArray avatarInfo = new JArray();
				JObject jObject = new JObject {
					{ "link", UserData.instance.avatar },
					{ "size", "50" },
					{ "square", "1" }            
				};
				avatarInfo.Add(jObject);
				query.Add("avatar_info", avatarInfo.ToString(), false);
			}
			query.Add("birthdate", UserData.instance.bdate, false);
			query.Add("sex", UserData.instance.sex, false);
			string appFriends = String.Join(",", FriendsManager.GetAppFriendsSyncArray());
			query.Add("app_friends", appFriends, false);
			query.Add("gcm_id", OneSignalController.PushToken, false);
			// Levels passes false here and adds the required fields itself once the statistics
			// field is in the query.
			if(needCalculateHash) {
				AddRequiredFieids(ref query);
			}
			return query;
		}

		protected static Query GetLevelStatisticQuery(string platformId, string socialId, bool noResponse) {
			string syncPlatform;
			string syncSocialID;
			string currentAccount = SettingsManager.GetSynchronizedAccount();
			// Same account resolution as GetDefaultQuery, done here because the statistics below
			// use the resolved pair.
			if (currentAccount == null || currentAccount.Length == 0 || !currentAccount.Contains("_")) {
				syncPlatform = "local";
				syncSocialID = "0";
			} else {
				string[] parts = currentAccount.Split('_');
				syncPlatform = parts[0];
				syncSocialID = parts[1];
			}

			if (syncPlatform != "local") {
				if(syncPlatform != platformId || syncSocialID != socialId) {
					syncPlatform = platformId;
					syncSocialID = socialId;
				}
			}
			else {
				SettingsManager.SetSynchronizedAccount(platformId + "_" + socialId);
			}

			Query query = new Query();
			// The base query uses SettingsManager's platform and id rather than the arguments,
			// with noResponse forced on and required fields left out.
			query = GetDefaultQuery(SettingsManager.GetPlatform(), SettingsManager.GetId(), true, false, false);
			// If adding statistics throws, a warning is logged and the query goes out without
			// them.
			try
			{
				query.Add("level_statistics", UserDataManager.GetLevelStatisticToAuthorizeFromJson(syncPlatform, syncSocialID), false);
			}
			catch
			{
				Debug.LogWarning("Already have level statistics");
			}
			AddRequiredFieids(ref query);
			return query;
		}

		protected static Query GetLevelCompleteQuery(string socialId, int level)
		{
			Query query = new Query();
			query.Add("method", method, false);
			query.Add("action", "level_complete", false);
			query.Add("social_id", socialId, false);
			query.Add("level", level.ToString(), false);
			AddRequiredFieids(ref query);
			return query;
		}
	}
}

public class RequestSyncParser
{
	public static string GetLibraryUrl(JToken syncResponseToken)
	{
		var libraryUrlToken = syncResponseToken["data"]["library_url"];
		string libraryUrl = libraryUrlToken.ToString();
		return libraryUrl;
	}

	public static string GetLibraryId(string libraryUrl)
	{
		// Digits after /lib_ up to the next underscore; e.g. .../lib_42_en_x gives 42, and no
		// match gives an empty string.
		var regex = @"(?<=/lib_)[0-9]{0,}(?=_)";
		var reg = new System.Text.RegularExpressions.Regex(regex);
		var match = reg.Match(libraryUrl);

		string libraryId = match.ToString();
		return libraryId;
	}

	public static string GetLibraryLanguage(string libraryUrl)
	{
		// Lowercase letters after a digit, any one character and an underscore, ending before the
		// next underscore; e.g. lib_42_en_x gives en.
		var regex = @"(?<=[0-9]._)[a-z]+(?=_)";
		var reg = new System.Text.RegularExpressions.Regex(regex);
		var match = reg.Match(libraryUrl);

		return match.ToString();
	}

	public static string GetZoneId(string zoneUrl)
	{
		// Digits after a digit and an underscore, ending before the next underscore; e.g.
		// zone_555_3_x gives 3.
		string regex = @"(?<=[0-9]_)[0-9]+(?=_)";
		System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regex);
		System.Text.RegularExpressions.Match match = reg.Match(zoneUrl);
		string zoneId = match.ToString();
		return zoneId;
	}

	public static string GetZoneTimestamp(string zoneUrl)
	{
		// Digits right after zone_ that are followed by an underscore and more digits; e.g.
		// zone_555_3_x gives 555.
		string regex = @"(?<=zone_)[0-9]+(?=_[0-9]+)";
		System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(regex);
		System.Text.RegularExpressions.Match match = reg.Match(zoneUrl);
		string zoneId = match.ToString();
		return zoneId;
	}
}
