using Newtonsoft.Json.Linq;

/// <summary>
/// A friend with game progress: a server contact (level, summary_stars, mobile) or a platform
/// friend (VK has_mobile). FriendsManager merges a contact with the matching platform friend.
/// </summary>
public class FriendData : BaseFriendData
{
    public int Level { get; private set; }
    public int SumStars { get; private set; }
    public bool HasMobile { get; private set; }
    /// <summary>
    /// Cleared once a life has been sent to this friend from the list.
    /// </summary>
    public bool CanSendLife { get; set; }

    public FriendData(JToken data) : base(data)
    {
        Level = (int?)data["level"] ?? 0;
        SumStars = (int?)data["summary_stars"] ?? 0;
        HasMobile = (bool?)data["mobile"] ?? (int?)data["has_mobile"] == 1;
        CanSendLife = true;
    }

    /// <summary>
    /// Fills what the server contact lacks from the platform's record of the same friend.
    /// </summary>
    public void ConcatFriends(FriendData platformFriend)
    {
        if (platformFriend == null)
            return;
        FirstName = FirstName ?? platformFriend.FirstName;
        LastName = LastName ?? platformFriend.LastName;
        AvatarUrl = AvatarUrl ?? platformFriend.AvatarUrl;
        PlatformSex = PlatformSex ?? platformFriend.PlatformSex;
        HasMobile = HasMobile || platformFriend.HasMobile;
    }
}
