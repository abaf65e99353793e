using Assemblies.Common.Enums;

namespace Entities.Units
{
    /// <summary>
    /// Race values with a meaning for units. A unit's Race is a Race, so these are constants of
    /// that type rather than a separate enum: None is a unit of no race, which the game stores as
    /// Neutral.
    /// </summary>
    public static class UnitRace
    {
        public const Race None = Race.Neutral;
    }
}
