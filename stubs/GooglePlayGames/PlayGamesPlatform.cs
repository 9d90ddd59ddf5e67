// Stands in for the Google Play Games plugin (GooglePlayGames): sign-in as this machine's local player; saved games are files in the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Only Success exists here; the plugin's ResponseStatus also has failure values such as
    /// InternalError and Timeout.
    /// </summary>
    public enum ResponseStatus { Success = 1 }

    /// <summary>
    /// ReadNetworkOnly is absent here, though the plugin offers it beside ReadCacheOrNetwork.
    /// </summary>
    public enum DataSource { ReadCacheOrNetwork }

    public class PlayGamesClientConfiguration
    {
        public bool EnableSavedGames { get; private set; }

        public class Builder
        {
            bool savedGames;

            public Builder EnableSavedGames()
            {
                savedGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration { EnableSavedGames = savedGames };
            }
        }
    }
}

namespace GooglePlayGames.BasicApi.SavedGame
{
    /// <summary>
    /// TimeoutError and InternalError are absent here, so only sign-in and bad-input failures are
    /// reported.
    /// </summary>
    public enum SavedGameRequestStatus { Success = 1, AuthenticationError = -3, BadInputError = -4 }

    public enum SelectUIStatus { SavedGameSelected = 1, UserClosedUI = 2, AuthenticationError = -3 }

    /// <summary>
    /// Only UseLongestPlaytime exists here; the plugin also offers strategies such as UseOriginal,
    /// UseManual and UseMostRecentlySaved.
    /// </summary>
    public enum ConflictResolutionStrategy { UseLongestPlaytime }

    /// <summary>
    /// The plugin's metadata also exposes Description, TotalTimePlayed, CoverImageURL and
    /// LastModifiedTimestamp; here only IsOpen and Filename are visible through the interface.
    /// </summary>
    public interface ISavedGameMetadata
    {
        bool IsOpen { get; }
        string Filename { get; }
    }

    public struct SavedGameMetadataUpdate
    {
        internal string description;
        internal TimeSpan? playedTime;

        /// <summary>
        /// There is no WithUpdatedPngCoverImage here, unlike the plugin's builder, so no cover
        /// image can be saved.
        /// </summary>
        public class Builder
        {
            SavedGameMetadataUpdate update;

            public Builder WithUpdatedDescription(string description)
            {
                update.description = description;
                return this;
            }

            public Builder WithUpdatedPlayedTime(TimeSpan playedTime)
            {
                update.playedTime = playedTime;
                return this;
            }

            public SavedGameMetadataUpdate Build() { return update; }
        }
    }

