/// <summary>
/// Two server kinds, social and mobile, named by this enum.
/// </summary>
public enum ServerType
{
    SERVER_TYPE_SOCIAL,
    SERVER_TYPE_MOBILE
}
