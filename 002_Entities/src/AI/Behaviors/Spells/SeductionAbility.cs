/*
 * A cast ability asset whose behavior map holds a single entry: SeductionBehavior, keyed by its
 * namespace-qualified type name instead of the asset name.
 */
using Abilities.Spells;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AI.Behaviors.Spells
{
    [CreateAssetMenu(menuName = "Behaviors/Spell/Seduction")]
    public class SeductionAbility : CastAbility
    {
        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            var result = new Dictionary<string, Type>();
            result.Add(typeof(SeductionBehavior).ToString(), typeof(SeductionBehavior));
            return result;
        }
    }
}
