namespace Effects
{
    /// <summary>
    /// Defines ways how to handle scale of
    /// object affected by effect.
    /// </summary>
    public enum EffectScale
    {
        /// <summary>
        /// SquareX and SquareY scale both axes from a single axis.
        /// </summary>
        NoScale, Proportionate, SquareX, SquareY
    }
}
