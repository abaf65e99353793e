namespace Abilities
{
    /// <summary>
    /// Inclusive needs an explicit entry to show; Exclusive shows everything not explicitly
    /// excluded.
    /// </summary>
    public enum DisplayStrategy
    {
        /// <summary>
        /// Strategy defines that the item should be included
        /// in the display group only if it's explicitly included
        /// in the group.
        /// </summary>
        Inclusive,

        /// <summary>
        /// Strategy defines that the item should be excluded
        /// from the display group only if it's explicitly excluded
        /// from the group.
        /// </summary>
        Exclusive
    }
}
