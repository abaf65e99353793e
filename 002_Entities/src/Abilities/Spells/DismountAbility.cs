/*
 * A ScriptableObject configuration for a dismount ability that needs no target input and creates
 * an ADismountBehavior keyed by the asset name. Visibility depends on the owner's first behavior,
 * cast to AMountedBehavior, reporting CanUse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI;
using AI.Behaviors;
using AI.Behaviors.Configs;
using AI.Behaviors.Spells;
using UnityEngine;

namespace Abilities.Spells
{

    [CreateAssetMenu(menuName = "Ability/Dismount")]
    public class DismountAbility : LabeledBehaviorConfig
    {
        public override bool RequiresInput { get { return false; } }
        /// <summary>
        /// The behavior has no configurable fields, so nothing is copied into it.
        /// </summary>
        protected override void SetupBehavior(ABehavior behavior)
        {
        }

        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            return new Dictionary<string, Type> { { name, typeof(ADismountBehavior) } };
        }

        public override bool CanShow(AbilityMeta meta)
        {
            if(meta.Owner != null)
            {
               // First throws on an empty sequence, and the direct cast throws if the first
               // behavior is not an AMountedBehavior.
               return ((AMountedBehavior)GetBehaviors(meta.Owner).First()).CanUse();
            }
            return false;
        }
    }

}
