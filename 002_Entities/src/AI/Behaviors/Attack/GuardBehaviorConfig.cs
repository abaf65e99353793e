/*
 * Config asset under Behaviors/Attack/Guard that creates GuardBehavior and lets shift-clicks
 * extend a running guard route instead of replacing it.
 */
using System;
using System.Collections.Generic;
using AI.Behaviors.Configs;
using JetBrains.Annotations;
using Abilities.Response;
using UnityEngine;
using Commanded = Entities.Components.Control.Commanded;

namespace AI.Behaviors.Attack
{
    [CreateAssetMenu(menuName = ("Behaviors/Attack/Guard"))]
    public class GuardBehaviorConfig : LabeledBehaviorConfig
    {
        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            return new Dictionary<string, Type>
            {
                {typeof(GuardBehavior).ToString(), typeof(GuardBehavior)}
            };
        }

        protected override void SetupBehavior(ABehavior behavior)
        {
        }
        
        /// <summary>
        /// If the commanded unit is processing a guard task and Left Shift is held, the clicked
        /// position is appended to that route and no new task is created; otherwise the base
        /// creates a task as usual. The shift state is read from Unity's Input at the moment this
        /// runs.
        /// </summary>
        protected override void CreateTask(ABehavior behavior, ParameterBag bag)
        {
            var task = behavior.GetCommanded().GetProcessingTask();
            var guardBehavior = task != null ? task.Behavior as GuardBehavior : null;
            if (guardBehavior != null && Input.GetKey(KeyCode.LeftShift))
            {
                guardBehavior.AddGuardPosition(bag.Position);
            }
            else
            {
                base.CreateTask(behavior, bag);
            }
        }
    }
}
