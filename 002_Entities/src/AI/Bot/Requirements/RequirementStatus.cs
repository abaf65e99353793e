namespace AI.Bot.Requirements
{
    /// <summary>
    /// Waiting is the only state that is not final; Satisfied and Declined end the requirement and
    /// the owner stops polling it.
    /// </summary>
    public enum RequirementStatus
    {
        /// <summary>
        /// Defines that the requirement is currently satisfied.
        /// It means the production was successfull (implitict or by request).
        /// 
        /// Squad was filled, dependency is met or a free unit is found.
        /// </summary>
        Satisfied,
        
        /// <summary>
        /// Defines that the requirement is still no satisfied and
        /// is awaiting an answear from AI.
        /// 
        /// Squad is still reservated, dependency is not yet met or
        /// a free unit is found.
        /// </summary>
        Waiting,
        
        /// <summary>
        /// Defines that the requirement was declined and will not be satisfied.
        /// </summary>
        Declined
    }
}
