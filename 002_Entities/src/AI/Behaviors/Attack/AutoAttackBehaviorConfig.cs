/*
 * Editor-creatable config asset under Behaviors/Attack/AutoAttack. It maps AutoAttackBehavior's
 * full type name to its type and does no extra setup on the created behavior.
 */
using System;
using System.Collections.Generic;
using AI.Behaviors.Configs;
using Entities.Components;
using JetBrains.Annotations;
using UnityEngine;

namespace AI.Behaviors.Attack
{
    [CreateAssetMenu(menuName = ("Behaviors/Attack/AutoAttack"))]
    public class AutoAttackBehaviorConfig : LabeledBehaviorConfig
    {
        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            return new Dictionary<string, Type>
            {
                {typeof(AutoAttackBehavior).ToString(), typeof(AutoAttackBehavior)}
            };
        }

        protected override void SetupBehavior(ABehavior behavior)
        {
        }
    }
}
