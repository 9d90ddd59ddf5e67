/// <summary>
/// Data window kinds. They are passed where a map target level is taken: 0 opens the map at the
/// current level.
/// </summary>
public class DataWindowController
{
    public static class DataWindowType
    {
        public const int GLOBAL_BEST_PLAYERS = 0;
    }
}
