namespace Modifiers
{
    /// <summary>
    /// List of all possible entity attack layers.
    /// </summary>
    public enum AttackLayer
    {
        /// <summary>
        /// Any matches both layers.
        /// </summary>
        Any, Ground, Air
    }
}
