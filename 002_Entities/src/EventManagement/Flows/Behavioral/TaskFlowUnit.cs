/*
 * Base for flow units that hand behavior tasks to units and finish when all of them have ended.
 * OnExecute asks the subclass for its tasks, listens for task-ended notifications and queues every
 * task. OnTaskEnded strikes each finished task off the list and signals the end once the list is
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities.Response;
using AI;
using AI.Behaviors.Configs;
using Control;
using Entities.Components;
using Entities.Components.Control;
using EventManagement.Data;
using Placeables;
using Placeables.Components;
using Services;
using UnityEngine;
using UnityEngine.Events;

namespace EventManagement.Flows.Behavioral
{
    public abstract class TaskFlowUnit : FlowUnit
    {
        private List<FlowTask> _tasks;
        private int _taskCount;
        protected abstract List<FlowTask> GetTasks();
        protected override void OnExecute()
        {
            Started();
            _tasks = GetTasks();
            // With no tasks there is nothing to wait for, so the unit ends immediately.
            if (_tasks == null || _tasks.Count == 0)
            {
                Ended();
                return;
            }
            NotificationCenter.Default.AddObserver(
                OnTaskEnded, "Task.EndedNotification"
            );
            foreach (var flowTask in _tasks)
            {
                SelectionTaskQueue.Default.Add(flowTask.Task, flowTask.Tasked, true, false);
            }
        }

        private void OnTaskEnded(Notification notification)
        {
            var task = notification.Sender as BehaviorTask;
            // Notifications from other tasks are ignored. With three tasks queued, the third
            // matching notification empties the list and ends the unit.
            if (task == null || _tasks.All(ft => ft.Task.Uid != task.Uid))
            {
                return;
            }

            _tasks.RemoveAll(ft => ft.Task.Uid == task.Uid);
            if (_tasks.Count == 0)
            {
                Ended();
            }
        }

        public override void Cleanup()
        {
            NotificationCenter.Default.RemoveObserver(OnTaskEnded, null);
        }

        public override bool IsDone()
        {
            return State == FlowUnitState.Done;
        }
    }
}
