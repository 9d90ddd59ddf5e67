/// <summary>
/// The state a SocialResponse holds for one friend's result.
/// </summary>
public enum SocialResponseState
{
    Success,
    Fail,
    Cancel
}
