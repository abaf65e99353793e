/*
 * Drives an Objective through the flags set in the inspector. Each set flag triggers its action in
 * turn, in the order silence, start, fail, complete, deactivate, reactivate, and then the unit
 * finishes at once.
 */
using Level.Objectives;
using UnityEngine;

namespace EventManagement.Flows.Management
{
    public class ObjectiveFlowUnit : FlowUnit
    {
        public Objective Objective;
        public bool SilenceObj;
        public bool StartObj;
        public bool FailObj;
        public bool CompleteObj;
        public bool DeactivateObj;
        public bool ReactivateObj;

        /// <summary>
        /// This delay is passed only to the start, fail and complete calls.
        /// </summary>
        public int DelayMessage;

        protected override void OnExecute()
        {
            if (Objective != null)
            {
                // Silencing runs before any other action of the same execution.
                if (SilenceObj)
                {
                    Objective.Verbose = false;
                }

                if (StartObj)
                {
                    Objective.StartObjective(DelayMessage);
                }

                if (FailObj)
                {
                    Objective.FailObjective(DelayMessage);
                }

                if (CompleteObj)
                {
                    Objective.CompleteObjective(DelayMessage);
                }

                if (DeactivateObj)
                {
                    Objective.DeactivateObjective();
                }

                if (ReactivateObj)
                {
                    Objective.ReactivateObjective();
                }
            }

            Started();
            Ended();
        }

        public override void Cleanup()
        {
        }

        public override bool IsDone()
        {
            // Any state but Processing counts as done, including the state before execution.
            return State != FlowUnitState.Processing;
        }

        public override bool IsValid()
        {
            // SilenceObj alone does not make the unit valid; one of the other five flags must also
            // be set.
            return Objective != null && (StartObj || FailObj || CompleteObj || DeactivateObj || ReactivateObj);
        }
    }
}
