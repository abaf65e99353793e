/*
 * Cunning adds damage per point and drives focus regeneration, which switches between an
 * out-of-battle rate and a lower in-battle rate. Being hit or hitting a target enters battle or
 * restarts the battle timer. While the hero is alive, OnUpdate ends the battle after more than 3
 * seconds without those events, which restores the out-of-battle rate. A kill refunds 10 energy,
 * and initialization adds 100 max energy, fills 100 of it and sets the out-of-battle rate.
 */
namespace Entities.Attributes.Heroic
{
    using System;
    using Components;
    using UnityEngine;

    [Serializable]
    public class Cunning : AbstractHeroicAttribute
    {
        /// <summary>
        /// Together with _inBattleTimer this forms a small state machine; the timer counts seconds
        /// since the last hit event while in battle.
        /// </summary>
        private bool _inBattle;
        private float _inBattleTimer;
        private float _restoreTime;

        public Cunning(float value) : base(value)
        {
        }

        public void DisengageBattle()
        {
            this._inBattle = false;
            this._inBattleTimer = 0f;
            // A new SingleAttribute replaces the rate, dropping any modifiers on the previous one;
            // for example, 10 cunning gives 30 per minute out of battle.
            this.Energized.ReplenishPerMinute = new SingleAttribute(this.RegenOutBattle());
        }

        public void EngageBattle()
        {
            if (this._inBattle)
            {
                // Already in battle: only the timer restarts and the current rate is kept.
                this._inBattleTimer = 0f;
            }
            else
            {
                this._inBattle = true;
                // For example, 10 cunning gives 15 per minute in battle.
                this.Energized.ReplenishPerMinute = new SingleAttribute(this.RegenInBattle());
            }
        }

        public override void AddAttributeValue(int change, Heroic heroic)
        {
            this.ApplyModifierPermanently(new AbsoluteRelativeFloat((float) change, 0f));
            AddDamage(change * DamagePerPoint(), heroic);
            // Rebuilds the replenish rate from the new value and also leaves battle.
            this.DisengageBattle();
        }

        public override void AddModifier(AbsoluteRelativeFloat modifier, Heroic heroic)
        {
            float modifiedValue = this.GetModifiedValue();
            this.AddModifier(modifier);
            // The float difference is applied directly, so going from 10 to 12 adds 1 damage.
            AddDamage((this.GetModifiedValue() - modifiedValue) * DamagePerPoint(), heroic);
        }

        	        public override void OnBeignHit()
        {
            this.EngageBattle();
        }

        	        public override void OnHitTarget()
        	{
        		this.EngageBattle();
        	}

        	        public override void OnKillingTarget()
        	{
        		base.Energized.EnergyAttribute.ChangeValue(10, false);
        	}

        public override void OnUpdate(Heroic heroic)
        {
            if (heroic.GetEntity().IsAlive && this._inBattle)
            {
                // Time.deltaTime accumulates scaled frame time, so the 3-second window follows
                // game time.
                this._inBattleTimer += Time.deltaTime;
                if (this._inBattleTimer > 3f)
                {
                    this.DisengageBattle();
                }
            }
        }

        private float RegenInBattle()
        {
            return (this.GetModifiedValue() * RegenInBattlePerUnit());
        }

        public static float RegenInBattlePerUnit()
        {
            return 1.5f;
        }

        private float RegenOutBattle()
        {
            return (this.GetModifiedValue() * RegenOutBattlePerUnit());
        }

        public static float RegenOutBattlePerUnit()
        {
            return 3f;
        }

        public override string GetDescription()
        {
            return string.Format("Each cunning point grants: \n+{0} damage \nIncreased focus regeneration\n", DamagePerPoint());
        }

        public override string GetLabel()
        {
            return "Cunning";
        }

        protected override void OnInitialize(Heroic heroic)
        {
            base.Energized.EnergyAttribute.ApplyModifierPermanently(new AbsoluteRelativeFloat(100f, 0f));
            base.Energized.EnergyAttribute.ChangeValue(100, false);
            base.Energized.ReplenishPerMinute = new SingleAttribute(this.RegenOutBattle());
            // The damage bonus uses the hero's Cunning base value without modifiers, while the
            // regeneration rate uses the modified value.
            AddDamage(heroic.Cunning.GetUnmodifiedValue() * DamagePerPoint(), heroic);
        }

        public override void RemoveModifier(AbsoluteRelativeFloat modifier, Heroic heroic)
        {
            float modifiedValue = this.GetModifiedValue();
            this.RemoveModifier(modifier);
            AddDamage((this.GetModifiedValue() - modifiedValue) * DamagePerPoint(), heroic);
        }

	public static float DamagePerPoint()
	{
		return 0.5f;
	}
    }
}
