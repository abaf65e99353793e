/*
 * Destroys the units named by a list of flow data entries, then finishes at once.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration.Product;
using Entities.Units;
using EventManagement.Data;
using UnityEngine;

namespace EventManagement.Flows
{
    public class RemoveUnitFlowUnit : FlowUnit
    {
        [SerializeField]
        private List<UnitFlowData> _unitDatas;
        
        protected override void OnExecute()
        {
            foreach (UnitFlowData unitFlowData in _unitDatas)
            {
                if (unitFlowData != null)
                {
                    // forceCreate false means no unit is created just to be destroyed; a missing
                    // unit is skipped.
                    Unit unit = unitFlowData.GetUnit(false);

                    if (unit != null)
                    {
                        // The whole game object is destroyed, not just the Unit component.
                        UnityEngine.Object.Destroy(unit.gameObject);
                    }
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
            return State == FlowUnitState.Done;
        }

        public override bool IsValid()
        {
            // An empty list is valid, but a null entry is not, even though OnExecute skips nulls.
            return _unitDatas != null && _unitDatas.All(u => u != null);
        }
    }
}
