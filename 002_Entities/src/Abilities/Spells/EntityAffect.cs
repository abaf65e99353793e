using UnityEngine.Events;

namespace Abilities.Spells
{
    /// <summary>
    /// Collection of entity types.
    /// </summary>
    public enum EntityAffect {
        /// <summary>
        /// Which entity kinds a spell affects; All covers both.
        /// </summary>
        Building, Unit, All
    }
}
