using Newtonsoft.Json.Linq;

/// <summary>
/// A friend known only on the social platform, not in the game.
/// </summary>
public class SocialFriendData : BaseFriendData
{
    public SocialFriendData(JToken data) : base(data)
    {
    }
}
