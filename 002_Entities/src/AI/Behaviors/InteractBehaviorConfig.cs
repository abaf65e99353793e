/*
 * A Unity config asset, made from the Behaviors/Interact menu, whose behavior map holds only
 * InteractBehavior and whose setup step leaves the behavior as created.
 */
using System;
using System.Collections.Generic;
using AI.Behaviors.Configs;
using UnityEngine;

namespace AI.Behaviors
{
    [CreateAssetMenu(menuName = "Behaviors/Interact")]
    public class InteractBehaviorConfig : LabeledBehaviorConfig
    {
        public InteractBehaviorConfig()
        {
        }

        /// <summary>
        /// The key is the full type name of InteractBehavior.
        /// </summary>
        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            var nameToType = new Dictionary<string, Type>();
            // The key is Type.ToString(), the namespace-qualified name, so a lookup must use
            // exactly that string.
            nameToType.Add(typeof(InteractBehavior).ToString(), typeof(InteractBehavior));
            return nameToType;
        }

        protected override void SetupBehavior(ABehavior behavior)
        {
        }
    }
}
