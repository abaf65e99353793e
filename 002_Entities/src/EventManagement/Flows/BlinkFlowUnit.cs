/*
 * Makes each listed Selectable blink once, then starts and ends in the same call, so the flow does
 * not wait for the blink.
 */
using System.Collections.Generic;
using Entities;
using Entities.Components;
using UnityEngine;
namespace EventManagement.Flows
{
    public class BlinkFlowUnit : FlowUnit
    {
        public List<Selectable> Selectables;
        
        protected override void OnExecute()
        {
            foreach (var selectable in Selectables)
            {
                selectable.Blink();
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
            return false;
        }
    }
}
