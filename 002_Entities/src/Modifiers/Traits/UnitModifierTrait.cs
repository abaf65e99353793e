/*
 * Changes a unit's armour, health, mana, regeneration, sight, speed and stun state while the
 * modifier lasts, and drips health and energy each frame. ApplyModifier looks up the unit's
 * components and stores them on the trait, and RemovedModifier and Update use those stored
 * references. An instance therefore serves one modifiable and must be applied before either of
 * them runs. Most lasting changes are attribute modifiers added on apply and removed on removal,
 * while the OnApply and OnRemove values are one-off hitpoint or energy changes.
 */
using System;
using Entities;
using Entities.Attributes;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Units;
using Fow;
using UnityEngine;

namespace Modifiers.Traits
{
    [System.Serializable]
    public class UnitModifierTrait : ModifierTrait
    {
        public AbsoluteRelativeFloat Armor;
        public AbsoluteRelativeFloat Health;
        public AbsoluteRelativeFloat HealthOnApply;
        public AbsoluteRelativeFloat HealthOnRemove;
        public AbsoluteRelativeFloat NaturalHealthRegenPerMinute;
        public AbsoluteRelativeFloat Mana;
        public AbsoluteRelativeFloat ManaOnApply;
        public AbsoluteRelativeFloat ManaOnRemove;
        public AbsoluteRelativeFloat NaturalManaRegenPerMinute;
        public AbsoluteRelativeFloat Sight;
        public AbsoluteRelativeFloat MovementSpeed;
        public float HealthPerSecond;
        public float EnergyPerSecond;

        /// <summary>
        /// Time gathered since the last whole point was granted. Update resets it to 0 whenever it
        /// grants a point or more.
        /// </summary>
        private float _currentHealthTime;
        private float _currentEnergyTime;
        /// <summary>
        /// Fraction left over after flooring the accumulated change. It is carried into the next
        /// grant so partial points are not lost.
        /// </summary>
        private float _healthChangeReminder;
        private float _energyChangeReminder;

        private Unit _unit;
        private Entities.Components.Bars.Healthy _healthy;
        private Entities.Components.Bars.Magical _magical;
        private FogOfWarUnit _fow;
        private Movable _movable;

        public bool Stun;

        public UnitModifierTrait() : base()
        {
        }

        public override void ApplyModifier(Modifiable modifiable)
        {
            // Armor, Stun and MovementSpeed use _unit and _movable without a null check. The
            // health and mana steps are skipped when their bars are missing.
            _unit = modifiable.GetComponent<Unit>();
            _healthy = modifiable.GetComponent<Entities.Components.Bars.Healthy>();
            _magical = modifiable.GetComponent<Entities.Components.Bars.Magical>();
            _fow = modifiable.GetComponent<FogOfWarUnit>();
            _movable = modifiable.GetComponent<Movable>();

            if (this.Stun)
            {
                _unit.GetComponent<Entities.Components.Control.Commanded>().Stun();
            }

            if (this.Armor.IsNonZero)
            {
                _unit.Armor.AddModifier(this.Armor);
            }

            if (_healthy != null)
            {
                if (this.Health.IsNonZero)
                {
                    _healthy.HealthAttribute.AddModifier(this.Health);
                    // The current hitpoints rise by the amount the maximum grows, computed from
                    // the unmodified maximum: a 200 maximum with Relative 0.1 and Absolute 5 gives
                    // 25 HP. Removing the trait takes the modifier off but does not take these
                    // hitpoints back.
                    float buffValue = _healthy.HealthAttribute.GetUnmodifiedMax() * this.Health.Relative +
                                      this.Health.Absolute;
                    _healthy.ChangeHitpoints(Mathf.RoundToInt(buffValue), false);
                }

                if (this.HealthOnApply.IsNonZero)
                {
                    // MaxHitpoints is read after the Health step, so any change that step made to
                    // it counts here. Example: Absolute 10 and Relative 0.05 with a 300 maximum
                    // give 25 HP.
                    _healthy.ChangeHitpoints(
                        Mathf.RoundToInt(this.HealthOnApply.Absolute + _healthy.MaxHitpoints * this.HealthOnApply.Relative),
                        false);
                }

                if (this.NaturalHealthRegenPerMinute.IsNonZero)
                {
                    _healthy.SelfhealPerMinute.AddModifier(this.NaturalHealthRegenPerMinute);
                }
            }

            if (_magical != null)
            {
                if (this.Mana.IsNonZero)
                {
                    // Unlike Health, a Mana modifier only adds the attribute modifier and grants
                    // no energy.
                    _magical.EnergyAttribute.AddModifier(this.Mana);
                }

                if (this.ManaOnApply.IsNonZero)
                {
                    _magical.ChangeEnergy(
                        Mathf.RoundToInt(this.ManaOnApply.Absolute + _magical.MaxEnergy * this.ManaOnApply.Relative),
                        false);
                }

                if (this.NaturalManaRegenPerMinute.IsNonZero)
                {
                    modifiable.GetComponent<Entities.Components.Bars.Magical>().ReplenishPerMinute
                        .AddModifier(this.NaturalManaRegenPerMinute);
                }
            }

            if (this.Sight.IsNonZero)
            {
                // Sight and mana regen fetch their components again here, while RemovedModifier
                // uses the cached _fow and _magical.
                modifiable.GetComponent<FogOfWarUnit>().Sight.AddModifier(this.Sight);
            }

            if (this.MovementSpeed.IsNonZero)
            {
                _movable.SpeedAttribute.AddModifier(this.MovementSpeed);
            }
        }

