/*
 * Collects behavior tasks issued during a frame and hands them to their receivers together in
 * LateUpdate. Each registered TaskProcessor, here a FormationProcessor, sees the whole batch
 * before any task is dispatched, and the batch is cleared afterwards.
 */
using System.Collections.Generic;
using Abilities;
using Abilities.Response;
using UnityEngine;

namespace Control
{
    public class SelectionTaskQueue : MonoBehaviour
    {
        private static SelectionTaskQueue _default;

        private readonly List<TaskProcessor<BehaviorTask>> _processors =
            new List<TaskProcessor<BehaviorTask>>
            {
                new FormationProcessor()
            };
        
        private readonly List<WaitingTask<BehaviorTask>> _tasks = new List<WaitingTask<BehaviorTask>>();

        public static SelectionTaskQueue Default
        {
            get
            {
                if (_default == null)
                {
                    _default = FindObjectOfType<SelectionTaskQueue>();
                }

                return _default;
            }
        }
        
        public void Awake()
        {
            _default = this;
        }

        /// <summary>
        /// Only records the request; nothing reaches the receiver until LateUpdate.
        /// </summary>
        public void Add(BehaviorTask task, ITasked<BehaviorTask> tasked, bool clearQueue, bool fluent = false)
        {
            _tasks.Add(new WaitingTask<BehaviorTask>(task, tasked, clearQueue, fluent));
        }
        
        private void LateUpdate()
        {
            if (_tasks.Count == 0) return;

            foreach (TaskProcessor<BehaviorTask> processor in _processors)
            {
                processor.Process(_tasks);
            }

            foreach (WaitingTask<BehaviorTask> waitingTask in _tasks)
            {
                // When several tasks arrive in one frame and the receiver's current behavior
                // prefers to finish, the task is queued behind it instead of replacing it. A
                // clearing request calls ClearTasks(false) first.
                if (_tasks.Count > 1 && waitingTask.Tasked.GetProcessingTask() != null && waitingTask.Tasked.GetProcessingTask().Behavior.PreferToFinish())
                {
                    if (waitingTask.ClearQueue)
                    {
                        waitingTask.Tasked.ClearTasks(false);
                    }
                        
                    waitingTask.Tasked.QueueTaskPlayer(waitingTask.Task, false);
                    
                    continue;
                }

                // A fluent task for a receiver that is busy goes through QueueFluentTask.
                if (waitingTask.Tasked.GetProcessingTask() != null && waitingTask.Fluent)
                {
                    waitingTask.Tasked.QueueFluentTask(waitingTask.Task);
                    
                    continue;
                }
                
                // Otherwise the task is queued, clearing the receiver's queue when requested.
                waitingTask.Tasked.QueueTaskPlayer(waitingTask.Task, waitingTask.ClearQueue);
            }
            
            _tasks.Clear();
        }
    }

    /// <summary>
    /// Immutable record of one request, exactly as passed to Add.
    /// </summary>
    readonly struct WaitingTask<T> where T: Task<T>
    {
        public readonly T Task;
        public readonly ITasked<T> Tasked;
        public readonly bool ClearQueue;
        public readonly bool Fluent;

        public WaitingTask(T task, ITasked<T> tasked, bool clearQueue, bool fluent)
        {
            Task = task;
            Tasked = tasked;
            ClearQueue = clearQueue;
            Fluent = fluent;
        }
    }

    /// <summary>
    /// Hook for processors that work on a frame's whole batch before dispatch.
    /// </summary>
    abstract class TaskProcessor<T> where T: Task<T>
    {
        public abstract void Process(List<WaitingTask<T>> tasks);
    }
}
