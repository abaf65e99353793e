namespace AI.Bot.Packets
{
    /// <summary>
    /// Status of request.
    /// </summary>
    public enum RequestStatus
    {
        /// <summary>
        /// Initial status of every request. I.e. not even a begining.
        /// </summary>
        Pending,

        /// <summary>
        /// Request been processed at least once.
        /// </summary>
        Processing,

        /// <summary>
        /// Finished request, going to be deleted at any time.
        /// </summary>
        Done
    }
}
