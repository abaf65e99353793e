namespace Entities.Units
{
    /// <summary>
    /// Micro processing types for units.
    /// </summary>
    public enum MicroProcessing
    {
        /// <summary>
        /// None disables micro handling.
        /// </summary>
        None, Primary, Secondary
    }
}
