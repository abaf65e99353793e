/*
 * Editor-creatable config asset under Behaviors/Attack/StaticAttack. It maps
 * StaticAttackTargetBehavior's full type name to its type and does no extra setup on the created
 * behavior.
 */
using System;
using System.Collections.Generic;
using AI.Behaviors.Configs;
using Placeables;
using UnityEngine;

namespace AI.Behaviors.Attack
{
    [CreateAssetMenu(menuName = ("Behaviors/Attack/StaticAttack"))]
    public class StaticAttackTargetBehaviorConfig : LabeledBehaviorConfig
    {
        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            return new Dictionary<string, Type>
            {
                {typeof(StaticAttackTargetBehavior).ToString(), typeof(StaticAttackTargetBehavior)}
            };
        }

        protected override void SetupBehavior(ABehavior behavior)
        {
        }
    }
}
