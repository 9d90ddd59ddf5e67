/// <summary>
/// Holds one leaderboard row, with properties set only by the constructor: name, score, a
/// you-or-friend caption, avatar URL, user id ("self" for the player in GetPlaces) and a mobile
/// flag. Places numbers Gold, Silver and Bronze 0, 1, 2, so place++ moves to the next medal.
/// </summary>
public struct SocialFriendsTopPlayerData {

    public string name { get; private set; }
    public int score { get; private set; }
    public string youOrFriendText { get; private set; }
    public string avatarURL { get; private set; }
    public string userID { get; private set; }
    public bool isUserMobile { get; private set; }

    public SocialFriendsTopPlayerData(string name, int score, string youOrFriendText, string avatarURL, string userID, bool isUserMobile) 
    {
        this.name = name;
        this.score = score;
        this.youOrFriendText = youOrFriendText;
        this.avatarURL = avatarURL;
        this.userID = userID;
        this.isUserMobile = isUserMobile;
    }

    public enum Places 
    {
        Gold,
        Silver,
        Bronze
    }
}
