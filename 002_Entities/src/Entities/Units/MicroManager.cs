/*
 * Lets a unit interrupt its current command with a triggered behavior and resume the command
 * afterwards. Behaviors that have a micro trigger are collected as they are added. CheckTriggers,
 * called from outside, first hands any waiting task to Commanded. Then, if the secondary slot is
 * free, it checks every trigger and, with even odds, picks one firing task at random.
 * SetSecondaryTask parks Commanded's current task in the primary slot and stores the new one. The
 * next CheckTriggers queues the secondary, and when its task-ended notification arrives the slot
 * clears, so the parked primary can be queued again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Abilities.Response;
using AI.Behaviors;
using AI.Behaviors.Triggers;
using AI.Control;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Bars;
using Entities.Components.Control;
using Services;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using JetBrains.Annotations;
using Object = UnityEngine.Object;

namespace Entities.Units
{
    public class MicroManager : MonoBehaviour
    {
        protected readonly List<ABehaviorTrigger> MicroTriggers = new List<ABehaviorTrigger>();
        /// <summary>
        /// Candidates found by UpdateMicroTriggers; emptied at the end of each CheckTriggers and on
        /// death.
        /// </summary>
        private List<BehaviorTask> _availableTasks = new List<BehaviorTask>(4);
        /// <summary>
        /// Which slot's task was last handed to Commanded; None when neither is being tracked.
        /// </summary>
        protected MicroProcessing Processing;
        public BehaviorTask PrimaryTask;
        public BehaviorTask SecondaryTask;

        public Unit Unit => GetComponent<Unit>();

        public Attacker Attacker => GetComponent<Attacker>();
        protected Commanded Commanded => GetComponent<Commanded>();

        private void Start()
        {
            // Receives every task-ended notification; OnTaskEnded keeps only the one for the
            // secondary task.
            NotificationCenter.Default.AddObserver(OnTaskEnded, "Task.EndedNotification");
        }

        private void OnDestroy()
        {
            NotificationCenter.Default.RemoveObserver(OnTaskEnded, null);
        }

        [UsedImplicitly]
        public void BehaviorAdded(ABehavior behavior)
        {
            if(behavior.HasMicroTrigger())
                MicroTriggers.Add(behavior.GetMicroTrigger());
        }
        
        [UsedImplicitly]
        public void BehaviorRemoved(ABehavior behavior)
        {
            // Removal uses list equality, so GetMicroTrigger must return the same trigger object
            // that was added.
            if(behavior.HasMicroTrigger())
                MicroTriggers.Remove(behavior.GetMicroTrigger());
        }

        [UsedImplicitly]
        public void Died()
        {
            // Clears both slots without deactivating or dismissing their tasks.
            _availableTasks.Clear();
            PrimaryTask = null;
            SecondaryTask = null;
        }
        
        public bool IsBusy()
        {
            // True while either slot holds a task or Commanded reports busy.
            return PrimaryTask != null || SecondaryTask != null || Commanded.IsBusy();
        }

        public bool CanQueueSecondary()
        {
            return SecondaryTask == null;
        }

        /// <summary>
        /// An existing primary is deactivated with Forced if it is the running one, and dismissed
        /// through Commanded otherwise, before the new task takes the slot. Passing null just
        /// empties the slot.
        /// </summary>
        public void SetPrimaryTask(BehaviorTask task)
        {
            if (PrimaryTask != null)
            {
                if(Processing == MicroProcessing.Primary) // Means the task is currently running
                    PrimaryTask.Behavior.Deactivate(DeactivationReason.Forced);
                else
                    PrimaryTask.Dismiss(Commanded);
            }
            
            _resetPrimaryTask();
            
            PrimaryTask = task;
        }

        private void _resetPrimaryTask()
        {
            PrimaryTask = null;

            if (Processing == MicroProcessing.Primary)
                Processing = MicroProcessing.None;
        }

        private void _enqueuePrimaryTask()
        {
            // The reset below sees Processing as Primary, so it clears the slot and sets
            // Processing back to None. After queuing, only Commanded tracks this task.
            Processing = MicroProcessing.Primary;
            GetComponent<Commanded>().QueueTask(PrimaryTask, true);
            _resetPrimaryTask();
        }

        public void SetSecondaryTask(BehaviorTask task)
        {
            // Only one secondary at a time; later calls are ignored until the slot clears.
            if (!CanQueueSecondary())
                return;

            var processingTask = GetComponent<Commanded>().GetProcessingTask();
            
            // Commanded's current task is parked as primary so it can be queued again after the
            // secondary ends.
            SetPrimaryTask(processingTask);
            
            if (SecondaryTask != null)
            {
                if(Processing == MicroProcessing.Secondary) // means the task is currently running
                    SecondaryTask.Behavior.Deactivate(DeactivationReason.Forced);
                else
                    SecondaryTask.Dismiss(Commanded);
            }
            
            _resetSecondaryTask();
            
            SecondaryTask = task;
        }

        public void _resetSecondaryTask()
        {
           
            SecondaryTask = null;

            if (Processing == MicroProcessing.Secondary)
                Processing = MicroProcessing.None;
        }

        private void _enqueueSecondaryTask()
        {
            // A running primary is suspended rather than forced.
            if (Processing == MicroProcessing.Primary)
                PrimaryTask.Behavior.Deactivate(DeactivationReason.Suspended);
            
            Processing = MicroProcessing.Secondary;
            GetComponent<Commanded>().QueueTask(SecondaryTask, true);
        }

        private void OnTaskEnded(Notification notification)
        {
            // Matches by Uid; notifications from other senders, or for other tasks, are ignored.
            if(!(notification.Sender is BehaviorTask task) || SecondaryTask == null || task.Uid != SecondaryTask.Uid)
                return;
            
            _resetSecondaryTask();
        }

        public void CheckTriggers()
        {
            UpdateProcessing();
            
            if (CanQueueSecondary())
            {
                UpdateMicroTriggers();

                // The int overload of Random.Range excludes the upper bound, so 0 to 4 out of 0 to
                // 9 gives a 50% chance per call, and each firing trigger is equally likely to be
                // picked.
                if(_availableTasks.Count > 0 && UnityEngine.Random.Range(0, 10) < 5 )
                    SetSecondaryTask(_availableTasks[UnityEngine.Random.Range(0, _availableTasks.Count)]);
            }

            _availableTasks.Clear();
        }

        private void UpdateProcessing()
        {
            // While a secondary is running, nothing else is queued.
            if (Processing == MicroProcessing.Secondary)
                return;
            
            if(Processing != MicroProcessing.Secondary && SecondaryTask != null)
                _enqueueSecondaryTask();
            
            if(Processing == MicroProcessing.None && PrimaryTask != null)
                _enqueuePrimaryTask();
        }

        private void UpdateMicroTriggers()
        {
            _availableTasks.Clear();
            
            foreach (var trigger in MicroTriggers)
            {
                var response = trigger.CheckTrigger();
                
                // Each firing trigger yields a new BehaviorTask carrying the trigger's behavior
                // and the response's parameter bag.
                if(response.Activate)
                    _availableTasks.Add(new BehaviorTask(trigger.GetBehavior(), response.ParameterBag));
            }
        }
    }
}
