namespace Modifiers
{
    /// <summary>
    /// Anorganic covers buildings and mines; All affects both groups.
    /// </summary>
    public enum ModifierAffect
    {
        /// <summary>
        /// Organic entities such as units and players.
        /// </summary>
        Organic,

        /// <summary>
        /// Inorganic entities such as buildings and mines.
        /// </summary>
        Anorganic,

        /// <summary>
        /// All entities.
        /// </summary>
        All
    }
}
