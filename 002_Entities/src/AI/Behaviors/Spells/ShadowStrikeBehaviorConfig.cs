/*
 * Asset that creates ShadowStrikeBehavior instances and gives them the configured disappear effect
 * after base setup. The behavior type is keyed by the type's full name, while the shockwave and
 * void lightning configs key by asset name.
 */
using System;
using System.Collections.Generic;
using Abilities.Spells;
using Effects;
using UnityEngine;

namespace AI.Behaviors.Spells
{
    [CreateAssetMenu(menuName = "Behaviors/Spell/Shadow Strike")]
    public class ShadowStrikeBehaviorConfig : CastAbility
    {
        [SerializeField] private EffectConfig _disappearEffect;

        protected override void SetupBehavior(ABehavior behavior)
        {
            base.SetupBehavior(behavior);
            ((ShadowStrikeBehavior) behavior).DisappearEffect = _disappearEffect;
        }


        public override Dictionary<string, Type> GetBehaviorTypes()
        {
            var types = new Dictionary<string, Type>
            {
                {typeof(ShadowStrikeBehavior).ToString(), typeof(ShadowStrikeBehavior)}
            };

            return types;
        }
    }
}
