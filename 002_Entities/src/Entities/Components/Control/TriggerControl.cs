/*
 * Starts tasks automatically for one Commanded unit and forwards micro checks to a MicroManager on
 * the same GameObject as that Commanded. CheckAutoTriggers asks the registered behaviors whether
 * they want to fire, turns the first valid response into a task, suspends the running task,
 * schedules the new one as next task and raises OnTriggered. Global notifications set the flag
 * exposed by IsEnabed or clear the unit's tasks; observers are added in Start and removed in
 * OnDestroy.
 */
using System;
using AI.Behaviors;
using Entities.Units;
using Services;
using Abilities.Response;
using UnityEngine;
using UnityEngine.Events;

namespace Entities.Components.Control
{
    public class TriggerControl : EntityComponent
    {
        public const string ToggleEnabledNotification = "TriggerControl.ToggleEnabledNotification";
        public const string ClearCommandedTasksNotification = "TriggerControl.ClearCommandedTasksNotification";
        public bool IsEnabed => _enabed;
        public TriggerControlEvent OnTriggered;

        [SerializeField]
        private Commanded _commanded;
        [SerializeField]
        private bool _enabed = true;
        
        private MicroManager _microManager;

        private void Start()
        {
            // Fetched in Start, so CheckMicroTriggers does nothing before Start has run.
            _microManager = _commanded.GetComponent<MicroManager>();
            
            NotificationCenter.Default.AddObserver(OnToggleTriggerControlNotification, ToggleEnabledNotification);
            NotificationCenter.Default.AddObserver(OnClearCommandedTasksNotification, ClearCommandedTasksNotification);
        }

        private void OnToggleTriggerControlNotification(Notification notification)
        {
            // UserInfo must be a bool; any other payload makes the cast throw.
            _enabed = (bool) notification.UserInfo;
        }
        
        private void OnClearCommandedTasksNotification(Notification notification)
        {
            _commanded.ClearTasks();
        }

        public void SetEnabled(bool to)
        {
            _enabed = to;
        }

        private void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(OnToggleTriggerControlNotification, null);
            NotificationCenter.Default.RemoveObserver(OnClearCommandedTasksNotification, null);
        }

        public static TriggerControl AddTo(Entity entity, Commanded commanded)
        {
            var trc = entity.gameObject.AddComponent<TriggerControl>();
            trc._commanded = commanded;
            return trc;
        }
        
        public void CheckAutoTriggers()
        {
            if(!enabled)
            {
                return;
            }
            if(_commanded == null)
            {
                return;
            }
            if(_commanded.IsStunned)
            {
                return;
            }
            var task = _commanded.GetProcessingTask();
            // A running task that cannot be suspended blocks all auto triggers.
            if(_commanded.IsBusy() && task != null && !task.CanSuspend())
            {
                return;
            }
            // Behaviors are visited in dictionary enumeration order and the loop stops at the
            // first one that fires and validates, so that order, not priority, picks among several
            // candidates.
            foreach (var behavior in _commanded.GetBehaviors())
            {
                // Behaviors with strictly lower priority than the running task are skipped; with a
                // running task of priority 5, a priority 3 behavior is not checked, while a
                // priority 5 one is.
                if(task != null && task.Behavior.Priority > behavior.Value.Priority)
                    continue;
                var response = behavior.Value.CheckAutoTrigger();
                if (response.Activate)
                {
                    var behaviorB = behavior.Value;
                    if(!behaviorB.ValidateAction(response.ParameterBag))
                        continue;
                    var newTask = new BehaviorTask(behaviorB, response.ParameterBag);
                    // SuspendProcessingTask has no effect on a non-interruptable task; the new
                    // task is still placed in the next slot and starts once the current one
                    // finishes.
                    _commanded.SuspendProcessingTask();
                    _commanded.SetNextTask(newTask);
                    OnTriggered.Invoke(new TriggerControlEventParams(_commanded, newTask));
                    break;
                }
            }
        }
        
        public void CheckMicroTriggers()
        {
            if(!enabled)
            {
                return;
            }
            var entity = GetEntity();
            if (!entity.IsAlive || !entity.Active)
            {
                return;
            }
            if (_microManager != null && _microManager.enabled)
            {
                _microManager.CheckTriggers();
            }
        }
    }

    [Serializable]
    public class TriggerControlEvent : UnityEvent<TriggerControlEventParams>{}
    
    [Serializable]
    public class TriggerControlEventParams
    {
        public readonly Commanded Commanded;
        public readonly BehaviorTask Task;

        public TriggerControlEventParams(Commanded commanded, BehaviorTask task)
        {
            Commanded = commanded;
            Task = task;
        }
    }
}
