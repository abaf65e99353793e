/*
 * Builds a ComposedModifier from the trait lists and single traits set on the asset, and writes a
 * text description from the same traits. GetModifier goes through Create, which adds the traits
 * and then calls the base Attach. Attach gives the composed modifier this asset's alignment,
 * affecting, application, dispel, attack and type settings. Single traits that are null are
 * skipped; the lists are used as they stand.
 */
using System.Collections.Generic;
using Modifiers.Traits;
using UnityEngine;

namespace Modifiers.Config
{
    [CreateAssetMenu(menuName = "Modifier/V2/HeroModifierConfig")]
    public class HeroModifierConfig : ModifierConfig
    {
        public EffectModifierTrait EffectModifierTrait;
        public UnitModifierTrait UnitModifierTrait;
        public HeroModifierTrait HeroModifierTrait;
        public List<AttackModifierTrait> AttackModifierTraits = new List<AttackModifierTrait>();
        public List<DefenseModifierTrait> DefenseModifierTrait = new List<DefenseModifierTrait>();

        /// <summary>
        /// Traits go in a fixed order: every attack trait, every defense trait, then the hero, unit
        /// and effect traits if they are set. Attach runs once the traits are in place, and each
        /// call builds a new modifier.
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

            if (HeroModifierTrait != null)
            {
                c.Traits.Add(HeroModifierTrait);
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
            // Like Create, this skips a null UnitModifierTrait or HeroModifierTrait, and the
            // effect trait adds no text.
            var r = string.Empty;

            if (UnitModifierTrait != null) r += UnitModifierTrait.Description();
            if (HeroModifierTrait != null) r += HeroModifierTrait.Description();

            // The text has no separator: unit and hero text come first, then each attack trait and
            // each defense trait.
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
