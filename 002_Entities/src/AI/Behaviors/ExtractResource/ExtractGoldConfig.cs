/*
 * Asset config for gold extraction that registers ExtractGoldBehavior under its full type name,
 * which becomes the behavior's key and name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AI.Behaviors.ExtractResource {
    [CreateAssetMenu(menuName = "Behaviors/ExtractGold")]
    public class ExtractGoldConfig : ExtractConfig {
        public ExtractGoldConfig() { }
        public override Dictionary<string, Type> GetBehaviorTypes() {
            Dictionary<string, Type> types = new Dictionary<string, Type>();
            types.Add(typeof(ExtractGoldBehavior).ToString(), typeof(ExtractGoldBehavior));
            return types;
        }
    }
}
