namespace AI.Bot.Squads
{
    /// <summary>
    /// Interface wrapper for squad listing.
    /// </summary>
    public interface IMicroListener
    {
        /// <summary>
        /// Defines methods used for communcation of micromanager
        /// and squads.
        /// </summary>
        /// <param name="data"></param>
        void Inform(IMicroData data);
    }
}
