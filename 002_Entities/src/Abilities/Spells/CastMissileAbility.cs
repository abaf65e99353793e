/*
 * A cast ability whose behavior is an ACastMissileBehavior; it keeps all of CastAbility's setup
 * and level data and adds the serialized missile config.
 */
using AI.Behaviors;
using AI.Behaviors.Spells;
using Configuration;
using System;
using System.Collections.Generic;
using UnityEngine;
using Entities.Components.Attack.Configs;


namespace Abilities.Spells
{
    [CreateAssetMenu(menuName = "Ability/CastMissile")]
    public class CastMissileAbility : CastAbility
    {
        [SerializeField]
        protected MissileConfig _missileConfig;

        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            Dictionary<string, Type> result = new Dictionary<string, Type>();
            result.Add(name, typeof(ACastMissileBehavior));
            return result;
        }

        /// <summary>
        /// The base setup runs first, so the missile config is set on top of the shared cast
        /// fields.
        /// </summary>
        protected override void SetupBehavior(ABehavior behavior)
        {
            base.SetupBehavior(behavior);
            ((ACastMissileBehavior)behavior).MissileConfig = _missileConfig;
        }
    }
}
