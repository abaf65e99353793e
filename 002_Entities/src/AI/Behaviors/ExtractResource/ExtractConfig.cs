/*
 * Labeled base for extraction configs whose created behaviors need no extra setup.
 */
using AI.Behaviors.Configs;
using Configuration;

namespace AI.Behaviors.ExtractResource {
    public abstract class ExtractConfig : LabeledBehaviorConfig {
        protected ExtractConfig() {}
        protected override void SetupBehavior(ABehavior behavior){}
    }
}
