/*
 * Asset config that maps the type name of AttackMoveBehavior to its type for GetBehaviorTypes
 * callers. SetupBehavior adds nothing, so the behavior keeps the values its constructor sets.
 */
using AI.Behaviors.Configs;
using System.Collections.Generic;
using UnityEngine;

namespace AI.Behaviors.Attack
{
    using AI.Behaviors.Configs;
    using System.Collections.Generic;
    using UnityEngine;

    [CreateAssetMenu(menuName = "Behaviors/Attack/AttackMove")]
    public class AttackMoveBehaviorConfig : LabeledBehaviorConfig
    {
        public override Dictionary<string, System.Type> GetBehaviorTypes()
        {
            var behaviorMap = new Dictionary<string, System.Type>();
            behaviorMap.Add(typeof(AttackMoveBehavior).ToString(), typeof(AttackMoveBehavior));
            return behaviorMap;
        }

        protected override void SetupBehavior(ABehavior behavior)
        {
            return;
        }
    }
}
