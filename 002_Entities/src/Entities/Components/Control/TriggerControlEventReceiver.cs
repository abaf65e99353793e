/*
 * Raises a UnityEvent when an OnTriggered event concerns one of the listed units and, if a
 * behavior config is set, a behavior type that config contains. Without a config every triggered
 * behavior of those units counts.
 */
using System.Collections.Generic;
using System.Linq;
using AI.Behaviors.Configs;
using EventManagement.Data;
using JetBrains.Annotations;
using Services;
using UnityEngine;
using UnityEngine.Events;

namespace Entities.Components.Control
{
    public class TriggerControlEventReceiver : MonoBehaviour
    {
        [SerializeField]
        private List<UnitFlowData> _units = new List<UnitFlowData>();
        [SerializeField]
        private BehaviorConfig _behaviorConfig;
        [SerializeField]
        private UnityEvent _onInterestingEvent;
        
        [UsedImplicitly]
        public void OnTriggerEvent(TriggerControlEventParams triggerControlEventParams)
        {
            // Units for which GetUnit(false) returns null are skipped.
            var commandeds = _units.Select(ud => ud.GetUnit(false)).Where(u => u != null).Select(u => u.GetComponent<Commanded>());
            if (commandeds.Contains(triggerControlEventParams.Commanded))
            {
                if (_behaviorConfig == null ||
                    _behaviorConfig.GetBehaviorTypes().Values.Contains(
                        triggerControlEventParams.Task.Behavior.GetType()))
                {
                    _onInterestingEvent.Invoke();
                }
            }
        }
    }
}
