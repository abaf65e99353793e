using Entities.Attributes;

namespace Entities.Components.Attack
{
    /// <summary>
    /// Common interface for all attack method which are
    /// able to perform scattering attack.
    /// </summary>
    internal interface IScatteringAttackMethod
    {
        /// <summary>
        /// Gets the number of missiles to scatter.
        /// </summary>
        SingleAttribute GetMissileCount();

        /// <summary>
        /// Gets the range around the target where missiles
        /// can land.
        /// </summary>
        SingleAttribute GetScatterRange();
    }
}
