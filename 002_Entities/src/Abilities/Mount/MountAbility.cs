/*
 * A ScriptableObject configuration for a mount ability that needs no target input. It creates an
 * AMountBehavior keyed by the asset name and copies CooldownTime into each one. The button is
 * shown only when the owner's first behavior, cast to AMountedBehavior, reports CanUse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI;
using AI.Behaviors;
using AI.Behaviors.Configs;
using AI.Behaviors.Spells;
using UnityEngine;

namespace Abilities.Mount
{

    [CreateAssetMenu(menuName = "Ability/Mount")]
    public class MountAbility : LabeledBehaviorConfig
    {

		/// <summary>
		/// Copied into every AMountBehavior in SetupBehavior.
		/// </summary>
		public float CooldownTime;
        public override bool RequiresInput { get { return false; } }
        protected override void SetupBehavior(ABehavior behavior)
        {
			(behavior as AMountBehavior).CooldownTime = CooldownTime;
        }

        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            return new Dictionary<string, Type> { { name, typeof(AMountBehavior) } };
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
