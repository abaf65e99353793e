namespace Abilities
{
    /// <summary>
    /// Modes for devices that can have only one active at once.
    /// </summary>
    public enum PerformMode 
    {
        /// <summary>
        /// Stack lets several modes run together; Single keeps only one active.
        /// </summary>
        Stack, Single
    }
}
