namespace Entities.Buildings
{
    /// <summary>
    /// Point of exit,
    /// with which the ability ends
    /// due to turn construction into proceedings.
    /// </summary>
    public enum ConstructionEndedResult
    {
        /// <summary>
        /// Planned means placed but not yet built.
        /// </summary>
        Sucessfull, Cancelled, Destroyed, Planned
    }
}
