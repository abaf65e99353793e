/*
 * Switches TriggerControl components on or off, according to Enable, for three sources: every unit
 * in UnitCollectionData, the single unit from UnitData, and the TriggerControls list. Null entries
 * and units without the component are skipped, and the step completes in the same call. Cleanup
 * applies !Enable to the same sources, so it sets the opposite value rather than restoring
 * whatever state each control had before.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Components.Control;
using Entities.Units;
using EventManagement.Data;

namespace EventManagement.Flows {
    public class TriggerControlFlowUnit : FlowUnit {
        public UnitCollectionFlowData UnitCollectionData;
        public UnitFlowData UnitData;

        public bool Enable = true;
        public List<TriggerControl> TriggerControls = new List<TriggerControl>();


        protected override void OnExecute() {
            // With no collection data the list is empty, and no collection unit is touched.
            var units = UnitCollectionData != null ? UnitCollectionData.GetUnits() : new List<Unit>();
            if (units.Any()) {
                foreach (var unit in units) {
                    var controller = unit != null ? unit.GetComponent<TriggerControl>() : null;

                    if (controller != null) {
                        controller.SetEnabled(Enable);
                    }
                }
            }

            var ranger = UnitData != null ? UnitData.GetUnitOrNull() : null;
            if (ranger != null) {
                var controller = ranger != null ? ranger.GetComponent<TriggerControl>() : null;

                if (controller != null) {
                    controller.SetEnabled(Enable);
                }
            }

            if (TriggerControls.Count > 0) {
                foreach (var control in TriggerControls) {
                    if (control != null) {
                        control.SetEnabled(Enable);
                    }
                }
            }

            Started();
            Ended();
        }
        
        
        /// <summary>
        /// Units are fetched again here, so the collection is read as it stands at cleanup time,
        /// not as it was during execution.
        /// </summary>
        public override void Cleanup() {
            var units = UnitCollectionData != null ? UnitCollectionData.GetUnits() : new List<Unit>();
            foreach (var unit in units) {
                var controller = unit != null ? unit.GetComponent<TriggerControl>() : null;

                if (controller != null) {
                    controller.SetEnabled(!Enable);
                }
            }

            var ranger = UnitData != null ? UnitData.GetUnitOrNull() : null;
            if (ranger != null) {
                var controller = ranger != null ? ranger.GetComponent<TriggerControl>() : null;

                if (controller != null) {
                    controller.SetEnabled(!Enable);
                }
            }

            foreach (var control in TriggerControls) {
                if (control != null) {
                    control.SetEnabled(!Enable);
                }
            }
        }
        

        public override bool IsDone() {
            return State == FlowUnitState.Done;
        }


        /// <summary>
        /// The step is valid with any non-null listed control, any non-null unit in the collection,
        /// or UnitData set, even if UnitData's unit is not found.
        /// </summary>
        public override bool IsValid() {
            if (TriggerControls.Any(c => c != null))
                return true;

            return (UnitCollectionData != null && UnitCollectionData.GetUnits().Any(u => u != null))
            || UnitData != null;
        }
    }
}
