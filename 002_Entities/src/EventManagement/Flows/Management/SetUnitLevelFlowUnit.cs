/*
 * Forces a unit from flow data up to a set level. The unit is fetched with creation allowed, and
 * if it has an Experienced component, ForceLevelUp receives Level.
 */
using Entities.Components;
using Entities.Units;
using EventManagement.Data;
using UnityEngine;

namespace EventManagement.Flows.Management
{
    public class SetUnitLevelFlowUnit : FlowUnit
    {
        public UnitFlowData UnitData;

        public int Level;

        protected override void OnExecute()
        {
            // forceCreate true means a unit that does not exist yet is created for this.
            Experienced experienced = UnitData.GetUnit(forceCreate: true).GetComponent<Experienced>();
            
            if (experienced != null)
            {
                experienced.ForceLevelUp(Level);
            }

            Started();
            Ended();
        }

        public override void Cleanup()
        {
        }

        public override bool IsDone()
        {
            return State != FlowUnitState.Processing;
        }

        public override bool IsValid()
        {
            // Level must be positive.
            return UnitData != null && Level > 0;
        }
    }
}
