/// <summary>
/// Match counters of one level for the level log: plain matches of three, matches that made a
/// line gem, a colour bomb or a bomb.
/// </summary>
public class Match3
{
    public int match3;
    public int matchLine;
    public int matchColor;
    public int matchBomb;
}
