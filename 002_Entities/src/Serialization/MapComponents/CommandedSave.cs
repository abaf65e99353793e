/*
 * Saves a Commanded component's task state: the current task, an optional suspended task with its
 * suspended time, and the queued tasks. On load each BehaviorTaskSave recreates its task against
 * the map and the other entities. The current task is queued first with true, then the suspended
 * task is restored, and then the queued tasks are appended with false in their saved order. Any
 * task that cannot be recreated is dropped.
 */
using System.Collections.Generic;
using AI.Control;
using Entities;
using Entities.Components.Control;
using Maps;

namespace Serialization.MapComponents
{
    public class CommandedSave : IStorable
    {
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public TaskComponents.BehaviorTaskSave CurrentTask;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public TaskComponents.BehaviorTaskSave SuspendedTask;

        /// <summary>
        /// Set only when a suspended task exists; otherwise it stays 0.
        /// </summary>
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public float SuspendedTime;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public List<TaskComponents.BehaviorTaskSave> QueuedTasks = new List<TaskComponents.BehaviorTaskSave>();

        public CommandedSave() { }

        public CommandedSave(Commanded commanded)
        {
            Abilities.Response.BehaviorTask processingTask = commanded.GetProcessingTask();
            if (processingTask != null)
            {
                CurrentTask = new TaskComponents.BehaviorTaskSave(processingTask);
            }

            Abilities.Response.BehaviorTask suspendedTask = commanded.GetSuspendedTask();
            if (suspendedTask != null)
            {
                SuspendedTask = new TaskComponents.BehaviorTaskSave(suspendedTask);
                SuspendedTime = commanded.SuspendedTime;
            }

            foreach (Abilities.Response.BehaviorTask task in commanded.GetTasks())
            {
                QueuedTasks.Add(new TaskComponents.BehaviorTaskSave(task));
            }
        }

        public void OnAwakeSetupCommanded(Commanded commanded, Map map, List<Entity> otherEntities)
        {
            // The current task is queued before the others, so the queued tasks added later end up
            // behind it.
            Abilities.Response.BehaviorTask currentTask = CurrentTask != null ? CurrentTask.OnAwakeRecreateTask(commanded, map, otherEntities) : null;
            if (currentTask != null)
            {
                commanded.QueueTask(currentTask, true);
            }
           
            Abilities.Response.BehaviorTask suspendedTask = SuspendedTask != null ? SuspendedTask.OnAwakeRecreateTask(commanded, map, otherEntities) : null;
            if (suspendedTask != null)
            {
                // The recreated suspended task has its parameters resolved and is deactivated with
                // the Suspended reason before being handed back, so it is restored in the
                // suspended state rather than running.
                suspendedTask.Behavior.ResolveParameterBag(suspendedTask.ParameterBag);
                suspendedTask.Behavior.Deactivate(DeactivationReason.Suspended);
                commanded.SetSuspendedTask(suspendedTask, SuspendedTime);
            }

            foreach (TaskComponents.BehaviorTaskSave task in QueuedTasks)
            {
                Abilities.Response.BehaviorTask queuedTask = task.OnAwakeRecreateTask(commanded, map, otherEntities);
                if (queuedTask != null)
                {
                    commanded.QueueTask(queuedTask, false);
                }
            }
        }

        public void OnDeserialized() { }
    }
}
