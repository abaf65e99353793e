namespace Entities
{
    /// <summary>
    /// Defines types of entities.
    /// </summary>
    public enum EntityType
    {
        /// <summary>
        /// Hero is separate from Unit, so checks for units may need both.
        /// </summary>
        Unit, 
        Hero, 
        Building
    }
}
