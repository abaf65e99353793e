/*
 * Works like the hero config but has no hero trait. Create collects the attack and defense trait
 * lists, then an optional unit trait and effect trait, into a new ComposedModifier and copies the
 * base settings onto it with Attach. GetModifier returns that result, and GetDescription joins the
 * trait descriptions into one string.
 */
using System.Collections.Generic;
using Modifiers.Traits;
using UnityEngine;

namespace Modifiers.Config
{
    [CreateAssetMenu(menuName = "Modifier/V2/UnitModifierConfig")]
    public class UnitModifierConfig : ModifierConfig
    {
        public EffectModifierTrait EffectModifierTrait;
        public UnitModifierTrait UnitModifierTrait;
        public List<AttackModifierTrait> AttackModifierTraits = new List<AttackModifierTrait>();
        public List<DefenseModifierTrait> DefenseModifierTrait = new List<DefenseModifierTrait>();

        /// <summary>
        /// Each call builds a new ComposedModifier; traits go in as the attack list, the defense
        /// list, then the unit and effect traits, and Attach is called last.
        /// </summary>
        public ComposedModifier Create()
        {
            var c = new ComposedModifier();
            foreach (var trait in AttackModifierTraits)
            {
                c.Traits.Add(trait);
            }

            foreach (var trait in DefenseModifierTrait)
            {
                c.Traits.Add(trait);
            }

            if (UnitModifierTrait != null)
            {
                c.Traits.Add(UnitModifierTrait);
            }

            if (EffectModifierTrait != null)
            {
                c.Traits.Add(EffectModifierTrait);
            }

            Attach(c);

            return c;
        }

        public override Modifier GetModifier()
        {
            return Create();
        }

        public override string GetDescription()
        {
            // UnitModifierTrait is optional here, as in Create.
            var r = string.Empty;

            if (UnitModifierTrait != null)
            {
                r += UnitModifierTrait.Description();
            }

            // Attack text and then defense text follow the unit text with no separator. With no
            // traits set, the result is an empty string.
            foreach (var trait in AttackModifierTraits)
            {
                r += trait.Description();
            }

            foreach (var trait in DefenseModifierTrait)
            {
                r += trait.Description();
            }

            return r;
        }
    }
}
