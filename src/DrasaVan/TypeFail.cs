namespace DrasaVan
{
    /// <summary>
    /// What ended a lost level: moves, time, or an exploded timer bomb.
    /// </summary>
    public enum TypeFail
    {
        Turns,
        Time,
        TimerBomb
    }
}
