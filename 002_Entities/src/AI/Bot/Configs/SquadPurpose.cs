namespace AI.Bot.Configs
{
    /// <summary>
    /// Lists purposes for which a squad can be used.
    /// </summary>
    public enum SquadPurpose
    {
        /// <summary>
        /// Member order fixes serialized values in squad configs.
        /// </summary>
        Generic, Defensive, Offensive
    }
}