    public interface ISavedGameClient
    {
        void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
        void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
        void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback);
    }

    // Each save is <data folder>/PlayGamesSaves/<filename>; its description and played time sit beside it in <filename>.meta.
    internal class FileSavedGameClient : ISavedGameClient
    {
        class Metadata : ISavedGameMetadata
        {
            public bool IsOpen { get; set; }
            public string Filename { get; set; }
            public string Description { get; set; }
            public TimeSpan TotalTimePlayed { get; set; }
        }

        static string Folder { get { return Path.Combine(Application.persistentDataPath, "PlayGamesSaves"); } }

        static string PathOf(string filename) { return Path.Combine(Folder, filename); }

        static bool SignedIn { get { return PlayGamesPlatform.Instance.localUser.authenticated; } }

        static Metadata Load(string filename, bool open)
        {
            Metadata metadata = new Metadata { Filename = filename, IsOpen = open, Description = "" };
            string meta = PathOf(filename) + ".meta";
            if (File.Exists(meta))
            {
                string[] lines = File.ReadAllLines(meta);
                metadata.TotalTimePlayed = TimeSpan.FromTicks(long.Parse(lines[0]));
                metadata.Description = lines.Length > 1 ? lines[1] : "";
            }
            return metadata;
        }

        public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            // The source and resolution strategy are ignored, because each name maps to one file
            // and no conflict can arise; the plugin reads from the chosen source and resolves
            // conflicts by the strategy.
            StandInTimer.After(0f, () =>
            {
                if (!SignedIn)
                    callback(SavedGameRequestStatus.AuthenticationError, null);
                else if (string.IsNullOrEmpty(filename) || filename != Path.GetFileName(filename))
                    callback(SavedGameRequestStatus.BadInputError, null);
                else
                    callback(SavedGameRequestStatus.Success, Load(filename, true));
            });
        }

        public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
        {
            StandInTimer.After(0f, () =>
            {
                if (!SignedIn)
                    completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                else if (metadata == null || !metadata.IsOpen)
                    completedCallback(SavedGameRequestStatus.BadInputError, null);
                else
                {
                    string path = PathOf(metadata.Filename);
                    completedCallback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
                }
            });
        }

        public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
        {
            StandInTimer.After(0f, () =>
            {
                if (!SignedIn)
                {
                    callback(SavedGameRequestStatus.AuthenticationError, null);
                    return;
                }
                if (metadata == null || !metadata.IsOpen || updatedBinaryData == null)
                {
                    callback(SavedGameRequestStatus.BadInputError, null);
                    return;
                }
                Metadata committed = Load(metadata.Filename, false);
                if (updateForMetadata.description != null)
                    committed.Description = updateForMetadata.description.Replace('\n', ' ');
                if (updateForMetadata.playedTime.HasValue)
                    committed.TotalTimePlayed = updateForMetadata.playedTime.Value;
                Directory.CreateDirectory(Folder);
                File.WriteAllBytes(PathOf(metadata.Filename), updatedBinaryData);
                File.WriteAllLines(PathOf(metadata.Filename) + ".meta", new[] { committed.TotalTimePlayed.Ticks.ToString(), committed.Description });
                ((Metadata)metadata).IsOpen = false;
                callback(SavedGameRequestStatus.Success, committed);
            });
        }

        // No picker can be shown here: the player's choice is the most recently written save, or closing the picker when there is none.
        public void ShowSelectSavedGameUI(string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI, Action<SelectUIStatus, ISavedGameMetadata> callback)
        {
            // The title, display count and create/delete flags are ignored.
            StandInTimer.After(0f, () =>
            {
                if (!SignedIn)
                {
                    callback(SelectUIStatus.AuthenticationError, null);
                    return;
                }
                string latest = null;
                if (Directory.Exists(Folder))
                    foreach (string path in Directory.GetFiles(Folder))
                        if (!path.EndsWith(".meta") && (latest == null || File.GetLastWriteTimeUtc(path) > File.GetLastWriteTimeUtc(latest)))
                            latest = path;
                if (latest == null)
                    callback(SelectUIStatus.UserClosedUI, null);
                else
                    callback(SelectUIStatus.SavedGameSelected, Load(Path.GetFileName(latest), true));
            });
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesUserProfile : IUserProfile
    {
        public string userName { get; private set; }
        public string id { get; private set; }
        public string AvatarURL { get; private set; }

        internal protected PlayGamesUserProfile(string displayName, string playerId, string avatarUrl)
        {
            userName = displayName;
            id = playerId;
            AvatarURL = avatarUrl;
        }
    }

    // The player signed in on this device: this machine's user.
    public class PlayGamesLocalUser : PlayGamesUserProfile, ILocalUser
    {
        public bool authenticated { get; internal set; }

        internal PlayGamesLocalUser() : base(Environment.UserName, "local_" + Environment.UserName, "") { }

        public void Authenticate(Action<bool> callback)
        {
            // Sign-in always succeeds here, one timer tick later and with no account prompt; the
            // plugin's sign-in can fail and then calls back with false.
            StandInTimer.After(0f, () =>
            {
                authenticated = true;
                if (callback != null)
                    callback(true);
            });
        }
    }

    // Activate makes it Unity's Social platform, so Social.localUser is the Play Games player.
    public class PlayGamesPlatform : ISocialPlatform
    {
        static PlayGamesPlatform instance;
        static PlayGamesClientConfiguration configuration = new PlayGamesClientConfiguration.Builder().Build();

        static PlayGamesPlatform()
        {
            FrameLoop.Resetting += () =>
            {
                if (Social.Active == instance)
                    Social.Active = null;
                instance = null;
                configuration = new PlayGamesClientConfiguration.Builder().Build();
            };
        }

        readonly List<string> reported = new List<string>();
        readonly PlayGamesLocalUser user = new PlayGamesLocalUser();
        readonly ISavedGameClient savedGameClient = new FileSavedGameClient();

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                    instance = new PlayGamesPlatform();
                return instance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration config)
        {
            configuration = config;
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return user; } }

        public ISavedGameClient SavedGame
        {
            get
            {
                if (!configuration.EnableSavedGames)
                    throw new InvalidOperationException("Saved games were not enabled in the PlayGamesClientConfiguration");
                return savedGameClient;
            }
        }

        public void Authenticate(Action<bool> callback)
        {
            user.Authenticate(callback);
        }

        // Signing in asks nothing of the player here, so a silent sign-in goes the same way.
        public void Authenticate(Action<bool> callback, bool silent)
        {
            user.Authenticate(callback);
        }

        public void SignOut()
        {
            user.authenticated = false;
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            bool ok = user.authenticated && !string.IsNullOrEmpty(achievementID);
            if (ok)
                reported.Add("achievement " + achievementID + " " + progress + "%");
            StandInTimer.After(0f, () => callback(ok));
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = user.authenticated && !string.IsNullOrEmpty(board);
            if (ok)
                reported.Add("score " + score + " on " + board);
            StandInTimer.After(0f, () => callback(ok));
        }

        // No Play Games screens here: the log lists what this session reported.
        public void ShowAchievementsUI()
        {
            Debug.Log("Play Games achievements: " + string.Join("; ", reported.FindAll(r => r.StartsWith("achievement"))));
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("Play Games leaderboards: " + string.Join("; ", reported.FindAll(r => r.StartsWith("score"))));
        }
    }
}
