namespace Modifiers.Traits
{
    /// <summary>
    /// Common attack area types.
    /// </summary>
    public enum AttackAreaType
    {
        /// <summary>
        /// Cleave is an arc; Column is a line.
        /// </summary>
        Cleave, Column
    }
}
