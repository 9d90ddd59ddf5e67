/*
 * Loads the signed-in user's OK profile with users.getCurrentUser through the shared
 * OKRequestHelper and copies its fields into UserData.instance. SetParams stores the optional
 * callback and marks the helper busy, and SendGetMeRequest then sends the call. Success, error and
 * cancel all clear the state and invoke the callback with no arguments, so the caller learns only
 * that the attempt has ended.
 */
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

namespace Assets.Game.Scripts.SocialNetworking.OK.Helpers
{
    public class OKGetMeHelper
    {
        private OKRequestHelper _requestHelper;
        private string _userId;

        private Action _callback;

        private bool _isBusy;

        public OKGetMeHelper(OKRequestHelper requestHelper)
        {
            _requestHelper = requestHelper;
        }

        /// <summary>
        /// Must be called before SendGetMeRequest so that the callback is in place when the reply
        /// arrives.
        /// </summary>
        public void SetParams(string userId, Action callback = null)
        {
            _userId = userId;
            _callback = callback;
            _isBusy = true;
        }

        public void CancelGetMeRequest()
        {
            OnGetMeError("Operation canceled!");
        }

        public void SendGetMeRequest()
        {
            Debug.Log($"OK - Get me send");
            _requestHelper
                .SetParams("users.getCurrentUser",
                    OnGetMeSuccess, OnGetMeError,
                    new[] { "fields", "uid,first_name,last_name,gender,birthday,pic_1,location" });
            _requestHelper.SendRequest();
        }

        private void OnGetMeSuccess(string response)
        {
            Debug.Log($"OK - Get me success: {response}");

            JToken token = JToken.Parse(response);
            if (token == null)
            {
                Debug.LogError("OK: Failed to GetMe - failed to parse platform response");
                return;
            }
            UserData.instance.firstName = (string)token["first_name"];
            UserData.instance.lastName = (string)token["last_name"];
            UserData.instance.bdate = (string)token["birthday"];
            UserData.instance.sex = (string)token["gender"];
            UserData.instance.avatar = (string)token["pic_1"];
            UserData.instance.socialID = (string)token["uid"];
            // Without a location object, country and city are both set to the string "0".
            if (token["location"] != null)
            {
                UserData.instance.country = (string)token["location"]["countryCode"];
                UserData.instance.city = (string)token["location"]["city"];
            }
            else
            {
                UserData.instance.country = "0";
                UserData.instance.city = "0";
            }
            try
            {
                if (UserData.instance.bdate != null)
                {
                    // The birthday is expected as year-month-day. Other shapes leave age
                    // unchanged, and non-numeric parts or an invalid date throw and are caught
                    // below.
                    string[] birthday = UserData.instance.bdate.Split('-');
                    if (birthday.Length == 3)
                    {
                        DateTime birthDate = new DateTime(Convert.ToInt32(birthday[0]), Convert.ToInt32(birthday[1]),
                            Convert.ToInt32(birthday[2]));
                        // Age is the elapsed seconds divided by 31536000, the number of seconds in
                        // a 365-day year, truncated to an integer: 30.9 such years gives 30.
                        UserData.instance.age = (int)((DateTime.UtcNow - birthDate).TotalSeconds / 31536000);
                    }
                }
            }
            catch
            {
                Debug.LogWarning("no age in token");
            }

            Debug.Log($"OK - Get me parsed! {UserData.instance.firstName} {UserData.instance.lastName}");

            // The callback is captured before Clear because Clear sets it to null.
            var onDone = _callback;
            Clear();

            if (onDone != null)
                onDone();
        }

        private void OnGetMeError(string error)
        {
            Debug.LogWarning($"OK: Failed to GetMe - Error: {error}");

            var onDone = _callback;
            Clear();

            if (onDone != null)
                onDone();
        }

        private void Clear()
        {
            _userId = null;
            _callback = null;
            _isBusy = false;
        }

        public bool IsBusy()
        {
            return _isBusy;
        }
    }
}
