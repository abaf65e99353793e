/*
 * When executed, tells each Gunship in the Unit list to drop its units. Entries of other types and
 * null entries fail the type check and are passed over.
 */
using System.Collections.Generic;
using Entities.Units.Order;
using UnityEngine;
using Entities.Units;

namespace EventManagement.Flows.Behavioral
{
    public class DropUnitsFlowUnit : FlowUnit
    {
        public List<Entities.Units.Unit> Unit = new List<Entities.Units.Unit>();

        protected override void OnExecute()
        {
            foreach (var unit in Unit)
            {
                if (unit is Gunship)
                {
                    ((Gunship)unit).DropUnits();
                }
            }
        }

        public override void Cleanup()
        {
            
        }

        public override bool IsDone()
        {
            return false;
        }
    }
}
