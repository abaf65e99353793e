/*
 * Asset that creates a ConsumeGoblinModifier with its serialized icon config and the base settings
 * copied by Attach; it adds no description text.
 */
using Configuration;
using UnityEngine;

namespace Modifiers
{
    [CreateAssetMenu(menuName = "Modifier/ConsumeGoblinModifierConfig")]
    public class ConsumeGoblinModifierConfig : ModifierConfig
    {
        [SerializeField]
        private IconConfig _iconConfig;

        public override Modifier GetModifier()
        {
            var m = new ConsumeGoblinModifier(_iconConfig);
            Attach(m);
            return m;
        }

        public override string GetDescription()
        {
            return string.Empty;
        }
    }
}
