using Entities.Components;

namespace Utils
{
    /// <summary>
    /// Named layer-mask sets; the actual bits are built elsewhere from these names.
    /// </summary>
    public enum Mask
    {
        /// <summary>
        /// This layer mask selects any GameObject that has Selectable
        /// </summary>
        Selectable,

        /// <summary>
        /// This layer mask selects any GameObject labeled as Forest.
        /// </summary>
        Forest,

        /// <summary>
        /// This layer mask selects any GameObject labeled as GoldMine.
        /// </summary>
        GoldMine,

        /// <summary>
        /// Selects any GameObject labeled as GroundUnit.
        /// </summary>
        GroundUnit,

        /// <summary>
        /// Any GameObject that is an entity.
        /// </summary>
        Entity,

        /// <summary>
        /// Selects any GameObject labeled as Building.
        /// </summary>
        Building,

        /// <summary>
        /// Ground units and buildings together.
        /// </summary>
        GroundUnitBuilding,

        /// <summary>
        /// GroundAny covers ground content; GroundAnyWithoutBuilding leaves buildings out.
        /// </summary>
        GroundBlock,
        GroundAny,
        GroundSight,
        AirBlock,
        MinimapGround,
        MinimapObjects,
        Item,
        GroundAnyWithoutBuilding,
        /// <summary>
        /// Air units only; GroundOrAirUnit covers both.
        /// </summary>
        AirUnit,
        GroundOrAirUnit,
        UnitOrBuilding
    }
}
