/*
 * Stamina converts each whole point into 0.1 armor on the hero's entity and 2.5 health
 * regeneration per minute on its Healthy component. Initialization resets both base values and
 * applies the whole modified value. Later changes apply the whole-point difference through
 * ApplyStaminaChange.
 */
namespace Entities.Attributes.Heroic
{
    using System;
    using Components;
    using Components.Bars;

    [Serializable]
    public class Stamina : AbstractHeroicAttribute
    {
        public Stamina(float value) : base(value)
        {
        }

        public override void AddAttributeValue(int change, Heroic heroic)
        {
            this.ApplyModifierPermanently(new AbsoluteRelativeFloat(change, 0f));
            this.ApplyStaminaChange(change, heroic);
        }

        private void ApplyStaminaChange(int staminaChange, Heroic heroic)
        {
            // For example, a change of 4 adds 0.4 armor and 10 regeneration; negative changes
            // subtract.
            heroic.GetEntity().Armor.ApplyModifierPermanently(new AbsoluteRelativeFloat(staminaChange * ArmorPerUnit(), 0f));
            heroic.GetComponent<Healthy>().SelfhealPerMinute.ApplyModifierPermanently(new AbsoluteRelativeFloat(staminaChange * RegenerationPerUnit(), 0f));
        }

        public static float ArmorPerUnit()
        {
            return 0.1f;
        }

        public override void AddModifier(AbsoluteRelativeFloat modifier, Heroic heroic)
        {
            float modifiedValue = this.GetModifiedValue();
            this.AddModifier(modifier);
            // For example, going from 5.8 to 7.1 counts as 5 to 7, adding 0.2 armor and 5
            // regeneration.
            this.ApplyStaminaChange((int) this.GetModifiedValue() - (int) modifiedValue, heroic);
        }

        public override string GetDescription()
        {
            return string.Format("Each stamina point grants: \n+{0} armor \n+{1} health regeneration/minute", ArmorPerUnit(), RegenerationPerUnit());
        }

        public override string GetLabel()
        {
            return "Stamina";
        }

        protected override void OnInitialize(Heroic heroic)
        {
            // Reset zeroes only the base values; modifiers on armor and regeneration stay.
            heroic.GetEntity().Armor.Reset();
            heroic.GetComponent<Healthy>().SelfhealPerMinute.Reset();
            this.ApplyStaminaChange((int) this.GetModifiedValue(), heroic);
        }

        public override void RemoveModifier(AbsoluteRelativeFloat modifier, Heroic heroic)
        {
            float modifiedValue = this.GetModifiedValue();
            this.RemoveModifier(modifier);
            this.ApplyStaminaChange((int) this.GetModifiedValue() - (int) modifiedValue, heroic);
        }

        public static float RegenerationPerUnit()
        {
            return 2.5f;
        }
    }
}
