/*
 * Revives and heals units named by flow data. Each unit found gets a large hitpoint change and is
 * marked alive. It can optionally get an extra fixed hitpoint change through its Healthy
 * component.
 */
using System.Collections.Generic;
using System.Linq;
using Entities.Components.Bars;
using Entities.Units;
using EventManagement.Data;
using UnityEngine;

namespace EventManagement.Flows.Management
{
    public class RestoreEntityHitpointsFlowUnit : FlowUnit
    {
        [SerializeField]
        private List<UnitFlowData> _unitDatas = new List<UnitFlowData>();
        
        /// <summary>
        /// This extra amount is passed to Healthy.ChangeHitpoints; zero or less skips that step.
        /// </summary>
        [SerializeField]
        private int _absoluteAmount;

        protected override void OnExecute()
        {
            foreach (UnitFlowData unitFlowData in this._unitDatas)
            {
                if (unitFlowData == null)
                    continue;

                // forceCreate false means only existing units are restored.
                Unit unit = unitFlowData.GetUnit(false);

                if (unit != null)
                {
                    // A change of 100000 is applied before the unit is marked alive.
                    unit.ChangeHp(100000);
                    unit.SetIsAlive(true);
                    
                    if (_absoluteAmount > 0)
                    {
                        var healthy = unit.GetComponent<Healthy>();

                        if (healthy != null)
                        {
                            // This runs only when the unit has a Healthy component.
                            healthy.ChangeHitpoints(_absoluteAmount, true);
                        }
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
            return State != FlowUnitState.Processing;
        }

        public override bool IsValid()
        {
            // Requires at least one entry and no null entries, even though OnExecute also skips
            // nulls.
            return _unitDatas.Count > 0 && _unitDatas.All(x => x != null);
        }
    }
}
