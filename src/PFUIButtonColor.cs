/// <summary>
/// The game's button colour component; it keeps NGUI's states and their colours (SetState).
/// </summary>
public class PFUIButtonColor : UIButtonColor
{
}
