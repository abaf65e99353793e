using System.Collections.Generic;
using AI.Behaviors.Configs;
using UnityEngine;

namespace AI.Behaviors.Move
{
    [CreateAssetMenu(menuName = "Behaviors/Move")]
    public class MoveBehaviorConfig : LabeledBehaviorConfig
    {
        /// <summary>
        /// Maps the type name string to the move behavior type.
        /// </summary>
        public override Dictionary<string, System.Type> GetBehaviorTypes()
        {
            var behaviorMap = new Dictionary<string, System.Type>();
            behaviorMap.Add(typeof(MoveBehavior).ToString(), typeof(MoveBehavior));
            return behaviorMap;
        }

        /// <summary>
        /// Moving needs no extra setup.
        /// </summary>
        protected override void SetupBehavior(ABehavior behavior)
        {
        }
    }
}
