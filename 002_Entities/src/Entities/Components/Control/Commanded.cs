/*
 * Runs one unit's behavior tasks: tasks are queued, and each Update promotes one into the current
 * slot, activates it, ticks it until it reports Finished, then clears the slot. Besides the FIFO
 * queue there are three side slots: a next task that jumps the queue, a fluent task that starts as
 * soon as nothing runs, and a suspended task kept when a task ends with the Suspended reason and
 * re-scheduled once it asks for an encore. Behaviors are registered by name, default ones are
 * sorted by priority, and cooldowns tick every unstunned frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Behaviors;
using AI.Control;
using JetBrains.Annotations;
using Services;
using Abilities.Response;
using UnityEngine;

namespace Entities.Components.Control
{
    public class Commanded : AbilityComponent, ITasked<BehaviorTask>
    {
        private readonly Queue<BehaviorTask> _queuedTasks = new Queue<BehaviorTask>();
        private readonly Dictionary<string, ABehavior> _behaviors = new Dictionary<string, ABehavior>();
        private readonly List<string> _defaultBehaviors = new List<string>();

        private BehaviorTask _suspendedTask;
        private BehaviorTask _fluentTask;
        /// <summary>
        /// Grows by the frame time on every unstunned Update and is only reset through
        /// SetSuspendedTask.
        /// </summary>
        private float _suspendedTime;
        private BehaviorTask _currentTask;
        /// <summary>
        /// Takes precedence over the queue in NextTask and counts as a queued task in
        /// HasTasksInQueue.
        /// </summary>
        private BehaviorTask _nextTask;
        private bool _stunned;

        /// <summary>
        /// While true, ClearTasks leaves the current task running and only empties the queue and
        /// the side slots.
        /// </summary>
        public bool LockCurrentTask;
        public float SuspendedTime => _suspendedTime;
        public bool IsStunned => _stunned;

        /// <summary>
        /// The current task is forced to deactivate but stays in the current slot and is still
        /// ticked in Update until it reports Finished; no new task starts while stunned.
        /// </summary>
        public void Stun()
        {
            if (IsProcessingTask())
            {
                GetProcessingTask().Behavior.Deactivate(DeactivationReason.Forced);
            }
            _stunned = true;
        }

        public void UnStun()
        {
            _stunned = false;
        }

        public static Commanded AddTo(Entity entity)
        {
            var commanded = entity.gameObject.AddComponent<Commanded>();
            TaskVisualizer.AddTo(entity);
            TriggerControl.AddTo(entity, commanded);
            return commanded;
        }

        public void Start()
        {
            AddAbilityMeta(new Abilities.AbilityMeta(Abilities.CommonSerializableAbility.Default.CancelAbility)
            {
                Position = 11,
                Display = Abilities.DisplayGroup.Default,
                Shortcut = KeyCode.Escape,
                DisplayStrategy = Abilities.DisplayStrategy.Exclusive
            });
        }

        [UsedImplicitly]
        public void DeregisterPlayer(Player player)
        {
            Died();
        }

        /// <summary>
        /// Deactivates the running task immediately, then drops every pending slot and queued task.
        /// </summary>
        [UsedImplicitly]
        public void Died()
        {
            if (IsProcessingTask())
            {
                _currentTask.Behavior.Deactivate(DeactivationReason.Immediate);
            }
            ClearTasks();
        }

        /// <summary>
        /// Non-interruptable tasks keep running. The task stays current until it reports Finished
        /// in a later Update, after which the queue continues.
        /// </summary>
        public void InterruptProcessingTask()
        {
            if (IsProcessingTask() && _currentTask.Interruptable())
            {
                GetProcessingTask().Behavior.Deactivate(DeactivationReason.Forced); // set back to default command
            }
        }

        /// <summary>
        /// The Suspended reason makes Update store the task in the suspended slot once it finishes,
        /// so it can be re-scheduled later by its encore.
        /// </summary>
        public void SuspendProcessingTask()
        {
            if (IsProcessingTask() && _currentTask.Interruptable())
            {
                GetProcessingTask().Behavior.Deactivate(DeactivationReason.Suspended);
            }
        }

        public bool IsProcessingTask()
        {
            return _currentTask != null;
        }

        /// <summary>
        /// Does not interrupt the currently executed task.
        /// Might suspend if the queued task comes in.
        /// </summary>
        /// <param name="task"></param>
        public void QueueFluentTask(BehaviorTask task)
        {
            _fluentTask = task;
            // The running task becomes the next task and is suspended, so after it finishes the
            // fluent task starts first (Update checks the fluent slot before the queue) and the
            // interrupted task resumes right after it through NextTask.
            if(IsProcessingTask())
            {
                SetNextTask(GetProcessingTask());
                _nextTask.Behavior.Deactivate(DeactivationReason.Suspended);
            }
        }

        /// <summary>
        /// For a dead entity the previous next task stays and the new one is dropped.
        /// </summary>
        public void SetNextTask(BehaviorTask task)
        {
            if(!GetEntity().IsAlive)
            {
                return;
            }
            _nextTask = task;
        }

        /// <summary>
        /// Precondition: a next task is set or the queue is non-empty, since Dequeue throws on an
        /// empty queue; Update only calls this after HasTasksInQueue returned true.
        /// </summary>
        public void NextTask()
        {
            if (_nextTask == null)
            {
                _nextTask = _queuedTasks.Dequeue(); 
            }
            _currentTask = _nextTask;
            _nextTask = null;
        }

        public BehaviorTask GetProcessingTask()
        {
            return _currentTask;
        }

        /// <summary>
        /// Queued tasks are dismissed, while the next, fluent and suspended tasks are only dropped.
        /// With clearCurrent false, as QueueTask passes after a hijack, the running task is left
        /// alone.
        /// </summary>
        public void ClearTasks(bool clearCurrent = true)
        {
            // Cancel the currently active task
            if (clearCurrent && !LockCurrentTask)
            {
                InterruptProcessingTask();
            }
            
            // Free all remaining BehaviorTasks in the queue
            foreach (var task in _queuedTasks)
            {
                task.Dismiss(this);
            }
            
            _suspendedTask = null;
            _fluentTask = null;
            _nextTask = null;
            _queuedTasks.Clear();
            
            QueueChanged();
        }

        public bool HasTasksInQueue()
        {
            return _queuedTasks.Count > 0 || _nextTask != null;
        }

        /// <summary>
        /// Checks the running task first, then the queued tasks from GetTasks; the next-task slot
        /// is not among them.
        /// </summary>
        public bool HasTask<T>() where T : ABehavior
        {
            if (!IsProcessingTask() && !HasTasksInQueue())
            {
                return false;
            }

            if (IsProcessingTask() && GetProcessingTask().Behavior is T)
            {
                return true;
            }

            return GetTasks().Any(bt => bt.Behavior is T);
        }

        public void QueueTaskPlayer(BehaviorTask task, bool clearQueue)
        {
            if (GetComponent<Attacker>() != null)
            {
                GetComponent<Attacker>().Hold = false;
            }
            QueueTask(task, clearQueue);
        }

        public void QueueTask(BehaviorTask task, bool clearQueue)
        {
            if (!GetEntity().IsAlive)
            {
                return;
            }
            // Hijack lets the running task take the new task over. Example: with clearQueue true
            // and a successful hijack, ClearTasks(false) empties the queue but keeps the running
            // task, and the new task is never enqueued.
            var hasHijacked = IsProcessingTask() && GetProcessingTask().Hijack(task);
            if (clearQueue)
            {
                ClearTasks(!hasHijacked);
            }

            if (hasHijacked)
            {
                return;
            }

            _queuedTasks.Enqueue(task);
            QueueChanged();
        }

        /// <summary>
        /// Removing a single queued task is not supported; every call throws.
        /// </summary>
        public void RemoveTask(BehaviorTask task)
        {
            throw new Exception("Can't remove Task form queue.");
        }

        /// <summary>
        /// Counts queued tasks plus one for a running task; two queued while one runs gives 3. The
        /// next-task slot is not counted.
        /// </summary>
        public int GetTaskWeight()
        {
            return _queuedTasks.Count + (_currentTask != null ? 1 : 0);
        }

        public IEnumerable<BehaviorTask> GetTasks()
        {
            return _queuedTasks;
        }

        public bool IsBusy()
        {
            return HasTasksInQueue() || IsProcessingTask();
        }

        private void QueueChanged()
        {
            SendMessage("TaskVisualizerUpdate", SendMessageOptions.DontRequireReceiver);
        }

        public BehaviorTask GetTask()
        {
            // For AI purposes
            return _currentTask != null ? 
                _currentTask : 
                _queuedTasks.FirstOrDefault();
        }

        public Dictionary<string, ABehavior> GetBehaviors()
        {
            return _behaviors;
        }

        /// <summary>
        /// Behaviors are keyed by Name and a second one with the same name is ignored, so the first
        /// registered stays. The default list is re-sorted after each default addition.
        /// </summary>
        public void AddBehavior(ABehavior behavior, bool isDefault = false)
        {
            if (_behaviors.ContainsKey(behavior.Name))
            {
                return;
            }

            _behaviors.Add(behavior.Name, behavior);

            if (isDefault)
            {
                _defaultBehaviors.Add(behavior.Name);
                SortDefaultBehaviorsByPriority();
            }

            if (Application.isPlaying)
            {
                gameObject.SendMessage("BehaviorAdded", behavior, SendMessageOptions.DontRequireReceiver);
            }
        }

        public bool HasBehavior<T>()
        {
            return HasBehavior(typeof(T));
        }

        /// <summary>
        /// Type.ToString gives the namespace-qualified name, so this matches only behaviors whose
        /// Name is that full name.
        /// </summary>
        public bool HasBehavior(Type type)
        {
            return HasBehavior(type.ToString());
        }

        public bool HasBehavior(string behaviorName)
        {
            return _behaviors.ContainsKey(behaviorName);
        }

        public ABehavior GetBehavior<T>()
        {
            return GetBehavior(typeof(T));
        }

        /// <summary>
        /// A missing name yields a null entry plus a warning from GetBehavior, so the result has
        /// one item per requested name.
        /// </summary>
        public IEnumerable<ABehavior> GetBehaviors(List<string> behaviorNames)
        {
            var behaviors = new List<ABehavior>(behaviorNames.Count);
            foreach (var behaviorName in behaviorNames)
            {
                behaviors.Add(GetBehavior(behaviorName));
            }
            return behaviors;
        }

        public ABehavior GetBehavior(string behaviorName)
        {
            if (_behaviors.ContainsKey(behaviorName))
            {
                return _behaviors[behaviorName];
            }
            Debug.LogWarning(string
                .Format("Commanded „{0}“ behaviors doesn't contain the requested type:{1}", GetEntity().gameObject.name,
                    behaviorName));
            return null;
        }

        public ABehavior GetBehavior(Type type)
        {
            return GetBehavior(type.ToString());
        }
        
        private void Update()
        {
            // While stunned only an unfinished current task is ticked: nothing new starts, a
            // finished task is not cleared and cooldowns pause.
            if (_stunned)
            {
                if (IsProcessingTask() && !_currentTask.Finished)
                {
                    _currentTask.Update(Time.deltaTime);

                }
                return;
            }

            // Asynchronous update response on individual behaviors
            _suspendedTime += Time.deltaTime;
            // A suspended task asking for an encore is re-scheduled only when no next task is
            // pending. It preempts the running task only if its priority is strictly higher;
            // otherwise it waits until the current task finishes.
            if (_suspendedTask != null && _suspendedTask.EncoresActivation() && _nextTask == null)
            {
                if (IsProcessingTask() &&
                    _currentTask.Behavior.Priority < _suspendedTask.Behavior.Priority)
                {
                    InterruptProcessingTask();
                }
                SetNextTask(_suspendedTask);
                // If the entity is dead SetNextTask does nothing, so this also empties the
                // suspended slot.
                _suspendedTask = _nextTask; // recycle last slot for double encore so it does not get doubled
            }

            // Synchronized update response on behaviors
            if (!IsProcessingTask() && _fluentTask != null)
            {
                // The fluent slot is checked before the queue, so a fluent task starts ahead of
                // any next or queued task.
                _currentTask = _fluentTask;
                _fluentTask = null;
                _currentTask.Activate(this);
                QueueChanged();
            }

            if (!IsProcessingTask() && HasTasksInQueue())
            {
                NextTask();
                _currentTask.Activate(this);
                QueueChanged();
            }

            // A task activated above is ticked in the same frame. Once it reports Finished the
            // slot is cleared, and the next task starts on the following Update.
            if (IsProcessingTask())
            {
                if (!_currentTask.Finished)
                {
                    _currentTask.Update(Time.deltaTime);
                }
                else
                {
                    // Only tasks that ended with the Suspended reason are kept for an encore; this
                    // overwrites any earlier suspended task.
                    if (_currentTask.Behavior.DeactivationReason == DeactivationReason.Suspended)
                    {
                        _suspendedTask = _currentTask;
                    }
                    _currentTask = null;
                }
            }

            foreach (var behaviorKey in _behaviors)
            {
                if (behaviorKey.Value.HasCooldown())
                {
                    behaviorKey.Value.UpdateCooldown();
                }
            }
        }

        private void SortDefaultBehaviorsByPriority()
        {
            // Sorting ascending and then reversing yields descending priority, e.g. priorities 3,
            // 7, 5 become 7, 5, 3. Neighbors are then compared so that equal priorities are
            // reported as errors.
            _defaultBehaviors.Sort((keyA, keyB) => GetBehavior(keyA).Priority.CompareTo(GetBehavior(keyB).Priority));
            _defaultBehaviors.Reverse();
            for (var i = 0; i < _defaultBehaviors.Count; i++)
            {
                if (i + 1 < _defaultBehaviors.Count && GetBehavior(_defaultBehaviors[i]).Priority == GetBehavior(_defaultBehaviors[i+1]).Priority)
                {
                    Debug.LogErrorFormat("Found 2 default behaviors with the same priority: {0}, {1}", _defaultBehaviors[i], _defaultBehaviors[i+1]);
                }
            }
        }

        public List<string> GetDefaultBehaviors()
        {
            return _defaultBehaviors;
        }

        public BehaviorTask GetSuspendedTask()
        {
            return _suspendedTask;
        }

        public void SetSuspendedTask(BehaviorTask suspendedTask, float suspendedTime)
        {
            _suspendedTask = suspendedTask;
            _suspendedTime = suspendedTime;
        }
    }
}
