namespace Abilities
{
    /// <summary>
    /// Categories of abilities.
    /// </summary>
    public enum Category
    {
        /// <summary>
        /// None sits in the middle, so its value is not zero; compare by name, never by number.
        /// </summary>
        Basic, Behavior, Unit, Building, Switch, Utility, Spell, Upgrade, None,
        Veteran1, Veteran2, Veteran3, Hero
    }
}
