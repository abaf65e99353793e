namespace AI.Behaviors.ExtractResource
{
    /// <summary>
    /// Cycle of extraction: move to the source, extract, carry to the depository, deposit, then
    /// start again from Undecided.
    /// </summary>
    public enum ExtractingState
    {
        /// <summary>
        /// Indicates that the AI doesn't know in what it should play,
        /// can start in any other state and end back in this one.
        /// </summary>
        Undecided,

        /// <summary>
        /// Indicates that the AI command move to reach the resource source.
        /// </summary>
        MovingToExtractive,

        /// <summary>
        /// Indicates that the AI command units to extract resource.
        /// </summary>
        Extracting,

        /// <summary>
        /// Indicates that the AI command move to reach the depository.
        /// </summary>
        MovingToDepository,

        /// <summary>
        /// Indicates that the AI command to deposit resources to depository.
        /// </summary>
        Depositing,
    }
}
