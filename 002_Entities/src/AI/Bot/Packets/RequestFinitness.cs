namespace AI.Bot.Packets
{
    /// <summary>
    /// Finitness defines whether the request is done 
    /// after single completation.
    /// </summary>
    public enum RequestFinitness
    {
        /// <summary>
        /// Request is done after single completation.
        /// </summary>
        Finite,

        /// <summary>
        /// Request resets after completation so it can 
        /// be completed again and again and again...
        /// </summary>
        Cyclic
    }
}
