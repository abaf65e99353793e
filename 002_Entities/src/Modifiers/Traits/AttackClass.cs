namespace Modifiers.Traits
{
    /// <summary>
    /// Common classes of attack applicable on trait.
    /// </summary>
    public enum AttackClass
    {
        /// <summary>
        /// Mirrors Modifiers.AttackClass; keep both in the same order.
        /// </summary>
        Any, Melee, Ranged, RangedScatter
    }
}
