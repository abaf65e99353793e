/*
 * Two task types run work for an owner through the Task<T> lifecycle. BehaviorTask wraps an AI
 * behavior: activation registers a deactivate callback, applies the parameter bag and starts the
 * behavior. Its updates forward to the behavior, and the behavior's exit finishes the task.
 * ProductionTask is a timer that adds up update time and finishes once the product's BuildTime is
 * reached, reporting to the ITasked that activated it.
 */
using System;
using AI;
using AI.Behaviors;
using AI.Control;
using Configuration.Product;

namespace Abilities.Response
{
    public class BehaviorTask : Task<BehaviorTask>
    {
        public readonly ABehavior Behavior;
        public readonly ParameterBag ParameterBag;

        public BehaviorTask(ABehavior behavior , ParameterBag parameterBag)
        {
            // A null behavior is logged and breaks into the debugger, but construction still
            // continues and stores it.
            if (behavior == null)
            {
                UnityEngine.Debug.LogError("I didnt get behavior!");
                UnityEngine.Debug.DebugBreak();
            }

            Behavior = behavior;
            ParameterBag = parameterBag;
        }

        /// <summary>
        /// Takes an existing uid so a rebuilt task keeps its identity.
        /// </summary>
        public BehaviorTask(string uid, ABehavior behavior, ParameterBag parameterBag)
            : base(uid)
        {
            if (behavior == null)
            {
                UnityEngine.Debug.LogError("I didnt get behavior!");
                UnityEngine.Debug.DebugBreak();
            }
            Behavior = behavior;
            ParameterBag = parameterBag;
        }

        protected override void OnActivate(ITasked<BehaviorTask> tasked)
        {
            Behavior.AddDeactivateDelegate(BehaviorExit);
            // Parameters are applied before Start so the behavior starts with this task's bag.
            Behavior.SetParameters(ParameterBag);            
            Behavior.Start();
        }

        protected override void OnUpdate(float deltaTime)
        {
            Behavior.Update();
        }

        protected override void OnDismiss()
        {
            Behavior.Dismiss(ParameterBag);
        }

        /// <summary>
        /// A new task takes over only if it is also a BehaviorTask whose behavior has the same
        /// name, and the running behavior accepts the new behavior and bag. Evaluation stops at the
        /// first failed check.
        /// </summary>
        public bool Hijack(Task<BehaviorTask> task)
        {
            var newTask = task as BehaviorTask;
            return newTask != null && 
                Behavior.GetName() == newTask.Behavior.GetName() && 
                Behavior.Hijack(newTask.Behavior, newTask.ParameterBag);
        }

        public bool Interruptable()
        {
            return Behavior.CanBeInterrupted();
        }

        public bool EncoresActivation()
        {
            return Behavior.EncoresActivation();
        }

        public bool CanSuspend()
        {
            return Behavior.CanSuspend();
        }

        /// <summary>
        /// Unregisters itself so later deactivations no longer reach this task, then finishes with
        /// the workflow's commanded object as the ITasked.
        /// </summary>
        private void BehaviorExit(Workflow workflow, DeactivationReason reason)
        {
            workflow.RemoveDeactivateDelegate(BehaviorExit);
            Finish(workflow.GetCommanded());
        }
    }

    public class ProductionTask : Task<ProductionTask>
    {
        public readonly Product Product;
        /// <summary>
        /// Elapsed build time, summed from update deltas.
        /// </summary>
        private float _time;
        /// <summary>
        /// Set by OnActivate; Finish reports to it, so the task must be activated before updates
        /// can complete it.
        /// </summary>
        private ITasked<ProductionTask> _production;

        public ProductionTask(Product product)
        {
            Product = product;
        }

        /// <summary>
        /// Restores a partly built task, with progress as a fraction of BuildTime, e.g. BuildTime
        /// 20 and progress 0.25 start _time at 5, leaving 15 to run.
        /// </summary>
        public ProductionTask(string uid, Product product, float progress)
            : base(uid)
        {
            Product = product;
            _time = product.BuildTime * progress;
        }

        public float Progress
        {
          // Clamped because the last update can overshoot, e.g. 21 elapsed of 20 reads 1 rather
          // than 1.05.
          get { return Math.Min(1f, _time / Product.BuildTime); }
        }

        protected override void OnActivate(ITasked<ProductionTask> tasked)
        {
            _production = tasked;
        }

        protected override void OnUpdate(float timeDelta)
        {
            _time += timeDelta;
            // Finish sets Finished, after which the base Update stops calling OnUpdate, so time
            // stops growing.
            if (_time >= Product.BuildTime)
            {
                Finish(_production);
            }
        }

        protected override void OnDismiss()
        {
        }
    }
}
