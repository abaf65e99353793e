/*
 * Clears all queued tasks of one unit and starts and ends in the same call, so the flow moves on
 * at once.
 */
using AI;
using Entities.Components.Control;
using EventManagement.Data;
using Services;

namespace EventManagement.Flows.Behavioral
{
    public class StopAllTasksFlowUnit : FlowUnit
    {
        public UnitFlowData UnitData;

        protected override void OnExecute()
        {
            Started();
            // GetUnit(false) may return null for a missing unit; then there are no tasks to clear.
            var unit = UnitData.GetUnit(false);
            if (unit != null)
                unit.GetComponent<global::Entities.Components.Control.Commanded>().ClearTasks(true);
            Ended();
        }

        public override void Cleanup()
        {

        }

        public override bool IsDone()
        {
            return State == FlowUnitState.Done;
        }

        public override bool IsValid()
        {
            // Only the reference is checked; a reference that resolves to no unit still passes and
            // clears nothing.
            return UnitData != null;
        }
    }
}
