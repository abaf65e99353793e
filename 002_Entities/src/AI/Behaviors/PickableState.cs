namespace AI.Behaviors
{
    /// <summary>
    /// Undecided is the entry state; the unit must reach the pickable before PickingUp begins.
    /// </summary>
    public enum PickableState
    {
        /// <summary>
        /// Indicates that the behavior is activated but no
        /// actual decision is being made.
        /// </summary>
        Undecided,

        /// <summary>
        /// Indicates that the behavior is moving unit 
        /// towards requested pickable.
        /// </summary>
        MovingToPickable,

        /// <summary>
        /// Indicates that the behavior is picking up 
        /// requested pickable.
        /// </summary>
        PickingUp
    }
}
