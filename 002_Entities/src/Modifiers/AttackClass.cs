namespace Modifiers
{
    /// <summary>
    /// Common classes of attack applicable for modifier.
    /// </summary>
    public enum AttackClass
    {
        /// <summary>
        /// RangedScatter is ranged with scattered missiles.
        /// </summary>
        Any, Melee, Ranged, RangedScatter
    }
}
