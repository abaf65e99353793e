namespace AI.Bot.Squads
{
    /// <summary>
    /// Squad reports to the micromanager; UnderAttack is meant for squads down to half their health
    /// pool, and Incompetent hands the decision back.
    /// </summary>
    public enum MicroData
    {
        /// <summary>
        /// Used for squads to report that they are idling.
        /// </summary>
        Idle,
        
        /// <summary>
        /// Used for squads to report they were told to retreat.
        /// </summary>
        Retreat,
        
        /// <summary>
        /// Used for squads to report they are under attack.
        /// 
        /// I.e. are down to 50% health pool.
        /// </summary>
        UnderAttack,

        /// <summary>
        /// Used for squads to report an enemy they see.
        /// </summary>
        EnemySighted,

        /// <summary>
        /// Used for squads to report they do not know
        /// how to handle certain situation.
        /// </summary>
        Incompetent
    }
}
