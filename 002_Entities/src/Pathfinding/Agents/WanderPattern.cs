namespace Pathfinding.Agents
{
    /// <summary>
    /// Defines the behavior of uncontrolled, wandering
    /// unit, i.e. critter.
    /// </summary>
    public enum WanderPattern
    {
        /// <summary>
        /// How an uncontrolled critter wanders.
        /// </summary>
        Anarchy, Curious, Scared
    }
}
