/// <summary>
/// The outcome of a notification, invite or request for one friend.
/// </summary>
public class SocialResponse
{
    public string friendId;
    public SocialResponseState state;
}
