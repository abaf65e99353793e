namespace AI.Bot.Squads
{
    /// <summary>
    /// Defines possible states of a squad.
    /// </summary>
    public enum SquadState
    {
        /// <summary>
        /// Lifecycle states of a squad; serialized by position.
        /// </summary>
        Idle, Moving, Attacking, Defending, Retreating
    }
}
