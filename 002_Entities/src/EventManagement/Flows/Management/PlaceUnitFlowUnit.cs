/*
 * Moves a unit from flow data to a placeholder and shows it. The unit is fetched with creation
 * allowed, its tasks are cleared, its Movable position is set to the placeholder, and its game
 * object is activated.
 */
using Configuration.Entities;
using Configuration.Product;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using EventManagement.Data;
using Maps;
using Placeables;
using UnityEngine;

namespace EventManagement.Flows.Management
{
    public class PlaceUnitFlowUnit : FlowUnit
    {
        public UnitFlowData UnitData;

        public FlowPlaceholder Placeholder;

        protected override void OnExecute()
        {
            // Only this first call may create the unit; the later calls use forceCreate false and
            // expect to get back the unit this call returned.
            UnitData.GetUnit(forceCreate: true).GetComponent<Commanded>().ClearTasks(clearCurrent: true);
            UnitData.GetUnit(forceCreate: false).GetComponent<Movable>().Position = Placeholder.transform.position;
            // Activation comes after positioning, so the unit appears at the placeholder.
            UnitData.GetUnit(forceCreate: false).gameObject.SetActive(true);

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
            return UnitData != null && Placeholder != null;
        }
    }
}
