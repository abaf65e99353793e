namespace Abilities
{
    /// <summary>
    /// Base interface for mana cost.
    /// </summary>
    public interface IManaCost
    {
        /// <summary>
        /// Gets the mana cost of the monovehaviour.
        /// </summary>
        /// <returns></returns>
        int GetManaCost();
    }
}
