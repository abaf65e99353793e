/*
 * Editor-creatable config asset under Behaviors/Attack/Shoot. It maps ShootBehavior's full type
 * name to its type and does no extra setup on the created behavior.
 */
using System;
using System.Collections.Generic;
using AI.Behaviors.Configs;
using JetBrains.Annotations;
using Placeables;
using UnityEngine;
using Base = Placeables.Base;

namespace AI.Behaviors.Attack
{
    [CreateAssetMenu(menuName = ("Behaviors/Attack/Shoot"))]
    public class ShootBehaviorConfig : LabeledBehaviorConfig
    {
        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            return new Dictionary<string, Type>
            {
                { typeof(ShootBehavior).ToString(), typeof(ShootBehavior) }
            };
        }

        protected override void SetupBehavior(ABehavior behavior)
        {
        }
    }
}
