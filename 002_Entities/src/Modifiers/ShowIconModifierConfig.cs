/*
 * Asset that creates a ShowIconModifier with its serialized icon config, copies the base settings
 * onto it with Attach, and returns an empty description.
 */
using Configuration;
using UnityEngine;

namespace Modifiers
{
    [CreateAssetMenu(menuName = "Modifier/ShowIconModifierConfig")]
    public class ShowIconModifierConfig : ModifierConfig
    {
        [SerializeField]
        private IconConfig _iconConfig;

        public override Modifier GetModifier()
        {
            var m = new ShowIconModifier(_iconConfig);
            Attach(m);
            return m;
        }

        public override string GetDescription()
        {
            return string.Empty;
        }
    }
}
