namespace AI.Control
{
    /// <summary>
    /// A reason the behavior can be deactivated at, on the request
    /// of external sources.
    /// </summary>
    public enum DeactivationReason
    {
        /// <summary>
        /// Defines forced deactivation in case the 
        /// behavior was successfull in it's task and 
        /// should be deactivated.
        /// </summary>
        Success,

        /// <summary>
        /// Defines forced deactivation in case the 
        /// behavior has failed it's task and 
        /// have to be deactivated.
        /// </summary>
        Fail,

        /// <summary>
        /// Defines forced deactivation in case the 
        /// behavior should be deactivated, but retain 
        /// some state to come back later to it.
        /// </summary>
        Suspended,

        /// <summary>
        /// Defines forced deactivation in case the 
        /// it's enough to ask behavior to terminate the 
        /// execution gracefully.
        /// </summary>
        Forced,

        /// <summary>
        /// Defines forced deactivation in case the 
        /// behavior will be disposed and should be deactivated
        /// immediatelly, without counting to slow down the game
        /// since the player can't see this AI anyway because it
        /// was disposed.
        /// </summary>
        Immediate,

        /// <summary>
        /// Defines forced deactivation for internal use only.
        /// It's probably used to suspend location or target 
        /// update during another deactivation.
        /// </summary>
        InternalForced
    } 
}
