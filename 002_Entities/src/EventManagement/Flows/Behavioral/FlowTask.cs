/*
 * Pairs a behavior task with the receiver it is queued on; TaskFlowUnit later matches ended tasks
 * by Uid.
 */
using Abilities.Response;

namespace EventManagement.Flows.Behavioral
{
    public class FlowTask
    {
        public readonly BehaviorTask Task;
        public readonly ITasked<BehaviorTask> Tasked;

        public FlowTask(BehaviorTask task, ITasked<BehaviorTask> tasked)
        {
            Task = task;
            Tasked = tasked;
        }
    }
}
