/*
 * Implements ICloud, with one save format for the local platform and another for authorized users.
 * On the local platform a save is the raw PlayerPrefs string, which HandleReceivedSave parses as
 * JSON. For authorized users a save is "auth_save@" followed by ten '@'-separated fields built
 * from UserData. HandleReceivedSave keeps the incoming string in _tempGameData and compares its
 * level and currency2 count with the local ones. It then either shows a compare window or finishes
 * through CloudDelegate with Same or Error. SetLocalData applies _tempGameData afterwards, so
 * HandleReceivedSave must run first for it to have anything to apply.
 */
#define ENABLE_JSON

using UnityEngine;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Garmerel.Native.Crossplatform.Cloud
{
    public class AmazonCloud : ICloud
    {
        /// <summary>
        /// Checked by SaveToCloud and LoadFromCloud before they call Initialize.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Holds the last non-empty save passed to HandleReceivedSave, and SetLocalData reads it.
        /// It stays empty until a save has been handled, and an empty save leaves the previous
        /// value in place.
        /// </summary>
        private string _tempGameData = string.Empty;
        /// <summary>
        /// Overwritten with the gameName of each SaveToCloud or LoadFromCloud call.
        /// </summary>
        private string _gameSaveTag = string.Empty;

        /// <summary>
        /// Save game to Cloud
        /// </summary>
        /// <param name="gameName"></param>
        public void SaveToCloud(string gameName)
        {
            _gameSaveTag = gameName;
            if (!_isInitialized)
            { Initialize(); }

            string data = string.Empty;
            // The local-platform save is the whole PlayerPrefs string stored under
            // UserDataManager.CurrentPlatform, taken as it is.
            if (SettingsManager.IsPlatform(PlatformLocal.name))
            {
                data = PlayerPrefs.GetString(UserDataManager.CurrentPlatform);
            }
            else
            {
                // The field order must match the indexes in SetLocalData: 0 money, 1 boosts, 2
                // buffs, 3 bulbulyatorActive, 4 isBulbulyatorForceShowed, 5 dailyBonusDelta, 6
                // dailyBonusGrade, 7 dailyBonusLastTaken, 8 feedbackSended, 9 ViralityLastSend.
                // The last field has no trailing '@', so after the prefix is stripped, a split
                // gives exactly ten pieces as long as no field contains '@'.
                data += "auth_save@";
                data += UserData.instance.SerializeMoney() + "@";
                data += UserData.instance.SerializeBoosts() + "@";
                data += UserData.instance.SerializeBuffs() + "@";
                data += UserData.instance.bulbulyatorActive + "@";
                data += UserData.instance.isBulbulyatorForceShowed + "@";
                data += UserData.instance.dailyBonusDelta + "@";
                data += UserData.instance.dailyBonusGrade + "@";
                data += UserData.instance.dailyBonusLastTaken + "@";
                data += UserData.instance.feedbackSended + "@";
                data += UserData.instance.ViralityLastSend;
            }
        }

        /// <summary>
        /// Load from cloud
        /// </summary>
        /// <param name="gameName"></param>
        public void LoadFromCloud(string gameName, string goDelegate)
        {
            _gameSaveTag = gameName;
            if (!_isInitialized)
            { Initialize(); }
        }

        /// <summary>
        /// Delete save from cloud
        /// </summary>
        /// <param name="gameName"></param>
        public void DeleteSaveFromCloud(string gameName)
        {
            Debug.Log("=== Trying to save an empty data to cloud");
        }

        /// <summary>
        /// Reveal saved games dashboard
        /// </summary>
        public void DisplaySavedGames()
        {
            Debug.Log("Not implemented on Amazon platform");
        }

        /// <summary>
        /// Event - Handle recieved save from cloud
        /// </summary>
        /// <param name="byteString"></param>
        public void HandleReceivedSave(string byteString)
        {
            // A null or empty save skips all comparison and ends with ECloudStatusCode.Error.
            if (!string.IsNullOrEmpty(byteString))
            {
                Debug.Log("=== Handle Save : " + byteString);

                _tempGameData = byteString;

                int localLastLevelNumber, localLastLevelMoneyCount;
                // Each cloud value starts equal to its local value, so a value the code never
                // reads from the save counts as unchanged. For example, with a local level dotID
                // of 12 and 500 currency2, a save that fails to parse keeps the cloud side at
                // 12/500 and ends as Same.
                int cloudLastLevelNumber = localLastLevelNumber = LevelLibrary.instance.GetItem(UserData.instance.levelStatistics.currentLevel).dotID;
                int cloudMoneyCount = localLastLevelMoneyCount = UserData.instance.money.GetCount("currency2");

                if (SettingsManager.IsPlatform(PlatformLocal.name))
                {
                    try
                    {
                        // Only saves without the auth prefix are parsed as JSON here. A save
                        // shorter than nine characters makes the prefix check throw, and the catch
                        // below absorbs it, leaving the local values in place.
                        if (!IsSaveForAuthorizedUser(byteString))
                        {
                            JToken token = JToken.Parse(byteString);
                            // The saved currentLevel is mapped through LevelLibrary to its dotID,
                            // so both sides are compared in the same units.
                            cloudLastLevelNumber = LevelLibrary.instance.GetItem(System.Convert.ToInt32(token["levelStatistics"]["currentLevel"])).dotID;
                            cloudMoneyCount = System.Convert.ToInt32(token["money"]["currency2"]);
                        }
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogError("Caught exception! Can't parse cloud data for local user. Error text: " + e);
                    }
                }
                else
                {
                    // Once the prefix is stripped, index 0 is the money JSON, and only its
                    // currency2 count is read. This format stores no level.
                    string clearGameData = ClearAuthData(_tempGameData);
                    Debug.Log("=== tempGameData: " + clearGameData);
                    string[] splittedData = clearGameData.Split('@');

                    Newtonsoft.Json.Linq.JObject moneyJson = Newtonsoft.Json.Linq.JObject.Parse(splittedData[0]);
                    Debug.Log("=== Money json : " + moneyJson);

                    cloudMoneyCount = System.Convert.ToInt32(moneyJson["currency2"]);
                }

                Debug.Log("=== Cloud level : " + cloudLastLevelNumber);
                Debug.Log("=== Cloud money : " + cloudMoneyCount);
                Debug.Log("=== Local level : " + localLastLevelNumber);
                Debug.Log("=== Local money : " + localLastLevelMoneyCount);

                if (SettingsManager.IsPlatform(PlatformLocal.name))
                {
                    // A difference in either the level or the money opens the compare window,
                    // which receives the local pair first and then the cloud pair.
                    if (cloudLastLevelNumber != localLastLevelNumber || cloudMoneyCount != localLastLevelMoneyCount)
                    {
                        Debug.Log("=== Show Cloud Compare Window for local");
                        WindowsManager.instance.HideLoading();
                        WindowsManager.instance.ShowCloudProgress(new string[2] { localLastLevelNumber.ToString(), localLastLevelMoneyCount.ToString() },
                            new string[2] { cloudLastLevelNumber.ToString(), cloudMoneyCount.ToString() });
                    }
                    else
                    {
                        Debug.Log("=== Cloud and local data are same");
                        CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.Same);
                    }
                }
                else
                {
                    // Authorized users always get the compare window, with no Same shortcut. The
                    // cloud pair reuses the local level number because this format holds no level.
                    Debug.Log("=== Show Cloud Compare Window for auth user");
                    WindowsManager.instance.HideLoading();
                    WindowsManager.instance.ShowCloudProgress(new string[2] { localLastLevelNumber.ToString(), localLastLevelMoneyCount.ToString() },
                        new string[2] { localLastLevelNumber.ToString(), cloudMoneyCount.ToString() });
                }
            }
            else
            {
                Debug.Log("=== Handle received save is EMPTY");
                CloudDelegate.InvokeOnFinish(CloudDelegate.ECloudStatusCode.Error);
            }
        }

        /// <summary>
        /// Rewrite local data to cloud data
        /// </summary>
        public void SetLocalData()
        {
            // The raw cloud string must be written to PlayerPrefs before LoadFromSave, because
            // LoadFromSave rebuilds UserData from that stored string.
            if (SettingsManager.IsPlatform(PlatformLocal.name))
            {
                PlayerPrefs.SetString(UserDataManager.CurrentPlatform, _tempGameData);
                UserData.instance.LoadFromSave();
            }
            else
            {
                // Saves without the prefix pass through ClearAuthData unchanged, so their first
                // field is treated as money.
                string clearGameData = ClearAuthData(_tempGameData);
                Debug.Log("=== tempGameData: " + clearGameData);

                string[] splittedData = clearGameData.Split('@');
                string moneyData = string.Empty;
                string boostsData = string.Empty;
                string buffData = string.Empty;
                string bulbulyatorcfg = string.Empty;
                string isBulbulyatorForceShowed = string.Empty;
                string dailyBonusDelta = string.Empty;
                string dailyBonusGrade = string.Empty;
                string dailyBonusLastTaken = string.Empty;
                string feedbackData = string.Empty;
                string viralityData = string.Empty;

                // Each guard leaves its field empty when the save has fewer pieces. For example, a
                // save with three pieces sets only money, boosts and buffs.
                if (splittedData.Length > 0)
                { moneyData = splittedData[0]; }
                if (splittedData.Length > 1)
                { boostsData = splittedData[1]; }
                if (splittedData.Length > 2)
                { buffData = splittedData[2]; }
                if (splittedData.Length > 3)
                { bulbulyatorcfg = splittedData[3]; }
                if (splittedData.Length > 4)
                {
                    isBulbulyatorForceShowed = splittedData[4];
                }
                if (splittedData.Length > 5)
                {
                    dailyBonusDelta = splittedData[5];
                }
                if (splittedData.Length > 6)
                {
                    dailyBonusGrade = splittedData[6];
                }
                if (splittedData.Length > 7)
                {
                    dailyBonusLastTaken = splittedData[7];
                }
                if (splittedData.Length > 8)
                {
                    feedbackData = splittedData[8];
                }
                if (splittedData.Length > 9)
                {
                    viralityData = splittedData[9];
                }

                Debug.Log("Money data : " + moneyData);
                Debug.Log("Boost data : " + boostsData);
                Debug.Log("Buff data : " + buffData);
                Debug.Log("Bulbulyator Active : " + bulbulyatorcfg);
                Debug.Log("Is Bulbulyator Force Showed : " + isBulbulyatorForceShowed);
                Debug.Log("Daily bonus delta : " + dailyBonusDelta);
                Debug.Log("Daily bonus grade : " + dailyBonusGrade);
                Debug.Log("Daily bonus last taken : " + dailyBonusLastTaken);
                Debug.Log("lastViralitySend : " + viralityData);

                // These three fields must be JSON object text. JObject.Parse throws on an empty or
                // malformed field, which stops the method before any later field is applied or
                // saved.
                UserData.instance.ParseMoney(Newtonsoft.Json.Linq.JObject.Parse(moneyData), true);
                UserData.instance.ParseBoosts(Newtonsoft.Json.Linq.JObject.Parse(boostsData), true);
                UserData.instance.ParseBuff(Newtonsoft.Json.Linq.JObject.Parse(buffData), true);
                UserData.instance.tutorial.PassScenario(0);
                
                bool bParsedBulbulyatorActive;
                // A failed TryParse sets its output to the default, so a missing or unreadable
                // field resets the value: "True" gives true, and "" gives false or 0.
                System.Boolean.TryParse(bulbulyatorcfg, out bParsedBulbulyatorActive);
                UserData.instance.bulbulyatorActive = bParsedBulbulyatorActive;

                bool parsedFeedbackData;
                System.Boolean.TryParse(feedbackData, out parsedFeedbackData);
                UserData.instance.feedbackSended = parsedFeedbackData;

                bool bParsedIsBulbulyatorForceShowed;
                System.Boolean.TryParse(isBulbulyatorForceShowed, out bParsedIsBulbulyatorForceShowed);
                UserData.instance.isBulbulyatorForceShowed = bParsedIsBulbulyatorForceShowed;
                long parsedDailyBonusDelta;
                // The delta is read as a 64-bit value, while grade, last-taken and virality are
                // read as 32-bit, matching the types they are assigned to.
                System.Int64.TryParse(dailyBonusDelta, out parsedDailyBonusDelta);
                UserData.instance.dailyBonusDelta = parsedDailyBonusDelta;

                int parsedDailyBonusGrade;
                System.Int32.TryParse(dailyBonusGrade, out parsedDailyBonusGrade);
                UserData.instance.dailyBonusGrade = parsedDailyBonusGrade;
                Debug.Log("-== db day set to " + dailyBonusGrade);
                int parsedDailyBonusLastTaken;
                System.Int32.TryParse(dailyBonusLastTaken, out parsedDailyBonusLastTaken);
                UserData.instance.dailyBonusLastTaken = parsedDailyBonusLastTaken;

                int parsedVirality;
                System.Int32.TryParse(viralityData, out parsedVirality);
                UserData.instance.ViralityLastSend = parsedVirality;

                // Persists only after every field has been assigned, so the save holds the full
                // cloud state.
                UserData.instance.Save(false);
            }
        }

        private void Initialize()
        {
            if (!_isInitialized)
            {
            }
        }

        /// <summary>
        /// Event - delegate for new cloud data
        /// </summary>
        private void OnNewCloudData()
        {
            Debug.Log("On new cloud data");
        }

        /// <summary>
        /// Event - data have been uploadet to cloud
        /// </summary>
        private void OnDataUploadedToCloud()
        {
            Debug.Log("On data uploaded to cloud");
        }

        /// <summary>
        /// Method to handle all combinations with cloud sync when data tries to conflict
        /// </summary>
        private void HandlePotentialConflicts()
        {
        }

        /// <summary>
        /// Compares the first nine characters with "auth_save". Substring throws when the string is
        /// shorter than that, and a null string throws as well.
        /// </summary>
        private bool IsSaveForAuthorizedUser(string save)
        {
            string prefix = save.Substring(0, "auth_save".Length);
            Debug.Log("=== prefix = " + prefix);

            return prefix == "auth_save";
        }

        private string ClearAuthData(string data)
        {
            if (IsSaveForAuthorizedUser(data))
            {
                //Remove "auth_save@" from save
                Debug.Log("=== lishnee");
                // The extra 1 also removes the '@' after the prefix, so
                // "auth_save@{money}@{boosts}" becomes "{money}@{boosts}".
                data = data.Substring("auth_save".Length + 1);
            }

            return data;
        }
    }
}
