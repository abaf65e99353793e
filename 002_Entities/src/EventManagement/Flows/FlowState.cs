namespace EventManagement.Flows
{
    /// <summary>
    /// Possible states in flow execution.
    /// </summary>
    public enum FlowState { None, Processing, Done, Skipping }

    /// <summary>
    /// Defines the causes of starting a flow.
    /// </summary>
    public enum FlowTrigger { None, Event }

    /// <summary>
    /// Possible states of one flow unit execution.
    /// </summary>
    public enum FlowUnitState { 
        /// <summary>
        /// Waiting holds a unit until its completion trigger fires.
        /// </summary>
        None, Processing, Done, Waiting
    }

    /// <summary>
    /// Defines the causes of completing a flow unit.
    /// </summary>
    public enum FlowUnitTrigger {
        /// <summary>
        /// Condition that completes a flow unit: elapsed time or a flow event.
        /// </summary>
        Time, FlowStart, FlowUnitStart, FlowUnitEnd, FlowUnitPerformed
    }
}
