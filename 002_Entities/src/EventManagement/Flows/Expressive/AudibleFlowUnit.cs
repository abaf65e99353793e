/*
 * Plays the Voice group's Select audio on one unit and ends at once. The first non-null unit of
 * the collection is tried first. If it has no UnitAudible, the single UnitData unit is used
 * instead, and no other collection units are tried.
 */
using System.Linq;
using Entities.Components;
using Entities.Components.Audio;
using Entities.Units;
using EventManagement.Data;
using UnityEngine;

namespace EventManagement.Flows.Expressive
{
    public class AudibleFlowUnit : FlowUnit
    {
        public UnitAudible Audible;
        public UnitFlowData UnitData;
        public UnitCollectionFlowData UnitCollectionData;
       
        protected override void OnExecute()
        {
            var unit = UnitCollectionData != null ? UnitCollectionData.GetUnits().FirstOrDefault(u => u != null) : null;
            var audible = unit != null ? unit.GetComponent<UnitAudible>() : null;
            if (audible == null)
            {
                var unit2 = UnitData != null ? UnitData.GetUnit(false) : null;
                audible = unit2 != null ? unit2.GetComponent<UnitAudible>() : null;
            }
            if (audible != null)
            {
                // SendMessage with DontRequireReceiver raises no error when no component on the
                // object handles AudioTrigger.
                audible.SendMessage("AudioTrigger", new AudioClipTrigger { Group = "Voice", Name = "Select" }, SendMessageOptions.DontRequireReceiver);
            }

            Started();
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
            if (Audible != null)
            {
                return false;
            }
            return UnitData != null || UnitCollectionData != null;
        }
    }
}
