namespace Entities.Components
{
    /// <summary>
    /// Possible unit (movable) states.
    /// </summary>
    public enum MovableState 
    {
        /// <summary>
        /// Idle and Deciding come before movement; Panicked overrides orders.
        /// </summary>
        Idle, Deciding, Panicked, 
        Moving, Waiting, Processing
    }
}
