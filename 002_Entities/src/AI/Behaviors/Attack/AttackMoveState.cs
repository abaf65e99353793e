namespace AI.Behaviors.Attack
{
    /// <summary>
    /// Defines all states available for <see cref="AttackBehavior"/>.
    /// </summary>
    public enum AttackMoveState
    {

        /// <summary>
        /// Indicates that the AI doesn't know in what it should play,
        /// can start in any other state and end back in this one.
        /// </summary>
        Undecided,

        /// <summary>
        /// Indicates unit is moving towards enemy.
        /// </summary>
        Moving,

        /// <summary>
        /// Indicates unit attacks enemy.
        /// </summary>
        Attacking
    }
}
