using Entities.Components;
using UnityEngine;

namespace AI.Behaviors.Triggers
{
    /// <summary>
    /// Defines an interface for classes governing behavior
    /// trigger.
    /// </summary>
    public interface IBehaviorTrigger
    {
        /// <summary>
        /// Gets instance of behavior this trigger is attached to.
        /// May be null.
        /// </summary>                
        ABehavior GetBehavior();

        /// <summary>
        /// Requests to check trigger.
        /// </summary>
        /// <returns> Trigger response, indicating whether behavior
        /// should be activated and some additional information. </returns>
        TriggerResponse CheckTrigger();
    }
}
