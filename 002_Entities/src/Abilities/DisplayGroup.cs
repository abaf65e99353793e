namespace Abilities
{
    /// <summary>
    /// Defines display groups of abilities.
    /// </summary>
    public enum DisplayGroup {
        /// <summary>
        /// BuildDefensive was appended after None; keep new groups at the end.
        /// </summary>
        Default, Build, Skill, None, BuildDefensive
    }
}
