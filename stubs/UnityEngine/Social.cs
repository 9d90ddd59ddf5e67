// Stand-in for UnityEngine.Social and UnityEngine.SocialPlatforms: Unity's built-in local platform (sign-in always succeeds; no UI to show).
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    public class LocalUser : ILocalUser
    {
        public string userName => Environment.UserName;
        public string id => "0";
        public bool authenticated { get; private set; }
        public void Authenticate(Action<bool> callback)
        {
            authenticated = true;
            callback?.Invoke(true);
        }
    }

    public class Local : ISocialPlatform
    {
        readonly LocalUser user = new LocalUser();
        public ILocalUser localUser => user;
        public void ShowAchievementsUI() => Debug.Log("ShowAchievementsUI not implemented");
        public void ShowLeaderboardUI() => Debug.Log("ShowLeaderboardUI not implemented");
    }
}

namespace UnityEngine
{
    public static class Social
    {
        static SocialPlatforms.ISocialPlatform active;
        public static SocialPlatforms.ISocialPlatform Active
        {
            get => active ??= new SocialPlatforms.Local();
            set => active = value;
        }
        public static SocialPlatforms.ILocalUser localUser => Active.localUser;
        public static void ShowAchievementsUI() => Active.ShowAchievementsUI();
        public static void ShowLeaderboardUI() => Active.ShowLeaderboardUI();
    }
}
