using System;
using System.Collections.Generic;
using UnityEngine;

namespace AI.Behaviors.ExtractResource {
    [CreateAssetMenu(menuName = "Behaviors/ExtractWood")]
    public class ExtractWoodConfig : ExtractConfig {
        public ExtractWoodConfig() { }

        /// <summary>
        /// Registers the wood behavior, keyed by its full type name.
        /// </summary>
        public override Dictionary<string, Type> GetBehaviorTypes() {
            Dictionary<string, Type> types = new Dictionary<string, Type>();
            types.Add(typeof(ExtractWoodBehavior).ToString(), typeof(ExtractWoodBehavior));
            return types;
        }
    }
}
