namespace AI.Behaviors
{
    /// <summary>
    /// Undecided is the entry state; the behavior moves to the interactive first and interacts only
    /// after arriving.
    /// </summary>
    public enum InteractiveState
    {
        /// <summary>
        /// Indicates that the behavior is activated but no
        /// actual decision is being made.
        /// </summary>
        Undecided,

        /// <summary>
        /// Indicates that the behavior is moving unit 
        /// towards requested interactive.
        /// </summary>
        MovingToInteractive,

        /// <summary>
        /// Indicates that the behavior is interacting with 
        /// requesteted interactive.
        /// </summary>
        Interacting
    }
}
