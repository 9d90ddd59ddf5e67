namespace DrasaVan
{
    /// <summary>
    /// Whether a debug cheat panel is open; each panel clears it when it closes.
    /// </summary>
    public static class Fiches
    {
        public static bool ShowFich { get; set; }
    }
}
