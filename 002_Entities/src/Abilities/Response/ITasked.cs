/*
 * Task queue for tasks of type T, which must derive from Task<T>: queue, remove, clear and inspect
 * tasks, and interrupt the one being processed.
 */
using System.Collections.Generic;

namespace Abilities.Response
{
    public interface ITasked<T> where T : Task<T>
    {
        void InterruptProcessingTask();
        bool IsProcessingTask();
        T GetProcessingTask();
        IEnumerable<T> GetTasks();
        T GetTask();
        void QueueFluentTask(T task);
        void QueueTask(T task, bool clearCurrent);
        void QueueTaskPlayer(T task, bool clearCurrent);
        void RemoveTask(T task);
        void ClearTasks(bool clearCurrent = true);
        int GetTaskWeight();
    }
}
