/*
 * Invokes a UnityEvent set in the inspector, calling its listeners, then finishes at once.
 */
using UnityEngine;
using UnityEngine.Events;

namespace EventManagement.Flows.Object
{
    public class ObjectEvent : FlowUnit
    {
        [SerializeField]
        private UnityEvent Event;
        
        protected override void OnExecute()
        {
            if (Event != null)
            {
                Event.Invoke();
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
            // Valid whenever the event exists, even if it has no listeners.
            return Event != null;
        }
    }
}
