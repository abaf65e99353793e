namespace Modifiers.Traits
{
    /// <summary>
    /// List of common entity attack layers.
    /// </summary>
    public enum AttackLayer
    {
        /// <summary>
        /// Mirrors Modifiers.AttackLayer.
        /// </summary>
        Any, Ground, Air
    }
}
