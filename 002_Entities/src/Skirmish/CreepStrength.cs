namespace Skirmish
{
    /// <summary>
    /// Defines strength of skirmish creeps.
    /// </summary>
    public enum CreepStrength
    {
        /// <summary>
        /// Ordered from weakest to strongest.
        /// </summary>
        Weak, Medium, Strong
    }
}
