/*
 * Destroys every unit loyal to a player except those named in ExcludeUnits, then finishes at once.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Units;
using EventManagement.Data;
using UnityEngine;

namespace EventManagement.Flows.Management
{
    public class RemovePlayerUnitsFlowUnit : FlowUnit
    {
        public Player Player;

        public List<UnitFlowData> ExcludeUnits;

        protected override void OnExecute()
        {
            foreach (Unit unit in Player.GetLoyals<Unit>())
            {
                // Exclusions resolve with forceCreate false, so checking them never creates a
                // unit.
                if (ExcludeUnits.Any(e => e.GetUnit(forceCreate: false) == unit))
                    continue;

                // Unity's Object.Destroy takes effect at the end of the frame, so the objects
                // still exist while the loop runs.
                UnityEngine.Object.Destroy(unit.gameObject);
            }

            Started();
            Ended();
        }

        public override void Cleanup()
        {
        }

        public override bool IsDone()
        {
            // Only the Done state counts as finished here.
            return State == FlowUnitState.Done;
        }

        public override bool IsValid()
        {
            return Player != null;
        }
    }
}
