namespace Entities.Buildings
{
    /// <summary>
    /// Current state for the building preview to show on map.
    /// </summary>
    public enum BuildingShadowState
    {
        /// <summary>
        /// Clear is a valid placement, Conflict is blocked, and Preview is only shown.
        /// </summary>
        Clear, Conflict, Preview
    }
}
