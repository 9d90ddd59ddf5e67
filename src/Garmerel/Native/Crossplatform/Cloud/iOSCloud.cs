/*
 * Bridges the game's cloud save to native iOS functions and reconciles it with local progress.
 * SaveToCloud builds a payload and hands it to native code as bytes. For local-platform users the
 * payload is the raw PlayerPrefs string; otherwise it is "auth_save" followed by '@'-joined
 * fields. LoadFromCloud asks native code to fetch the save and deliver it to HandleReceivedSave as
 * a base64 string. That method keeps the decoded text in _tempGameData, settles which session id
 * wins, then shows a compare window or reports Same or Error through CloudDelegate. SetLocalData
 * applies whatever _tempGameData holds, so it belongs after HandleReceivedSave.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Garmerel;

namespace Garmerel.Native.Crossplatform.Cloud
{
	public class iOSCloud : ICloud
	{
		public void DeleteSaveFromCloud(string gameName)
		{
			_PF_GC_DeleteSavedGame(gameName);
		}

		/// <summary>
		/// Save data received from the cloud, kept here until SetLocalData applies it.
		/// </summary>
		string _tempGameData = string.Empty;
		/// <summary>
		/// Decodes the base64 text with Convert.FromBase64String and turns it back into a string
		/// with Extension.IO.FromByteArray&lt;string&gt;, the counterpart of ToByteArray in
		/// SaveToCloud. A null or empty argument reports Error and touches no state.
		/// </summary>
		public void HandleReceivedSave(string byteString)
		{
			if (!string.IsNullOrEmpty(byteString))
			{
				byte[] bytes = System.Convert.FromBase64String(byteString);
				var prefs = Extension.IO.FromByteArray<string>(bytes);
				_tempGameData = prefs;

				// Cloud level, money and session id start out as the local values. If parsing
				// fails or is skipped, they still match local data and the comparison below
				// reports Same.
				var lvl = LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID;
				var money = UserData.instance.money.GetCount("currency2");
				var localSessionId = UserData.instance.SessionID;

				if (SettingsManager.IsPlatform(PlatformLocal.name))
				{
					try
					{
						// A save in auth format is skipped on the local platform. Text shorter
						// than the nine-character prefix makes Substring throw inside
						// IsSaveForAuthorizedUser, and the catch below only logs it.
						if (!IsSaveForAuthorizedUser(_tempGameData))
						{
							var data = JToken.Parse(_tempGameData);
							lvl = LevelLibrary.instance.GetItem(System.Convert.ToInt32(data["levelStatistics"]["currentLevel"])).dotID;
							money = System.Convert.ToInt32(data["money"]["currency2"]);
							var sessionID = System.Convert.ToInt32(data["sessionID"]);
							Debug.Log("local sessionIDs before check :cloud session " + sessionID + "  local session id " + localSessionId + " need change session " + UserData.instance.NeedChangedSession);
							// Starting a new session bumps both ids by one and clears the flag, so
							// this happens once. Example: cloud 5, local 3 with the flag set
							// become 6 and 4; the check below then makes 6 the session id.
							if (UserData.instance.NeedChangedSession)
							{
								UserData.instance.SessionBeginTime = PFExtensions.PFExtension.GetTimestampInMilliseconds();
								sessionID += 1;
								localSessionId += 1;
								UserData.instance.SessionID = localSessionId;
								UserData.instance.NeedChangedSession = false;
								Main.instance.pfevents.sessionID = localSessionId;
							}
							// The larger id wins and is also stored in pfevents.sessionID, which
							// SetLocalData later reads and resets.
							if (sessionID > localSessionId)
							{
								UserData.instance.SessionID = sessionID;
								Main.instance.pfevents.sessionID = sessionID;
							}

							Debug.Log("local sessionIDs after check: cloud session " + sessionID + "  local session id " + localSessionId);
						}
					} catch (System.Exception ex)
					{
						Debug.Log("=== Caught exception! Can't parse cloud data for local user. Error text: " + ex);
					}
				}
				else
				{
					string cleanString = ClearAuthData(_tempGameData);
					Debug.Log("=== tempGameData: " + cleanString);
					// After ClearAuthData, the fields follow the order SaveToCloud wrote them in,
					// minus the prefix. Index 0 is the money JSON and index 10 is the session id.
					string[] save = cleanString.Split('@');
					//Money
					var money_data = JObject.Parse(save[0]);
					Debug.Log("=== Money json : " + money_data);
					money = System.Convert.ToInt32(money_data["currency2"]);
					// Platform saves keep the session id in the eleventh field instead of a "sessionID" key
					var sessionID = localSessionId;
					if (save.Length > 10)
					{
						sessionID = System.Convert.ToInt32(save[10]);
					}
					Debug.Log("platform sessionIDs before check :cloud session " + sessionID + "  local session id " + localSessionId + " need change session " + UserData.instance.NeedChangedSession);
					if (UserData.instance.NeedChangedSession)
					{
						UserData.instance.SessionBeginTime = PFExtensions.PFExtension.GetTimestampInMilliseconds();
						sessionID += 1;
						localSessionId += 1;
						UserData.instance.SessionID = localSessionId;
						Main.instance.pfevents.sessionID = localSessionId;
						UserData.instance.NeedChangedSession = false;
					}

					if (sessionID > localSessionId)
					{
						UserData.instance.SessionID = sessionID;
						Main.instance.pfevents.sessionID = sessionID;
					}
					else if(sessionID < localSessionId)
					{
						Main.instance.pfevents.sessionID = localSessionId;
					}

					Debug.Log("platform sessionIDs after check: cloud session " + sessionID + "  local session id " + localSessionId);
				}

				Debug.Log("=== Cloud level : " + lvl);
				Debug.Log("=== Cloud money : " + money);
				Debug.Log("=== Local level : " + LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID);
				Debug.Log("=== Local money : " + UserData.instance.money.GetCount("currency2"));

				// Local-platform users see the compare window only when level or money differ; the
				// local values come first, then the cloud's. Auth users always get the window,
				// with the local level in both columns because the auth payload carries no level.
				if (SettingsManager.IsPlatform(PlatformLocal.name))
				{
					if (lvl != LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID
						|| money != UserData.instance.money.GetCount("currency2"))
					{
						Debug.Log("=== Show Cloud Compare Window for local");
						WindowsManager.instance.HideLoading();
						WindowsManager.instance.ShowCloudProgress(
							new string[] { LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID.ToString(), UserData.instance.money.GetCount("currency2").ToString() },
							new string[] { lvl.ToString(), money.ToString() }
						);
					}
					else
					{
						Debug.Log("=== Cloud and local data are same");
						CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.Same);
					}
				}
				else
				{
					Debug.Log("=== Show Cloud Compare Window for auth user");
					WindowsManager.instance.HideLoading();
					WindowsManager.instance.ShowCloudProgress(
						new string[] { LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID.ToString(), UserData.instance.money.GetCount("currency2").ToString() },
						new string[] { LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID.ToString(), money.ToString() }
					);
				}
			}
			else
			{
				Debug.Log("=== Handle received save is EMPTY");
				CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.Error);
			}
		}

		/// <summary>
		/// The native fetch is given the game object name and the method name "HandleReceivedSave"
		/// so it can deliver the result there. Renaming that method breaks the callback.
		/// </summary>
		public void LoadFromCloud(string gameName, string goDelegate)
		{
			Debug.Log("=== Load from cloud");
			_PF_GC_FetchSavedGame(goDelegate, "HandleReceivedSave", gameName);
		}

		/// <summary>
		/// Does nothing when the native side reports the cloud as unconfigured. An empty payload is
		/// never sent.
		/// </summary>
		public void SaveToCloud(string gameName)
		{
			if (!_PF_IsCloudConfigured())
			{
				Debug.Log("=== Stop save to cloud, iCloud not configurated");
				return;
			}

			var data = string.Empty;
			if (SettingsManager.IsPlatform(PlatformLocal.name))
			{
				data = PlayerPrefs.GetString(UserDataManager.CurrentPlatform);
			}
			else
			{
				// This field order is read back by index in SetLocalData (money 0 through
				// ViralityLastSend 13) and in HandleReceivedSave (session id at 10). New fields
				// belong at the end only. The leading "auth_save@" is what IsSaveForAuthorizedUser
				// detects.
				data += "auth_save" + "@";
				data += UserData.instance.SerializeMoney() + "@";
				data += UserData.instance.SerializeBoosts() + "@";
				data += UserData.instance.SerializeBuffs() + "@";
				data += UserData.instance.bulbulyatorActive + "@";
				data += UserData.instance.isBulbulyatorForceShowed + "@";
				data += UserData.instance.dailyBonusDelta + "@";
				data += UserData.instance.dailyBonusGrade + "@";
				data += UserData.instance.dailyBonusLastTaken + "@";
				data += UserData.instance.supersaleRewardGiven + "@";
				data += UserData.instance.SerializeCatchMe() + "@";
				data += UserData.instance.SessionID + "@";
				data += UserData.instance.SerializeVideoAds() + "@";
				data += UserData.instance.feedbackSended + "@";
				data += UserData.instance.ViralityLastSend;
			}

			if (!string.IsNullOrEmpty(data))
			{
				byte[] gameData = Extension.IO.ToByteArray(data);
				// The native save takes the buffer together with its explicit byte length.
				_PF_GC_SaveGame(gameName, gameData, (uint)gameData.Length);
			}
		}

		#region Cloud bindings
		/// <summary>
		/// "__Internal" binds these to functions compiled into the iOS app binary itself.
		/// </summary>
		[DllImport("__Internal")] static extern void _PF_GC_SaveGame(string name, byte[] dataBuffer, uint bufferLength);
		[DllImport("__Internal")] static extern void _PF_GC_DeleteSavedGame(string name);
		[DllImport("__Internal")] static extern void _PF_GC_FetchSavedGame(string goName, string methodName, string name);
		[DllImport("__Internal")] static extern bool _PF_IsCloudConfigured();

		public void DisplaySavedGames()
		{
			Debug.Log("Not implemented on iOS platform");
		}
		#endregion

		/// <summary>
		/// Local-platform users get the whole cloud string written back into PlayerPrefs and
		/// reloaded. Auth users get each field parsed into UserData.
		/// </summary>
		public void SetLocalData()
		{
			if (SettingsManager.IsPlatform(PlatformLocal.name))
			{
				PlayerPrefs.SetString(UserDataManager.CurrentPlatform, _tempGameData);
				UserData.instance.LoadFromSave();
			}
			else
			{
				string cleanString = ClearAuthData(_tempGameData);
				Debug.Log("=== tempGameData: " + cleanString);
				string[] save = cleanString.Split('@');

				string moneyData = string.Empty;
				string boostData = string.Empty;
				string buffData = string.Empty;
				string bulbulyatorActive = string.Empty;
				string isBulbulyatorForceShowed = string.Empty;
				string dailyBonusDelta = string.Empty;
				string dailyBonusDay = string.Empty;
				string dailyBonusLastGiven = string.Empty;
				string supersaleRewardGiven = string.Empty;
				string catchMe = string.Empty;
				string sessionID = string.Empty;
				string videoAds = string.Empty;
				string feedbackSended = string.Empty;
				string lastViralitySend = string.Empty;

				// Missing trailing fields stay empty, so shorter saves still load. Money, boosts
				// and buffs are parsed without an emptiness check, so the save needs its first
				// three fields.
				if (save.Length > 0) moneyData = save[0];
				if (save.Length > 1) boostData = save[1];
				if (save.Length > 2) buffData = save[2];
				if (save.Length > 3) bulbulyatorActive = save[3];
				if (save.Length > 4) isBulbulyatorForceShowed = save[4];
				if (save.Length > 5) dailyBonusDelta = save[5];
				if (save.Length > 6) dailyBonusDay = save[6];
				if (save.Length > 7) dailyBonusLastGiven = save[7];
				if (save.Length > 8) supersaleRewardGiven = save[8];
				if (save.Length > 9) catchMe = save[9];
				if (save.Length > 10) sessionID = save[10];
				if (save.Length > 11) videoAds = save[11];
				if (save.Length > 12) feedbackSended = save[12];
				if (save.Length > 13) lastViralitySend = save[13];

				Debug.Log($"Money data : {moneyData}");
				Debug.Log($"Boost data : {boostData}");
				Debug.Log($"Buff data : {buffData}");
				Debug.Log($"Bulbulyator Active : {bulbulyatorActive}");
				Debug.Log($"Is Bulbulyator Force Showed : {isBulbulyatorForceShowed}");
				Debug.Log($"Daily bonus delta : {dailyBonusDelta}");
				Debug.Log($"Daily bonus grade : {dailyBonusDay}");
				Debug.Log($"Daily bonus last taken : {dailyBonusLastGiven}");
				Debug.Log($"Supersale reward given : {supersaleRewardGiven}");
				Debug.Log("lastViralitySend : " + lastViralitySend);

				UserData.instance.ParseMoney(JObject.Parse(moneyData), true);
				UserData.instance.ParseBoosts(JObject.Parse(boostData), true);
				UserData.instance.ParseBuff(JObject.Parse(buffData), true);
				UserData.instance.tutorial.PassScenario(0);
				if (!string.IsNullOrEmpty(catchMe))
					UserData.instance.ParseCatchMe(JObject.Parse(catchMe), true);

				if (!string.IsNullOrEmpty(videoAds))
					UserData.instance.ParseVideoAds(JObject.Parse(videoAds), true);

				// TryParse writes false or 0 on failure, so each unreadable field falls back to
				// that default independently of the previous one.
				bool readValue = false;
				bool.TryParse(bulbulyatorActive, out readValue);
				UserData.instance.bulbulyatorActive = readValue;

				bool.TryParse(feedbackSended, out readValue);
				UserData.instance.feedbackSended = readValue;

				bool.TryParse(isBulbulyatorForceShowed, out readValue);
				UserData.instance.isBulbulyatorForceShowed = readValue;

				long l_readValue = 0;
				long.TryParse(dailyBonusDelta, out l_readValue);
				UserData.instance.dailyBonusDelta = l_readValue;

				int i_readValue = 0;
				int.TryParse(dailyBonusDay, out i_readValue);
				UserData.instance.dailyBonusGrade = i_readValue;
				Debug.Log("-== db day set to " + dailyBonusDay);

				int li_readValue = 0;
				int.TryParse(dailyBonusLastGiven, out li_readValue);
				UserData.instance.dailyBonusLastTaken = li_readValue;

				bool.TryParse(supersaleRewardGiven, out readValue);
				UserData.instance.supersaleRewardGiven = readValue;

				int lvi_readValue = 0;
				int.TryParse(lastViralitySend, out lvi_readValue);
				UserData.instance.ViralityLastSend = lvi_readValue;

				// A positive pfevents.sessionID is the id chosen in HandleReceivedSave. It is
				// consumed here and reset to 0. Otherwise field 10 of the cloud save is used, or 0
				// if it is absent or unreadable.
				if (Main.instance.pfevents.sessionID > 0)
				{
					Debug.Log("save new sessionID " + Main.instance.pfevents.sessionID + " from SetLocalData platform ");
					UserData.instance.SessionID = Main.instance.pfevents.sessionID;
					Main.instance.pfevents.sessionID = 0;
					UserData.instance.Save(true);
				}
				else
				{
					int SessionNumber = 0;
					int.TryParse(sessionID, out SessionNumber);
					UserData.instance.SessionID = SessionNumber;
					UserData.instance.Save(false);
				}
			}
		}

		private string ClearAuthData(string data)
		{
			if (IsSaveForAuthorizedUser(data))
			{
				Debug.Log("=== lishnee");
				data = data.Substring("auth_save".Length + 1);
			}
			return data;
		}

		/// <summary>
		/// Compares the first nine characters with "auth_save". Shorter input makes Substring throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		private bool IsSaveForAuthorizedUser(string save)
		{
			string prefix = save.Substring(0, "auth_save".Length);
			Debug.Log("=== prefix = " + prefix);
			return prefix == "auth_save";
		}
	}
}
