using System.Linq;
using Newtonsoft.Json.Linq;

/// <summary>
/// A friend read from either a platform friend (VK: id, first_name, last_name, photo_50, sex;
/// OK: uid, first_name, last_name, pic_1, gender) or a server contact (platform_id,
/// platform_first_name, platform_last_name, platform_avatar_info, platform_sex, uid).
/// </summary>
public abstract class BaseFriendData
{
    public string SocialId { get; protected set; }
    public string FirstName { get; protected set; }
    public string LastName { get; protected set; }
    public string AvatarUrl { get; protected set; }
    /// <summary>
    /// The "uid" of the entry: the server's user id for a contact, the OK user id for an OK friend.
    /// </summary>
    public string PlatformUid { get; protected set; }
    public string PlatformSex { get; protected set; }

    public string FullName
    {
        get { return FirstName + " " + LastName; }
    }

    protected BaseFriendData(JToken data)
    {
        SocialId = (string)(data["platform_id"] ?? data["id"] ?? data["uid"]);
        FirstName = (string)(data["platform_first_name"] ?? data["first_name"]);
        LastName = (string)(data["platform_last_name"] ?? data["last_name"]);
        AvatarUrl = (string)(data["photo_50"] ?? data["pic_1"]) ?? GetSmallestAvatar(data["platform_avatar_info"]);
        PlatformUid = (string)data["uid"];
        PlatformSex = (string)(data["platform_sex"] ?? data["sex"] ?? data["gender"]);
    }

    /// <summary>
    /// The server sends avatars as a list of {link, size, square}; the smallest square one is used.
    /// </summary>
    private static string GetSmallestAvatar(JToken avatarInfo)
    {
        JArray avatars = avatarInfo as JArray;
        if (avatars == null || avatars.Count == 0)
            return null;
        JToken avatar = avatars.OrderBy(a => (int?)a["size"] ?? 0).FirstOrDefault(a => (int?)a["square"] != 0) ?? avatars[0];
        return (string)avatar["link"];
    }
}
