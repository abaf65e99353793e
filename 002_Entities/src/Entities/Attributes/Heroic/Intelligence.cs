/*
 * Intelligence turns each whole point into 10 max energy (also granted as current energy), 2 more
 * energy regeneration per minute and 0.4 damage on every attack method. Initialization resets the
 * energy attribute and its regeneration rate, then applies the whole modified value. Later changes
 * apply only the whole-point difference, and all of these paths go through ApplyEnergyChange.
 */
namespace Entities.Attributes.Heroic
{
    using System;
    using Components;

    [Serializable]
    public class Intelligence : AbstractHeroicAttribute
    {
        private bool _inBattle;
        private float _inBattleTimer;
        private float _restoreTime;

        	public Intelligence(float value) : base(value)
        {
        }
        
        public override void AddAttributeValue(int change, Heroic heroic)
        {
            this.ApplyModifierPermanently(new AbsoluteRelativeFloat(change, 0f));
            this.ApplyEnergyChange(change, heroic);
        }

        private void ApplyEnergyChange(int change, Heroic heroic)
        {
            // For example, a change of 3 adds 30 max and current energy, 6 regeneration and 1.2
            // damage; a negative change subtracts the same amounts.
            int change2 = change * EnergyPerPoint();
            base.Energized.EnergyAttribute.ApplyModifierPermanently(new AbsoluteRelativeFloat((float) change2, 0f));
            base.Energized.ChangeEnergy(change2, false);
            base.Energized.ReplenishPerMinute.ApplyModifierPermanently(new AbsoluteRelativeFloat((float) (change * RegenPerPoint()), 0f));
            AddDamage(change * DamagePerPoint(), heroic);
        }

        public override void AddModifier(AbsoluteRelativeFloat modifier, Heroic heroic)
        {
            float modifiedValue = this.GetModifiedValue();
            this.AddModifier(modifier);
            // Whole points before and after are compared, as at initialization.
            this.ApplyEnergyChange((int) this.GetModifiedValue() - (int) modifiedValue, heroic);
        }

        public override string GetDescription()
        {
            return string.Format("Each intelligence point grants: \n+{0} damage \n+{1} mana \nIncreased mana regeneration", DamagePerPoint(), EnergyPerPoint());
        }

        public override string GetLabel()
        {
            return "Intelligence";
        }

        protected override void OnInitialize(Heroic heroic)
        {
            // Resetting first keeps repeated initialization from stacking bonuses on the energy
            // base max and regeneration base; their modifier lists are left in place.
            base.Energized.EnergyAttribute.Reset();
            base.Energized.ReplenishPerMinute.Reset();
            this.ApplyEnergyChange((int) this.GetModifiedValue(), heroic);
        }

        public override void RemoveModifier(AbsoluteRelativeFloat modifier, Heroic heroic)
        {
            float modifiedValue = this.GetModifiedValue();
            this.RemoveModifier(modifier);
            this.ApplyEnergyChange((int) this.GetModifiedValue() - (int) modifiedValue, heroic);
        }

        	
	public static int EnergyPerPoint()
	{
		return 10;
	}
	public static float RegenPerPoint()
	{
		return 2f;
	}
	public static float DamagePerPoint()
	{
		return 0.4f;
	}
    }
}
