using System.Collections.Generic;
using AI.Behaviors.Configs;
using UnityEngine;

namespace AI.Behaviors.Move
{
    [CreateAssetMenu(menuName = "Behaviors/Follow")]
    public class FollowBehaviorConfig : LabeledBehaviorConfig
    {
        /// <summary>
        /// Maps the type name string to the follow behavior type.
        /// </summary>
        public override Dictionary<string, System.Type> GetBehaviorTypes()
        {
            var behaviorMap = new Dictionary<string, System.Type>();
            behaviorMap.Add(typeof(FollowBehavior).ToString(), typeof(FollowBehavior));
            return behaviorMap;
        }

        /// <summary>
        /// Following needs no extra setup.
        /// </summary>
        protected override void SetupBehavior(ABehavior behavior)
        {
        }
    }
}
