using UnityEngine.Events;

namespace Abilities.Spells
{
    /// <summary>
    /// Collection of loyality types.
    /// </summary>
    public enum LoyalityAffect {
        /// <summary>
        /// Which relation a spell affects; All ignores loyalty.
        /// </summary>
        Allies, Enemies, All
    }
}
