namespace Services
{
    /// <summary>
    /// Collection of game difficulties.
    /// </summary>
    public enum GameDifficulty
    {
        /// <summary>
        /// Ordered from easiest to hardest.
        /// </summary>
        Easy, Normal, Hard, Impossible
    }
}
