namespace Effects
{
    /// <summary>
    /// Defines how to display the effect setup.
    /// </summary>
    public enum EffectSetupDisplay
    {
        /// <summary>
        /// Whether the effect setup is shown on the target or the source.
        /// </summary>
        Target, Source
    }
}