        public override void RemovedModifier(Modifiable modifiable)
        {
            if (this.Armor.IsNonZero)
            {
                _unit.Armor.RemoveModifier(this.Armor);
            }

            if (this.Stun)
            {
                // UnStun is called only when the modifiable reports no active stun modifiers, so
                // another stun still in effect keeps the unit stunned.
                if (!modifiable.HasActiveStunModifiers())
                {
                    _unit.GetComponent<Entities.Components.Control.Commanded>().UnStun();
                }
            }

            if (_healthy != null)
            {
                if (this.Health.IsNonZero)
                {
                    _healthy.HealthAttribute.RemoveModifier(this.Health);
                }

                if (this.HealthOnRemove.IsNonZero)
                {
                    // HealthOnRemove is a one-off change like HealthOnApply, and a negative value
                    // takes hitpoints away on removal.
                    _healthy.ChangeHitpoints(Mathf.RoundToInt(this.HealthOnRemove.Absolute + _healthy.MaxHitpoints *
                        this.HealthOnRemove.Relative), false);
                }

                if (NaturalHealthRegenPerMinute.IsNonZero)
                    _healthy.SelfhealPerMinute.RemoveModifier(NaturalHealthRegenPerMinute);
            }

            if (_magical != null)
            {
                if (this.Mana.IsNonZero &&
                    _unit.GetComponent<Entities.Components.Bars.Magical>() != null)
                {
                    _magical.EnergyAttribute.RemoveModifier(this.Mana);
                }

                if (this.ManaOnRemove.IsNonZero)
                {
                    _magical.ChangeEnergy(Mathf.RoundToInt(this.ManaOnRemove.Absolute + _magical.MaxEnergy *
                        this.ManaOnRemove.Relative), false);
                }

                if (this.NaturalManaRegenPerMinute.IsNonZero)
                {
                    _magical.ReplenishPerMinute.RemoveModifier(this.NaturalManaRegenPerMinute);
                }
            }

            if (this.Sight.IsNonZero)
            {
                _fow.Sight.RemoveModifier(this.Sight);
            }

            if (this.MovementSpeed.IsNonZero)
            {
                _movable.SpeedAttribute.RemoveModifier(this.MovementSpeed);
            }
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
            // Returns until ApplyModifier has found a Unit, so the drip starts only after the
            // trait is applied to one.
            if (this._unit == null)
            {
                return;
            }

            //Calculate health.
            if (Math.Abs(this.HealthPerSecond) > 0)
            {
                this._currentHealthTime += Time.deltaTime;
            }

            float totalHealth = this._currentHealthTime * this.HealthPerSecond;

            // Whole points are granted once the accumulated change plus the carried fraction
            // reaches 1 in either direction. Example: 2.5 HP per second over 0.5 s gives 1.25, so
            // 1 HP is granted and 0.25 carried, and the next 0.5 s gives 1.5, granting 1 and
            // carrying 0.5. A drain of -1.5 floors to -2 and carries +0.5. Without a health bar
            // nothing is granted and the time keeps growing.
            if (Math.Abs(totalHealth + _healthChangeReminder) >= 1 && _healthy != null)
            {
                int healthGain = Mathf.FloorToInt(totalHealth + _healthChangeReminder);
                _healthChangeReminder = totalHealth + _healthChangeReminder - healthGain;

                this._unit.ChangeHp(healthGain);
                this._currentHealthTime = 0;
            }

            //Calculate energy.
            if (Math.Abs(this.EnergyPerSecond) > 0)
            {
                this._currentEnergyTime += Time.deltaTime;
            }

            float totalEnergy = this._currentEnergyTime * this.EnergyPerSecond;

            // Energy uses a strict greater-than-1 test with no absolute value, so only a positive
            // total above 1 is granted and a negative EnergyPerSecond never changes energy here.
            if (totalEnergy + _energyChangeReminder > 1 && _magical != null)
            {
                int energyGain = Mathf.FloorToInt(totalEnergy + _energyChangeReminder);
                _energyChangeReminder = totalEnergy + _energyChangeReminder - energyGain;

                _magical.ChangeEnergy(energyGain, false);
                this._currentEnergyTime = 0;
            }
        }

