/// <summary>
/// The social platforms named in code: VK and OK.
/// </summary>
public enum SocialType
{
    VK,
    OK
}
