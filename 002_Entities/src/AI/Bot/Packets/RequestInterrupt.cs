namespace AI.Bot.Packets
{
    /// <summary>
    /// Interruption defines whether the request can be interrupted 
    /// (by e.g. different request of higher importance).
    /// </summary>
    public enum RequestInterrupt
    {
        /// <summary>
        /// Request may not be interrupted at any cost.
        /// </summary>
        Never,

        /// <summary>
        /// Request may be interrupted by another one.
        /// Although it may not interrupt requests of equal importance.
        /// </summary>
        Allow
    }
}
