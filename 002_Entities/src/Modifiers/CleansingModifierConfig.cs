/*
 * Asset that creates a CleansingModifier carrying its effect config, then lets the base Attach
 * finish setup. It adds no tooltip text.
 */
using Effects;
using UnityEngine;

namespace Modifiers
{
    [CreateAssetMenu(menuName="Modifier/CleansingModifierConfig")]
    public class CleansingModifierConfig : ModifierConfig
    {
        [SerializeField]
        private EffectConfig _effectConfig;
        
        public override Modifier GetModifier()
        {
            var modifier = new CleansingModifier { EffectConfig = _effectConfig };
            Attach(modifier);
            return modifier;
        }
        
        public override string GetDescription()
        {
            return string.Empty;
        }
    }
}
