namespace Entities.Components.Attack
{
    /// <summary>
    /// Common attack types.
    /// </summary>
    public enum AttackType
    {
        /// <summary>
        /// All is not last, so it is not a bound for the other types.
        /// </summary>
        Slashing, Piercing, Siege, Magic, All, Demonic, Holy
    }
}