        public override string Description()
        {
            // Absolute values print as plain numbers and relative ones in P0 percent format. The
            // per-second line picks Heals or Deals from the sign but prints the value with its
            // sign, as in Deals -3 HP per second.
            string description = base.Description();
            if (Mathf.Abs(this.Armor.Absolute) > 0)
                description += $"{this.Armor.Absolute} armor\n";
            if (Mathf.Abs(this.Armor.Relative) > 0)
                description += $"{this.Armor.Relative:P0} armor\n";

            if (Mathf.Abs(this.Health.Absolute) > 0)
                description += $"{this.Health.Absolute} health\n";
            if (Mathf.Abs(this.Health.Relative) > 0)
                description += $"{this.Health.Relative:P0} health\n";

            if (Mathf.Abs(this.HealthOnApply.Absolute) > 0)
                description += $"Adds {this.HealthOnApply.Absolute} HP\n";
            if (Mathf.Abs(this.HealthOnApply.Relative) > 0)
                description += $"Adds {this.HealthOnApply.Relative:P0} HP\n";

            if (Mathf.Abs(this.HealthOnRemove.Absolute) > 0)
                description += $"Removes {this.HealthOnRemove.Absolute} HP\n";
            if (Mathf.Abs(this.HealthOnRemove.Relative) > 0)
                description += $"Removes {this.HealthOnRemove.Relative:P0} HP\n";

            if (Mathf.Abs(NaturalHealthRegenPerMinute.Absolute) > 0)
                description += $"{this.NaturalHealthRegenPerMinute.Absolute} HP regen per minute\n";
            if (Mathf.Abs(NaturalHealthRegenPerMinute.Relative) > 0)
                description += $"{this.NaturalHealthRegenPerMinute.Relative:P0} HP regen\n";

            if (Mathf.Abs(this.Sight.Absolute) > 0)
                description += $"{this.Sight.Absolute} sight\n";
            if (Mathf.Abs(this.Sight.Relative) > 0)
                description += $"{this.Sight.Relative:P0} sight\n";

            if (Mathf.Abs(this.MovementSpeed.Absolute) > 0)
                description += $"{this.MovementSpeed.Absolute} movement speed\n";
            if (Mathf.Abs(this.MovementSpeed.Relative) > 0)
                description += $"{this.MovementSpeed.Relative:P0} movement speed\n";

            if (Mathf.Abs(this.HealthPerSecond) > 0)
                description += $"{(this.HealthPerSecond > 0 ? "Heals" : "Deals")} {this.HealthPerSecond} HP per second\n";
            if (Mathf.Abs(this.EnergyPerSecond) > 0)
                description += $"Regenerates {this.EnergyPerSecond} energy per second\n";
            return description;
        }
    }
}
