namespace AI.Behaviors.Triggers
{
    /// <summary>
    /// Contains a trigger response.
    /// </summary>
    public struct TriggerResponse
    {
        /// <summary>
        /// When false, the bag may be left unset and the behavior stays inactive.
        /// </summary>
        public bool Activate;
        public ParameterBag ParameterBag;
    }
}
