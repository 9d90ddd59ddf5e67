/*
 * Stores and restores player progress through Google Play Games saved games on Android. Reads and
 * writes both open the named save through OpenSavedGame, which records the mode in _saveMode.
 * OnSavedGameOpened then either reads the bytes and passes the decoded string to
 * HandleReceivedSave, or builds the save string and commits it through SaveGame.
 * HandleReceivedSave keeps the cloud string in _tempGameData and shows a comparison of local and
 * cloud level and money. SetLocalData later applies that stored string, so it has to run after
 * HandleReceivedSave. Read failures are reported through CloudDelegate.InvokeOnFinish with Error,
 * while write failures are only logged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Garmerel;
using PFExtensions;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Garmerel.Native.Crossplatform.Cloud
{
	public class AndroidCloud : ICloud
	{
		/// <summary>
		/// Set before each open so that the shared OnSavedGameOpened callback knows whether to read
		/// or write. It also decides whether an open failure is reported to CloudDelegate
		/// listeners, which happens only for Read.
		/// </summary>
		private enum SaveMode
		{
			Read,
			Write
		}

		/// <summary>
		/// Last mode set by OpenSavedGame. DeleteSaveFromCloud does not set it, so its failure
		/// branch acts on whatever mode the previous open left here.
		/// </summary>
		private SaveMode _saveMode;
		/// <summary>
		/// Raw cloud save string kept by HandleReceivedSave for SetLocalData to apply. It stays
		/// empty until a non-empty save has been received.
		/// </summary>
		private string _tempGameData = string.Empty;

		/// <summary>
		/// Clears the cloud save by opening it and, in the open callback, committing an empty
		/// string over it instead of removing the file.
		/// </summary>
		public void DeleteSaveFromCloud(string gameName)
		{
			Debug.Log("=== Starting to save an empty data to cloud");

			GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGame = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
			savedGame.OpenWithAutomaticConflictResolution(gameName, GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork,
				GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseLongestPlaytime, SaveEmptyDataToCloud);
		}

		/// <summary>
		/// Open callback for DeleteSaveFromCloud. On success the save is overwritten with the bytes
		/// of an empty string. On failure, Error is sent to listeners only when the last recorded
		/// mode is Read.
		/// </summary>
		public void SaveEmptyDataToCloud(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game)
		{
			if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
			{
				Debug.Log("=== Writing cloud game " + game.Filename);

				byte[] savedData = Extension.IO.ToByteArray(string.Empty);

				Debug.Log("=== Trying to save an empty data to cloud");
				// Played time is written as zero both here and in the regular write path, which
				// are the two callers of SaveGame.
				var totalPlaytime = new TimeSpan(0);
				SaveGame(game, savedData, totalPlaytime);
			}
			else
			{
				Debug.LogWarning("=== Android on save game opened exception : " + status);

				if (_saveMode == SaveMode.Read)
					CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.Error);
			}
		}

		/// <summary>
		/// Receives the decoded cloud save and decides what to show. Local and cloud values start
		/// out equal. On the local platform they are replaced from the save's JSON; on other
		/// platforms only money and session ID are taken from the '@'-separated auth format. A
		/// differing level or money, or any auth save, opens the compare window, and an equal local
		/// save finishes with Same. An empty string finishes with Error.
		/// </summary>
		public void HandleReceivedSave(string byteString)
		{
			if (!string.IsNullOrEmpty(byteString))
			{
				// Stored before any parsing so that SetLocalData can later apply exactly this
				// string.
				_tempGameData = byteString;

				var localLevel = LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID;
				var localMoney = UserData.instance.money.GetCount("currency2");
				var localSessionID = UserData.instance.SessionID;
				// Cloud values default to the local ones, so any field that is not read from the
				// save counts as unchanged in the comparison.
				var cloudLevel = localLevel;
				var cloudMoney = localMoney;
				var cloudSessionID = localSessionID;
				if (SettingsManager.IsPlatform(PlatformLocal.name))
				{
					try
					{
						// Only plain JSON saves are parsed here. An auth-format save leaves the
						// cloud values equal to the local ones, so it ends as Same below. If
						// parsing throws, the catch logs it, and any fields read before the
						// exception keep their cloud values.
						if (!IsSaveForAuthorizedUser(byteString))
						{
							var json = JToken.Parse(byteString);
							// currentLevel is a level library index that is mapped to its dotID.
							// CheckCloudLevel then raises it if the completed levels show that a
							// later level is open.
							cloudLevel = LevelLibrary.instance.GetItem(Convert.ToInt32(json["levelStatistics"]["currentLevel"])).dotID;
							cloudLevel = CheckCloudLevel(json, cloudLevel);
							cloudMoney = Convert.ToInt32(json["money"]["currency2"]);
							cloudSessionID = Convert.ToInt32(json["sessionID"]);
							Debug.Log("local sessionIDs before check :cloud session "+ cloudSessionID + "  local session id " + localSessionID + " need change session "+ UserData.instance.NeedChangedSession);

							// Starting a new session bumps both IDs first. Example: local 5 and
							// cloud 7 with NeedChangedSession set give local 6, which is stored,
							// and cloud 8; the check below then stores 8 as the session ID.
							if (UserData.instance.NeedChangedSession)
							{
								UserData.instance.SessionBeginTime = PFExtension.GetTimestampInMilliseconds();
								cloudSessionID++;
								localSessionID++;
								UserData.instance.SessionID = localSessionID;
								UserData.instance.NeedChangedSession = false;
								Main.instance.pfevents.sessionID = localSessionID;
							}

							// The larger session ID wins. When the cloud ID is not larger, the
							// local ID stays as it is.
							if (cloudSessionID > localSessionID)
							{
								UserData.instance.SessionID = cloudSessionID;
								Main.instance.pfevents.sessionID = cloudSessionID;
							}
							Debug.Log("local sessionIDs after check: cloud session " + cloudSessionID + "  local session id " + localSessionID);
						}
					}
					catch (Exception ex)
					{
						Debug.Log("Caught exception! Can't parse cloud data for local user. Error text: " + ex);
					}
				}
				else
				{
					// The auth format is 'auth_save@money@boosts@...'. After the prefix is
					// stripped, field 0 is the money JSON and field 10 is the session ID, matching
					// the order written in OnSavedGameOpened.
					var clearedData = ClearAuthData(_tempGameData);
					Debug.Log("=== tempGameData: " + clearedData);

					var array = clearedData.Split('@');

					var moneyJson = JObject.Parse(array[0]);

					Debug.Log("=== Money json : " + moneyJson);

					cloudMoney = Convert.ToInt32(moneyJson["currency2"]);

					// Saves without a field 10 keep the local session ID as the cloud one.
					if (array.Length > 10)
						cloudSessionID = Convert.ToInt32(array[10]);

					Debug.Log("platform sessionIDs before check :cloud session " + cloudSessionID + "  local session id " + localSessionID + " need change session " + UserData.instance.NeedChangedSession);

					if (UserData.instance.NeedChangedSession)
					{
						UserData.instance.SessionBeginTime = PFExtension.GetTimestampInMilliseconds();
						cloudSessionID++;
						localSessionID++;
						UserData.instance.SessionID = localSessionID;
						Main.instance.pfevents.sessionID = localSessionID;
						UserData.instance.NeedChangedSession = false;
					}
					// Unlike the local branch, a smaller cloud ID also sets the pending events
					// session ID to the local one. SetLocalData then sees a positive value and
					// uses it instead of the saved field.
					if (cloudSessionID > localSessionID)
					{
						UserData.instance.SessionID = cloudSessionID;
						Main.instance.pfevents.sessionID = cloudSessionID;
					}
					else if (cloudSessionID < localSessionID)
					{
						Main.instance.pfevents.sessionID = localSessionID;
					}
					Debug.Log("platform sessionIDs after check: cloud session " + cloudSessionID + "  local session id " + localSessionID);
				}

				Debug.Log("=== Cloud level : " + cloudLevel);
				Debug.Log("=== Cloud money : " + cloudMoney);
				Debug.Log("=== Local level : " + localLevel);
				Debug.Log("=== Local money : " + localMoney);

				// For local saves the compare window appears only when the level or the money
				// differs.
				if (SettingsManager.IsPlatform(PlatformLocal.name))
				{
					if (cloudLevel != localLevel ||
					    cloudMoney != localMoney)
					{
						Debug.Log("=== Show Cloud Compare Window for local");
						WindowsManager.instance.HideLoading();
						WindowsManager.instance.ShowCloudProgress(
							new string[] { localLevel.ToString(), localMoney.ToString() },
							new string[] { cloudLevel.ToString(), cloudMoney.ToString() });
					}
					else
					{
						Debug.Log("=== Cloud and local data are same");
						// Clears the pending events session ID before reporting Same.
						Main.instance.pfevents.sessionID = 0;
						CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.Same);
					}
				}
				else
				{
					// Auth saves carry no level, so the local level is shown on both sides and the
					// window always opens.
					Debug.Log("=== Show Cloud Compare Window for auth user");
					WindowsManager.instance.HideLoading();
					WindowsManager.instance.ShowCloudProgress(
						new string[] { localLevel.ToString(), localMoney.ToString() },
						new string[] { localLevel.ToString(), cloudMoney.ToString() });
				}
			}
			else
			{
				Debug.LogError("Handle received save is EMPTY");
				CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.Error);
			}
		}

		// проверка уровней облачного аккаунта
		// из поля lastdata вычищается информация по пройденным уровням и если открыт актуальный уровень то 
		// он возвращается 
		private int CheckCloudLevel(JToken json, int cloudLevel) {
			Debug.Log("cloudLevel before check cloud" + cloudLevel);

			var completedLevelItems = new List<int>();
			// lastData is turned into text and parsed again as an object whose properties each
			// hold an entry with a 'level' index. Only levels of usual type are collected.
			var lastdataProperty = JObject.Parse(json["levelStatistics"]["lastData"].ToString());

			foreach (var lastdata in lastdataProperty) {
				if (LevelLibrary.instance.GetItem(Convert.ToInt32(lastdata.Value["level"])).isUsualType) {
					completedLevelItems.Add(LevelLibrary.instance.GetItem(Convert.ToInt32(lastdata.Value["level"])).dotID);
				}
			}
			Debug.Log("completedLevels length on cloud = " + completedLevelItems.Count);

			// если есть пройденные - проверяем актуальный
			if (completedLevelItems.Count > 0) {

				// сортируем от большого к меньшему - проверим самый большой
				completedLevelItems.Sort(delegate(int a, int b) {
					return b - a;
				});

				int currentLevel = completedLevelItems[0];

				// находим следующий на пройденном
				LevelLibItem nextLevelItem = LevelLibrary.instance.FindLevel(LevelLibItem.TYPE_USUAL, completedLevelItems[0]+1);

				// если есть - то облачная сейв должен быть с этим уровнем
				if (nextLevelItem != null) {
					currentLevel = nextLevelItem.dotID;
				} else Debug.Log("not found next level");

				if (cloudLevel<currentLevel) cloudLevel = currentLevel;
			}

			Debug.Log("cloudLevel after check cloud" + cloudLevel);

			return cloudLevel;
		}
		
		/// <summary>
		/// Starts a read. The result arrives asynchronously through OnSavedGameOpened and then
		/// OnSavedGameDataRead.
		/// </summary>
		public void LoadFromCloud(string gameName, string goDelegate)
		{
			Debug.Log("=== Load from cloud");

			OpenSavedGame(gameName, SaveMode.Read);
		}

		/// <summary>
		/// Starts a write. No status is reported to CloudDelegate listeners for writes.
		/// </summary>
		public void SaveToCloud(string gameName)
		{
			OpenSavedGame(gameName, SaveMode.Write);
		}

		/// <summary>
		/// Shows the platform picker with up to five saves, no create-new option and deletion
		/// allowed. A picked save is opened for reading.
		/// </summary>
		public void DisplaySavedGames()
		{
			uint maxNumToDisplay = 5;
			bool newButtonText = false;
			bool displayAllowDeleteButton = true;

			GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGame = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
			savedGame.ShowSelectSavedGameUI("Select saved game",
				maxNumToDisplay,
				newButtonText,
				displayAllowDeleteButton,
				OnSavedGameSelected);
		}

		private void OnSavedGameSelected(GooglePlayGames.BasicApi.SavedGame.SelectUIStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game)
		{
			if (status == GooglePlayGames.BasicApi.SavedGame.SelectUIStatus.SavedGameSelected)
			{
				OpenSavedGame(game.Filename, SaveMode.Read);
			}
			else
			{
				Debug.LogError("Android on save game selected exception : " + status);
			}
		}

		/// <summary>
		/// Applies the save kept in _tempGameData. A local save replaces the stored PlayerPrefs
		/// string for the current platform, and user data is reloaded from it. An auth save is
		/// split into fields by position: money, boosts and buffs must be valid JSON, while
		/// catch-me and video-ad data are applied only when present. Flags and numbers that fail to
		/// parse become false or zero.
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
				var clearedData = ClearAuthData(_tempGameData);

				Debug.Log("=== tempGameData: " + clearedData);

				var array = clearedData.Split('@');

				string moneyData = string.Empty;
				string boostData = string.Empty;
				string buffData = string.Empty;

				string bulbulyatorActive = string.Empty;
				string isBulbulyatorForceShowed = string.Empty;
				string dailyBonusDelta = string.Empty;
				string dailyBonusGrade = string.Empty;
				string dailyBonusLastTaken = string.Empty;
				string supersaleRewardGiven = string.Empty;
				string catchMeData = string.Empty;
				string videoAdData = string.Empty;
				string feedback = string.Empty;
				string sessionID = string.Empty;
				string viralityLastSend = string.Empty;
				string showPromotionTime = string.Empty;

				// Each index is checked against the array length, so missing trailing fields stay
				// empty strings.
				if (array.Length > 0) moneyData = array[0];
				if (array.Length > 1) boostData = array[1];
				if (array.Length > 2) buffData = array[2];
				if (array.Length > 3) bulbulyatorActive = array[3];
				if (array.Length > 4) isBulbulyatorForceShowed = array[4];
				if (array.Length > 5) dailyBonusDelta = array[5];
				if (array.Length > 6) dailyBonusGrade = array[6];
				if (array.Length > 7) dailyBonusLastTaken = array[7];
				if (array.Length > 8) supersaleRewardGiven = array[8];
				if (array.Length > 9) catchMeData = array[9];
				if (array.Length > 10) sessionID = array[10];
				if (array.Length > 11) videoAdData = array[11];
				if (array.Length > 12) feedback = array[12];
				if (array.Length > 13) viralityLastSend = array[13];
				if (array.Length > 14) showPromotionTime = array[14];

				Debug.Log("Money data : " + moneyData);
				Debug.Log("Boost data : " + boostData);
				Debug.Log("Buff data : " + buffData);
				Debug.Log("Bulbulyator Active : " + bulbulyatorActive);
				Debug.Log("Is Bulbulyator Force Showed : " + isBulbulyatorForceShowed);
				Debug.Log("Daily bonus delta : " + dailyBonusDelta);
				Debug.Log("Daily bonus grade : " + dailyBonusGrade);
				Debug.Log("Daily bonus last taken : " + dailyBonusLastTaken);
				Debug.Log("Supersale reward given : " + supersaleRewardGiven);
				Debug.Log("sessionID : " + sessionID);
				Debug.Log("lastViralitySend : " + viralityLastSend);
				Debug.Log("showPromotionTime: " + showPromotionTime);

				// An exception from these parses stops everything after it from being applied.
				UserData.instance.ParseMoney(JObject.Parse(moneyData), true);
				UserData.instance.ParseBoosts(JObject.Parse(boostData), true);
				UserData.instance.ParseBuff(JObject.Parse(buffData), true);

				UserData.instance.tutorial.PassScenario(0);

				if (!string.IsNullOrEmpty(catchMeData))
					UserData.instance.ParseCatchMe(JObject.Parse(catchMeData), true);

				if (!string.IsNullOrEmpty(videoAdData))
					UserData.instance.ParseVideoAds(JObject.Parse(videoAdData), true);
				
				bool bulbActive = false;
				bool.TryParse(bulbulyatorActive, out bulbActive);
				UserData.instance.bulbulyatorActive = bulbActive;

				bool feedbackSended = false;
				bool.TryParse(feedback, out feedbackSended);
				UserData.instance.feedbackSended = feedbackSended;
				
				bool bulbForceShow = false;
				bool.TryParse(isBulbulyatorForceShowed, out bulbForceShow);
				UserData.instance.isBulbulyatorForceShowed = bulbForceShow;
				
				long delta = 0;
				long.TryParse(dailyBonusDelta, out delta);
				UserData.instance.dailyBonusDelta = delta;
				
				int grade = 0;
				int.TryParse(dailyBonusGrade, out grade);
				UserData.instance.dailyBonusGrade = grade;
				Debug.Log("-== db day set to " + dailyBonusGrade);
				
				int last = 0;
				int.TryParse(dailyBonusLastTaken, out last);
				UserData.instance.dailyBonusLastTaken = last;
				
				bool superSaleRewardGiven = false;
				bool.TryParse(supersaleRewardGiven, out superSaleRewardGiven);
				UserData.instance.supersaleRewardGiven = superSaleRewardGiven;

				int lastSend = 0;
				int.TryParse(viralityLastSend, out lastSend);
				UserData.instance.ViralityLastSend = lastSend;

				int promotionTime = 0;
				int.TryParse(showPromotionTime, out promotionTime);
				UserData.instance.showPromotionTime = promotionTime;

				// A positive pending events session ID, left by HandleReceivedSave, takes
				// precedence over the saved field: it is stored, cleared, and the data is saved
				// with Save(true). Otherwise field 10 is parsed, defaulting to zero, and the data
				// is saved with Save(false).
				if (Main.instance.pfevents.sessionID > 0) {
					Debug.Log("save new sessionID " + Main.instance.pfevents.sessionID + " from SetLocalData platform ");
					UserData.instance.SessionID = Main.instance.pfevents.sessionID;
					Main.instance.pfevents.sessionID = 0;
					UserData.instance.Save(true);
				} else {
					int currentSessionID = 0;
					int.TryParse(sessionID, out currentSessionID);
					UserData.instance.SessionID = currentSessionID;
					UserData.instance.Save(false);
				}
			}
		}

		/// <summary>
		/// Strips 'auth_save' plus the following '@' separator, 10 characters in all, so that field
		/// 0 of the split is the money JSON. Other strings are returned unchanged.
		/// </summary>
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
		/// The mode is recorded before the call because OnSavedGameOpened reads _saveMode when the
		/// callback fires. Conflicts are resolved by keeping the version with the longest playtime.
		/// A synchronous exception is reported as Error only for reads.
		/// </summary>
		private void OpenSavedGame(string name, SaveMode mode)
		{
			try
			{
				_saveMode = mode;

				GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGame = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
				savedGame.OpenWithAutomaticConflictResolution(name, GooglePlayGames.BasicApi.DataSource.ReadCacheOrNetwork,
					GooglePlayGames.BasicApi.SavedGame.ConflictResolutionStrategy.UseLongestPlaytime, OnSavedGameOpened);
			}
			catch (Exception error)
			{
				Debug.LogError(error.Message);
				if (mode == SaveMode.Read)
					CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.Error);
			}
		}

		/// <summary>
		/// Compares the first nine characters with 'auth_save', the marker written at the start of
		/// every save built for non-local platforms.
		/// </summary>
		private bool IsSaveForAuthorizedUser(string save)
		{
			string prefix = save.Substring(0, "auth_save".Length);
			Debug.Log("=== prefix = " + prefix);

			return prefix == "auth_save";
		}

		/// <summary>
		/// Shared open callback. Read passes the file to LoadGameData; Write builds the data and
		/// commits it through SaveGame.
		/// </summary>
		private void OnSavedGameOpened(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game)
		{
			if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
			{
				Debug.Log("=== Ready to reading or writing saved game");

				switch (_saveMode)
				{
				case SaveMode.Read:
					Debug.Log("=== Reading cloud game " + game.Filename);

					LoadGameData(game);

					break;

				case SaveMode.Write:
					Debug.Log("=== Writing cloud game " + game.Filename);

					string newData = string.Empty;

					// Local platforms upload the PlayerPrefs string for the current platform as it
					// is.
					if (SettingsManager.IsPlatform(PlatformLocal.name))
					{
						newData = PlayerPrefs.GetString(UserDataManager.CurrentPlatform);
					} else
					{
						// Fields are joined with '@' in a fixed order that ClearAuthData and the
						// positional reads in SetLocalData and HandleReceivedSave depend on. New
						// fields have to keep that order on both sides, and the split relies on no
						// field containing '@'.
						newData += "auth_save" + "@";
						newData += UserData.instance.SerializeMoney() + "@";
						newData += UserData.instance.SerializeBoosts() + "@";
						newData += UserData.instance.SerializeBuffs() + "@";
						newData += UserData.instance.bulbulyatorActive + "@";
						newData += UserData.instance.isBulbulyatorForceShowed + "@";
						newData += UserData.instance.dailyBonusDelta + "@";
						newData += UserData.instance.dailyBonusGrade + "@";
						newData += UserData.instance.dailyBonusLastTaken + "@";
						newData += UserData.instance.supersaleRewardGiven + "@";
						newData += UserData.instance.SerializeCatchMe() + "@";
						newData += UserData.instance.SessionID + "@";
						newData += UserData.instance.SerializeVideoAds() + "@";
						newData += UserData.instance.feedbackSended + "@";
						newData += UserData.instance.ViralityLastSend + "@";
						newData += UserData.instance.showPromotionTime;
					}

					// Only the local branch can yield an empty string. In that case nothing is
					// committed and no status is sent.
					if (!string.IsNullOrEmpty(newData))
					{
						byte[] savedData = Extension.IO.ToByteArray(newData);

						Debug.Log("Try save to cloud : " + newData);

						var totalPlaytime = new TimeSpan(0);
						SaveGame(game, savedData, totalPlaytime);
					}
					else
					{
						Debug.Log("Save Data is null");
					}

					break;
				}

			}
			else
			{
				Debug.Log("Android on save game opened exception : " + status);

				if (_saveMode == SaveMode.Read)
					CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.Error);
			}
		}

		/// <summary>
		/// Commits the bytes with metadata whose description includes the current local time. The
		/// result is only logged by OnSavedGameWritten.
		/// </summary>
		private void SaveGame(GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game, byte[] savedData, TimeSpan totalPlaytime)
		{
			Debug.Log("Save game");

			GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGame = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;

			GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder builder = new GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate.Builder();
			builder = builder
				.WithUpdatedPlayedTime(totalPlaytime)
				.WithUpdatedDescription("Save game at " + DateTime.Now);

			GooglePlayGames.BasicApi.SavedGame.SavedGameMetadataUpdate updatedMetadata = builder.Build();
			savedGame.CommitUpdate(game, updatedMetadata, savedData, OnSavedGameWritten);
		}

		private void OnSavedGameWritten(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game)
		{
			if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
			{
				Debug.Log(game.Filename + " successfully written");
			}
			else
			{
				Debug.LogError("Android on save game written exception : " + status);
			}
		}

		/// <summary>
		/// Reads the opened file's contents, and OnSavedGameDataRead continues the load.
		/// </summary>
		private void LoadGameData(GooglePlayGames.BasicApi.SavedGame.ISavedGameMetadata game)
		{
			GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGame = GooglePlayGames.PlayGamesPlatform.Instance.SavedGame;
			savedGame.ReadBinaryData(game, OnSavedGameDataRead);
		}

		/// <summary>
		/// Zero-length data is treated like a failed read and reported as Error. Otherwise the
		/// bytes are decoded to a string and handed to HandleReceivedSave.
		/// </summary>
		private void OnSavedGameDataRead(GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus status, byte[] data)
		{
			if (status == GooglePlayGames.BasicApi.SavedGame.SavedGameRequestStatus.Success)
			{
				if (data.Length > 0)
				{
					Debug.Log("Load saved data completed ");

					string byteString = Extension.IO.FromByteArray<string>(data);

					HandleReceivedSave(byteString);
				}
				else
				{
					Debug.LogWarning("Can't load saved data, length = 0");

					CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.Error);
				}
			}
			else
			{
				Debug.LogError("Can't load saved data " + status);

				CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.Error);
			}
		}
	}
}
