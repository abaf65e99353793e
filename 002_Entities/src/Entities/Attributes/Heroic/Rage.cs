/*
 * Rage adds 0.6 damage per point and turns combat events into energy gains scaled by the modified
 * value. Hitting, killing and being hit each add a truncated amount. Initialization adds 100 max
 * energy and sets a fixed regeneration of -30 per minute, so energy drains when no events feed it.
 * Later changes to the stat adjust only the damage difference.
 */
namespace Entities.Attributes.Heroic
{
    using System;
    using Components;

    [Serializable]
    public class Rage : AbstractHeroicAttribute
    {
        private bool _inBattle;
        private float _inBattleTimer;
        private float _abolitionTime;

        public Rage(float value) : base(value)
        {
        }

        public override void AddAttributeValue(int change, Heroic heroic)
        {
            this.ApplyModifierPermanently(new AbsoluteRelativeFloat((float) change, 0f));
            AddDamage((float) change * DamagePerPoint(), heroic);
        }

        public override void AddModifier(AbsoluteRelativeFloat modifier, Heroic heroic)
        {
            float modifiedValue = this.GetModifiedValue();
            this.AddModifier(modifier);
            AddDamage((this.GetModifiedValue() - modifiedValue) * DamagePerPoint(), heroic);
        }

        	public override void OnHitTarget()
	{
		// With 30 rage this gives 30 × 5/30 = 5 energy per hit.
		this.Energized.ChangeEnergy(this.RegenerationPerAttack(), false);
	}
	public override void OnKillingTarget()
	{
		// With 30 rage this gives 30 × 0.25 = 7.5, truncated to 7 per kill.
		this.Energized.ChangeEnergy(this.RegenerationPerKill(), false);
	}
	public override void OnBeignHit()
	{
		// With 30 rage this gives 30 × 0.1 = 3 per hit taken; below 10 rage it truncates to 0.
		this.Energized.ChangeEnergy(this.RegenerationPerDefense(), false);
	}
	public int RegenerationPerAttack()
	{
		return (int)(this.GetModifiedValue() * AttakRegenPerPoint());
	}
	public int RegenerationPerKill()
	{
		return (int)(this.GetModifiedValue() * KillRegenPerPoint());
	}
	public int RegenerationPerDefense()
	{
		return (int)(this.GetModifiedValue() * DefenseRegenPerPoint());
	}
	public static float DamagePerPoint()
	{
		return 0.6f;
	}
	public static float DefenseRegenPerPoint()
	{
		return 0.5f / 5f;
	}
	public static float KillRegenPerPoint()
	{
		return 5f / 20f;
	}
	public static float AttakRegenPerPoint()
	{
		return 5f / 30f;
	}
        public override string GetDescription()
        {
            return string.Format("Each rage point grants: \n+{0} damage \nIncreased rage gain", DamagePerPoint());
        }

        public override string GetLabel()
        {
            return "Rage";
        }

        protected override void OnInitialize(Heroic heroic)
        {
            base.Energized.EnergyAttribute.ApplyModifierPermanently(new AbsoluteRelativeFloat(100f, 0f));
            // A new SingleAttribute replaces the rate, so modifiers on the previous one are
            // dropped; unlike Cunning, current energy is not filled here.
            base.Energized.ReplenishPerMinute = new SingleAttribute(-30f);
            AddDamage(this.GetModifiedValue() * DamagePerPoint(), heroic);
        }

        public override void RemoveModifier(AbsoluteRelativeFloat modifier, Heroic heroic)
        {
            float modifiedValue = this.GetModifiedValue();
            this.RemoveModifier(modifier);
            AddDamage((this.GetModifiedValue() - modifiedValue) * DamagePerPoint(), heroic);
        }
    }
}
