/*
 * Adds flat and relative changes to the six heroic attributes of an entity's Heroic component and
 * takes them away again. ApplyModifier and RemovedModifier do nothing on entities without that
 * component. Both call a matching pair of helpers for each attribute, so apply and removal skip
 * the same attributes as long as the trait and the base values are unchanged. Description lists
 * each non-zero part as tooltip text.
 */
using System;
using UnityEngine;
using Entities;
using Entities.Attributes;
using Entities.Attributes.Heroic;
using Entities.Components;
using Entities.Components.Attack;

namespace Modifiers.Traits
{
    [System.Serializable]
    public class HeroModifierTrait : ModifierTrait
    {
        public AbsoluteRelativeFloat Constitution;
        public AbsoluteRelativeFloat Dexterity;
        public AbsoluteRelativeFloat Stamina;
        public AbsoluteRelativeFloat Rage;
        public AbsoluteRelativeFloat Cunning;
        public AbsoluteRelativeFloat Intelligence;

        public HeroModifierTrait() : base()
        {
        }

        public override void ApplyModifier(Modifiable modifiable)
        {
            var heroic = modifiable.GetComponent<Heroic>();
            if (heroic == null) return;

            _addAttributeModifier(heroic, this.Constitution, heroic.Constitution);
            _addAttributeModifier(heroic, this.Dexterity, heroic.Dexterity);
            _addAttributeModifier(heroic, this.Stamina, heroic.Stamina);
            _addAttributeModifier(heroic, this.Rage, heroic.Rage);
            _addAttributeModifier(heroic, this.Cunning, heroic.Cunning);
            _addAttributeModifier(heroic, this.Intelligence, heroic.Intelligence);
        }

        /// <summary>
        /// Removal has to run on the same entity with the same field values as apply, because it
        /// recomputes the checks instead of recording which attributes were changed.
        /// </summary>
        public override void RemovedModifier(Modifiable modifiable)
        {
            var heroic = modifiable.GetComponent<Heroic>();
            if (heroic == null) return;

            _removeAttributeModifier(heroic, this.Constitution, heroic.Constitution);
            _removeAttributeModifier(heroic, this.Dexterity, heroic.Dexterity);
            _removeAttributeModifier(heroic, this.Stamina, heroic.Stamina);
            _removeAttributeModifier(heroic, this.Rage, heroic.Rage);
            _removeAttributeModifier(heroic, this.Cunning, heroic.Cunning);
            _removeAttributeModifier(heroic, this.Intelligence, heroic.Intelligence);
        }

        public override void ModifyAttack(AttackData attackData)
        {
        }

        public override void ModifyDefense(AttackData attackData)
        {
        }

        public override void ModifyHp(HPChange change)
        {
        }

        public override void EntityKill(Entity entity)
        {
        }

        public override void Update()
        {
        }

        /// <summary>
        /// An attribute is changed only when this trait's value is non-zero and the attribute's
        /// unmodified value is not zero, so an entity whose base attribute is 0 never receives the
        /// modifier. The Heroic component is passed along with the modifier.
        /// </summary>
        private void _addAttributeModifier(Heroic heroic, AbsoluteRelativeFloat modifier,
            AbstractHeroicAttribute heroicAttribute)
        {
            if (modifier.IsNonZero && Mathf.Abs(heroicAttribute.GetUnmodifiedValue()) > 0)
            {
                heroicAttribute.AddModifier(modifier, heroic);
            }
        }

        /// <summary>
        /// Uses the same two checks as _addAttributeModifier, so an attribute's modifier is removed
        /// only while its base value is still non-zero, as it was at apply time.
        /// </summary>
        private void _removeAttributeModifier(Heroic heroic, AbsoluteRelativeFloat modifier,
            AbstractHeroicAttribute heroicAttribute)
        {
            if (modifier.IsNonZero && Mathf.Abs(heroicAttribute.GetUnmodifiedValue()) > 0)
            {
                heroicAttribute.RemoveModifier(modifier, heroic);
            }
        }

        public override string Description()
        {
            // Absolute parts print as plain numbers and relative parts in P0 percent format, so a
            // Relative of 0.1 prints as 10% followed by the attribute name. Each line ends in a
            // newline, and none are trimmed.
            string description = base.Description();
            if (Mathf.Abs(this.Constitution.Absolute) > 0)
                description += $"{this.Constitution.Absolute} constitution\n";
            if (Mathf.Abs(this.Constitution.Relative) > 0)
                description += $"{this.Constitution.Relative:P0} constitution\n";

            if (Mathf.Abs(this.Stamina.Absolute) > 0)
                description += $"{this.Stamina.Absolute} stamina\n";
            if (Mathf.Abs(this.Stamina.Relative) > 0)
                description += $"{this.Stamina.Relative:P0} stamina\n";

            if (Mathf.Abs(this.Dexterity.Absolute) > 0)
                description += $"{this.Dexterity.Absolute} dexterity\n";
            if (Mathf.Abs(this.Dexterity.Relative) > 0)
                description += $"{this.Dexterity.Relative:P0} dexterity\n";

            if (Mathf.Abs(this.Rage.Absolute) > 0)
                description += $"{this.Rage.Absolute} rage\n";
            if (Mathf.Abs(this.Rage.Relative) > 0)
                description += $"{this.Rage.Relative:P0} rage\n";

            if (Mathf.Abs(this.Cunning.Absolute) > 0)
                description += $"{this.Cunning.Absolute} cunning\n";
            if (Mathf.Abs(this.Cunning.Relative) > 0)
                description += $"{this.Cunning.Relative:P0} cunning\n";
            
            if (Mathf.Abs(this.Intelligence.Absolute) > 0)
                description += $"{this.Intelligence.Absolute} intelligence\n";
            if (Mathf.Abs(this.Intelligence.Relative) > 0)
                description += $"{this.Intelligence.Relative:P0} intelligence\n";
            return description;
        }
    }
}
