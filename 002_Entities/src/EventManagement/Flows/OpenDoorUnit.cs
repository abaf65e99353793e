/*
 * Opens a door by triggering the Interactive component on its Openable, then finishes at once.
 */
using Placeables.Components;
using UnityEngine;

namespace EventManagement.Flows
{
    
    public class OpenDoorUnit : FlowUnit
    {
        public Objects.Openable Openable;

        protected override void OnExecute()
        {
            // Interaction is enabled before Interact is called on the same component.
            Openable.GetComponent<Interactive>().SetCanInteract(true);
            Openable.GetComponent<Interactive>().Interact();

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
            // Only Openable is checked; its Interactive component is fetched at execution.
            if (Openable == null)
                return false;

            return true;
        }
    }
}
