/*
 * Plays a configured effect at a placeholder's position, taking the effect from the shared
 * EffectPool.
 */
using Effects;
using UnityEngine;

namespace EventManagement.Flows
{
    [System.Serializable]
    public class PlayEffectFlowUnit : FlowUnit
    {
        [SerializeField]
        private FlowPlaceholder _placeholder;
        
        [SerializeField]
        private EffectConfig _effectConfig;
        
        protected override void OnExecute()
        {
            // The pool is passed the config, the placeholder's world position and false. A null
            // result is skipped, and the unit still finishes.
            Effect effect = EffectPool.Default.GetEffect(_effectConfig, _placeholder.transform.position, false);

            if (effect != null)
            {
                effect.Play();
            }

            Started();
            Ended();
        }

        public override void Cleanup()
        {
        }

        public override bool IsDone()
        {
            return State == FlowUnitState.Done;
        }

        public override bool IsValid()
        {
            // Both the placeholder and the config are required.
            return _placeholder != null && _effectConfig != null;
        }
    }
}
