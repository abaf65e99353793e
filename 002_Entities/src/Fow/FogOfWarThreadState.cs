namespace Fow
{
    /// <summary>
    /// Internal states of fog of war threaded calculation.
    /// </summary>
    enum FogOfWarThreadState
    {
        /// <summary>
        /// Stopping is the state between a stop request and the thread ending.
        /// </summary>
        Running, Stopping, Stopped
    }
}
