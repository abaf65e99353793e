using AI;
using Entities.Components.Control;
using EventManagement.Data;
using Services;

namespace EventManagement.Flows.Behavioral
{
    /// <summary>
    /// Clears every task of one unit and finishes at once.
    /// </summary>
    public class StopAllTasksFlowUnit : FlowUnit
    {
        public UnitFlowData UnitData;

        protected override void OnExecute()
        {
            Started();
            // GetUnit(false) may return null for a missing unit, which is not checked here.
            UnitData.GetUnit(false).GetComponent<global::Entities.Components.Control.Commanded>().ClearTasks(true);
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
            return UnitData != null;
        }
    }
}
