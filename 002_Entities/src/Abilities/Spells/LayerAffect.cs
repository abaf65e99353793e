using UnityEngine.Events;

namespace Abilities.Spells
{
    /// <summary>
    /// Collection of layers.
    /// </summary>
    public enum LayerAffect {
        /// <summary>
        /// Which layer a spell affects; All covers ground and air.
        /// </summary>
        Ground, Air, All
    }
}
