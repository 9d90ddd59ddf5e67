/*
 * Tracks Google Play Games sign-in, mirroring isAuthenticated and isAuthDeclined in both UserData
 * and PlayerPrefs. At startup a silent attempt runs first. If it fails, a previously authenticated
 * user is marked signed out; otherwise an explicit prompt follows unless the user has declined
 * before. An explicit result sets the declined flag to its inverse, and SignOut marks the user as
 * declined so later startups skip the prompt.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;

namespace Garmerel.Native
{
    public class PFGooglePlayAuthenticator
    {
        public PFGooglePlayAuthenticator()
        {
            Instance = this;
            UserData.instance.isAuthenticated = UnityEngine.PlayerPrefs.GetInt("isAuthenticated") == 1;
            UserData.instance.isAuthDeclined = UnityEngine.PlayerPrefs.GetInt("isAuthDeclined") == 1;
        }

        public static PFGooglePlayAuthenticator Instance { get; private set; }

        public event Action<bool> AuthAttemptDone;
        public event Action<bool> AuthChanged;

        public void TryAuthenticateOnGameStart()
        {
            PlayGamesPlatform.Instance.Authenticate(OnSilentAuthDone, true);
        }

        public void TryAuthenticateExplicitly()
        {
            PlayGamesPlatform.Instance.Authenticate(OnExplicitAuthDone);
        }

        public void SignOut()
        {
            PlayGamesPlatform.Instance.SignOut();
            SetAuthenticated(false);
            SetAuthDeclined(true);
        }

        private void OnSilentAuthDone(bool isSuccess)
        {
            if (isSuccess)
            {
                SetAuthenticated(true);
                return;
            }

            if (UserData.instance.isAuthenticated)
                SetAuthenticated(false);
            else if (!UserData.instance.isAuthDeclined)
                TryAuthenticateExplicitly();
        }

        private void OnExplicitAuthDone(bool isSuccess)
        {
            SetAuthenticated(isSuccess);
            SetAuthDeclined(!isSuccess);
        }

        private void SetAuthDeclined(bool value)
        {
            UserData.instance.isAuthDeclined = value;
            UnityEngine.PlayerPrefs.SetInt("isAuthDeclined", Convert.ToInt32(value));
        }

        /// <summary>
        /// AuthAttemptDone fires on every result, while storage updates and AuthChanged happen only
        /// when the value actually changes.
        /// </summary>
        private void SetAuthenticated(bool value)
        {
            AuthAttemptDone?.Invoke(value);

            if (UserData.instance.isAuthenticated == value)
                return;

            UserData.instance.isAuthenticated = value;
            UnityEngine.PlayerPrefs.SetInt("isAuthenticated", Convert.ToInt32(value));
            AuthChanged?.Invoke(value);
        }
    }
}
