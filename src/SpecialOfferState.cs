/// <summary>
/// Where the special offer is in its cycle; saved in UserData as an int.
/// </summary>
public enum SpecialOfferState
{
    show = 0,
    hide = 1,
    hideAfterAccept = 2
}
