/// <summary>
/// What an ad provider reports for a show: loaded (Ready), playing, watched to the end, closed
/// early, or not shown.
/// </summary>
public enum AdResult
{
    Ready,
    Started,
    Finished,
    Skipped,
    Failed
}
