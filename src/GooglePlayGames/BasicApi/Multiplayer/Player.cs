namespace GooglePlayGames.BasicApi.Multiplayer
{
    /// <summary>
    /// Player.
    /// </summary>
    public class Player : PlayGamesUserProfile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GooglePlayGames.BasicApi.Multiplayer.Player"/> class.
        /// </summary>
        /// <param name="displayName">Display name.</param>
        /// <param name="playerId">Player identifier.</param>
        /// <param name="avatarUrl">Avatar URL. Set to empty string if none.</param>
        internal Player(string displayName, string playerId, string avatarUrl)
            : base(displayName, playerId, avatarUrl)
        {
        }
    }
}
