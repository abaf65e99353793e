/*
 * Applies and reverses a bundle of stat changes on a Unit. ApplyModifier adds each nonzero value
 * as a modifier on the matching attribute of the unit's components, and RemovedModifier takes
 * those modifiers back off, with separate one-shot health and mana amounts for each side.
 * ApplyModifier stores the unit in _unit and RemovedModifier clears it, so the two calls must be
 * paired, and Update only feeds per-second health and energy while _unit is set. ModifyAttack and
 * ModifyDefense adjust an AttackData in flight with miss, instant-kill, evasion and damage-taken
 * values. Listeners on the unit's GameObject learn of changes through Unity SendMessage calls,
 * ending with a single AttributeModified when anything changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Effects;
using Entities;
using Entities.Attributes;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Bars;
using Entities.Components.Control;
using Entities.Units;
using Fow;
using UnityEngine;

namespace Modifiers
{
    public class UnitModifier : Modifier
    {
        public AttackType AttackType = AttackType.All;
        public AbsoluteRelativeFloat Constitution;
        public AbsoluteRelativeFloat Dexterity;
        public AbsoluteRelativeFloat Stamina;
        public AbsoluteRelativeFloat Rage;
        public AbsoluteRelativeFloat Cunning;
        public AbsoluteRelativeFloat Intelligence;

        public AbsoluteRelativeFloat Armor;
        public AbsoluteRelativeFloat Health;

        /// <summary>
        /// One-shot hitpoint change made once in ApplyModifier: Absolute plus Relative times the
        /// unit's current MaxHitpoints.
        /// </summary>
        public AbsoluteRelativeFloat HealthOnApply;
        /// <summary>
        /// One-shot hitpoint change made once in RemovedModifier, computed the same way as
        /// HealthOnApply.
        /// </summary>
        public AbsoluteRelativeFloat HealthOnRemove;
        public AbsoluteRelativeFloat NaturalHealthRegenPerMinute;

        public AbsoluteRelativeFloat Mana;
        public AbsoluteRelativeFloat ManaOnApply;
        public AbsoluteRelativeFloat ManaOnRemove;

        public AbsoluteRelativeFloat NaturalManaRegenPerMinute;
        public AbsoluteRelativeFloat Sight;
        public AbsoluteRelativeFloat MovementSpeed;

        public bool ChangeAttackType;
        public List<AttackModifierFloat> Attack;
        public EffectConfig EffectConfig;
        public bool IsOverHeadEffect;
        /// <summary>
        /// Amount per second that Update hands to the unit's ChangeHp, carrying fractions between
        /// frames in _healthChangeReminder.
        /// </summary>
        public float HealthPerSecond;
        /// <summary>
        /// Amount per second that Update hands to the Energized component, carrying fractions in
        /// _energyChangeReminder.
        /// </summary>
        public float EnergyPerSecond;

        // describes the chance of the attack being evaded
        // 0.0 - 1.0
        public float EvasionChance;
        /// <summary>
        /// When set, the unit is stunned on apply and unstunned on removal only if the modifiable
        /// reports no active stun modifiers.
        /// </summary>
        public bool Stun;
        // describes the chance of the attack being missed
        // and not dealing any damage
        // 0.0 - 1.0
        public float MissChance;
        // the chance of an instant kill
        // 0.0 - 1.0
        public float InstantKillChance;
        // the maximum number of instant kills this modifier can trigger
        public int InstantKillMaxCount;
        /// <summary>
        /// Read by ModifyDefense: Relative scales the incoming damage and Absolute is then added to
        /// it.
        /// </summary>
        public AbsoluteRelativeFloat DamageTakenModifier;
        private Effect _effect;
        /// <summary>
        /// Seconds of HealthPerSecond accumulated since the last whole-point change; reset to zero
        /// each time Update applies one.
        /// </summary>
        private float _currentHealthTime;
        private float _currentEnergyTime;
        /// <summary>
        /// Fractional health left over after flooring, added to the next frame's change so no part
        /// of the rate is lost.
        /// </summary>
        private float _healthChangeReminder;
        private float _energyChangeReminder;
        /// <summary>
        /// Set by ApplyModifier and nulled by RemovedModifier; while null, Update does nothing.
        /// </summary>
        private Unit _unit;
        private Heroic _heroic;


        /// <summary>
        /// Starts these adjustments at zero so their IsNonZero checks skip them unless configured,
        /// and starts the attack list empty so the loops over Attack run zero times.
        /// </summary>
        public UnitModifier()
        {
            Armor = new AbsoluteRelativeFloat(0, 0);
            Constitution = new AbsoluteRelativeFloat(0, 0);
            Health = new AbsoluteRelativeFloat(0, 0);
            HealthOnApply = new AbsoluteRelativeFloat(0, 0);
            HealthOnRemove = new AbsoluteRelativeFloat(0, 0);
            NaturalHealthRegenPerMinute = new AbsoluteRelativeFloat(0, 0);
            Mana = new AbsoluteRelativeFloat(0, 0);
            ManaOnApply = new AbsoluteRelativeFloat(0, 0);
            ManaOnRemove = new AbsoluteRelativeFloat(0, 0);
            NaturalManaRegenPerMinute = new AbsoluteRelativeFloat(0, 0);
            Sight = new AbsoluteRelativeFloat(0, 0);
            MovementSpeed = new AbsoluteRelativeFloat(0, 0);
            Attack = new List<AttackModifierFloat>();
            EvasionChance = 0;
            MissChance = 0;
            HealthPerSecond = 0;
            EnergyPerSecond = 0;
        }

        /// <summary>
        /// Reports IsOverHeadEffect as the modifier's over-head stacking flag.
        /// </summary>
        public override bool StackEffectOverHead
        {
            get
            {
                return IsOverHeadEffect;
            }
            
        }
        /// <summary>
        /// Exposes the pooled effect played in ApplyModifier; it is null before apply, when
        /// EffectConfig is null, and after RemovedModifier returns it to the pool.
        /// </summary>
        public override Effect Effect
        {
            get { return _effect; }
        }

        public override void ApplyModifier(Modifiable modifiable)
        {
            // Both components are cached before the Unit check, so Update and RemovedModifier can
            // reach them later.
            _unit = modifiable.GetComponent<Unit>();
            _heroic = modifiable.GetComponent<Heroic>();
            if (_unit == null)
            {
                throw new Exception(string.Format("UnitModifier cannot modify an entity which is not a Unit. Entity is:{0}", modifiable.GetType().Name));
            }
            if (Stun)
            {
                _unit.GetComponent<Commanded>().Stun();
            }
            if (_heroic != null)
            {
                // A hero stat is modified only when its unmodified value is above zero;
                // RemovedModifier repeats the same test so it removes exactly the stats that were
                // added. Hero stat changes do not set somethingWasAffected.
                if (Constitution.IsNonZero && _heroic.Constitution.GetUnmodifiedValue() > 0)
                {
                    _heroic.Constitution.AddModifier(Constitution, _heroic);
                }
                if (Dexterity.IsNonZero && _heroic.Dexterity.GetUnmodifiedValue() > 0)
                {
                    _heroic.Dexterity.AddModifier(Dexterity, _heroic);
                }
                if (Stamina.IsNonZero && _heroic.Stamina.GetUnmodifiedValue() > 0)
                {
                    _heroic.Stamina.AddModifier(Stamina, _heroic);
                }
                if (Intelligence.IsNonZero && _heroic.Intelligence.GetUnmodifiedValue() > 0)
                {
                    _heroic.Intelligence.AddModifier(Intelligence, _heroic);
                }
                if (Rage.IsNonZero && _heroic.Rage.GetUnmodifiedValue() > 0)
                {
                    _heroic.Rage.AddModifier(Rage, _heroic);
                }
                if (Cunning.IsNonZero && _heroic.Cunning.GetUnmodifiedValue() > 0)
                {
                    _heroic.Cunning.AddModifier(Cunning, _heroic);
                }
            }
            // Set only when an attribute accepts a modifier or a one-shot change is made; it
            // decides whether AttributeModified is sent at the end.
            bool somethingWasAffected = false;
            if (Armor.IsNonZero)
            {
                // AddModifier returns whether the attribute took the modifier, and the
                // ArmorModified message is sent only in that case.
                if (_unit.Armor.AddModifier(Armor))
                {
                    somethingWasAffected = true;
                    _unit.gameObject.SendMessage("ArmorModified", this, SendMessageOptions.DontRequireReceiver);
                }
            }
            if (Health.IsNonZero)
            {
                if (_unit.GetComponent<Healthy>() != null)
                {
                    if (_unit.GetComponent<Healthy>().HealthAttribute.AddModifier(Health))
                    {
                        Healthy healthy = _unit.GetComponent<Healthy>();
                        // Passes Relative times the unmodified max plus Absolute to
                        // ChangeHitpoints; with an unmodified max of 200, Relative 0.1 and
                        // Absolute 10 that is 30, rounded to 30.
                        float newMaxHitpoints = healthy.HealthAttribute.GetUnmodifiedMax() * Health.Relative + Health.Absolute;
                        healthy.ChangeHitpoints(Mathf.RoundToInt(newMaxHitpoints), false);
                        somethingWasAffected = true;
                        _unit.gameObject.SendMessage("HealthModified", this, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            if (HealthOnApply.IsNonZero)
            {
                if (_unit.GetComponent<Healthy>() != null)
                {
                    Healthy healthy = _unit.GetComponent<Healthy>();
                    // Uses the current MaxHitpoints, not the unmodified max, so it reflects any
                    // max changes already applied above; with MaxHitpoints 150, Absolute 5 and
                    // Relative 0.2 the change is 35.
                    healthy.ChangeHitpoints(Mathf.RoundToInt(HealthOnApply.Absolute + healthy.MaxHitpoints * HealthOnApply.Relative), false);
                    somethingWasAffected = true;
                    _unit.gameObject.SendMessage("HealthModified", this, SendMessageOptions.DontRequireReceiver);
                }
            }
            if (NaturalHealthRegenPerMinute.IsNonZero)
            {
                if (_unit.GetComponent<Healthy>() != null)
                {
                    if (_unit.GetComponent<Healthy>().SelfhealPerMinute.AddModifier(NaturalHealthRegenPerMinute))
                    {
                        // Logs the modified self-heal rate each time this modifier is added.
                        Debug.Log(_unit.GetComponent<Healthy>().SelfhealPerMinute.GetModifiedValue());
                        somethingWasAffected = true;
                        _unit.gameObject.SendMessage("HealthModified", this, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            if (Mana.IsNonZero)
            {
                if (_unit.GetComponent<Magical>() != null)
                {
                    if (_unit.GetComponent<Magical>().EnergyAttribute.AddModifier(Mana))
                    {
                        somethingWasAffected = true;
                        _unit.gameObject.SendMessage("EnergyModified", this, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            if (ManaOnApply.IsNonZero)
            {
                if (_unit.GetComponent<Magical>() != null)
                {
                    Magical magical = _unit.GetComponent<Magical>();
                    // Same formula as HealthOnApply, with MaxEnergy as the base; the result is
                    // rounded to the nearest integer.
                    magical.ChangeEnergy(Mathf.RoundToInt(ManaOnApply.Absolute + magical.MaxEnergy * ManaOnApply.Relative), false);
                    somethingWasAffected = true;
                    _unit.gameObject.SendMessage("EnergyModified", this, SendMessageOptions.DontRequireReceiver);
                }
            }
            if (NaturalManaRegenPerMinute.IsNonZero)
            {
                if (_unit.GetComponent<Magical>() != null)
                {
                    if (_unit.GetComponent<Magical>().ReplenishPerMinute.AddModifier(NaturalManaRegenPerMinute))
                    {
                        somethingWasAffected = true;
                        _unit.gameObject.SendMessage("EnergyModified", this, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            if (Sight.IsNonZero)
            {
                if (_unit.GetComponent<FogOfWarUnit>().Sight.AddModifier(Sight))
                {
                    somethingWasAffected = true;
                    _unit.gameObject.SendMessage("SightModified", this, SendMessageOptions.DontRequireReceiver);
                }
            }
            if (MovementSpeed.IsNonZero)
            {
                if (_unit.GetComponent<Movable>() != null)
                {
                    if (_unit.GetComponent<Movable>().SpeedAttribute.AddModifier(MovementSpeed))
                    {
                        somethingWasAffected = true;
                        _unit.gameObject.SendMessage("SpeedModified", this, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            // Attack modifiers touch only units with an Attacker component; each entry in Attack
            // is applied to every attack method whose type matches.
            var attacker = _unit.GetComponent<Attacker>();
            if (attacker != null)
            {
                foreach (var attackModifier in Attack)
                {
                    if (attackModifier.AttackSpeed.IsNonZero)
                    {
                        // Inactive attack methods are included, so a method that becomes active
                        // later already carries the bonus. A modifier of type All matches every
                        // method regardless of the method's own type.
                        foreach (var attackMethod in attacker.GetActiveAndInactiveAttackMethods().Where(x =>
                            x.AttackType == attackModifier.AttackType ||
                            attackModifier.AttackType == AttackType.All))
                        {
                            if (attackMethod.AttackSpeed.AddModifier(attackModifier.AttackSpeed))
                            {
                                somethingWasAffected = true;
                                // Sent once for each attack method that accepted the modifier, so
                                // several methods produce several messages.
                                _unit.gameObject.SendMessage("AttackSpeedModified", this, SendMessageOptions.DontRequireReceiver);
                            }
                        }
                    }
                    if (attackModifier.Damage.IsNonZero)
                    {
                        foreach (var attackMethod in attacker.GetActiveAndInactiveAttackMethods().Where(x =>
                            x.AttackType == attackModifier.AttackType ||
                            attackModifier.AttackType == AttackType.All))
                        {
                            if (attackMethod.Damage.AddModifier(attackModifier.Damage))
                            {
                                somethingWasAffected = true;
                                _unit.gameObject.SendMessage("DamageModified", this, SendMessageOptions.DontRequireReceiver);
                            }
                        }
                    }
                    if (attackModifier.Enchantment != null)
                    {
                        foreach (var attackMethod in attacker.GetActiveAndInactiveAttackMethods().Where(x =>
                            x.AttackType == attackModifier.AttackType ||
                            attackModifier.AttackType == AttackType.All))
                        {
                            // Enchanting does not set somethingWasAffected, so an enchantment
                            // alone sends no AttributeModified.
                            attackMethod.Enchant(attackModifier.Enchantment);
                        }
                    }
                }
            }
            if (EffectConfig != null)
            {
                // The effect is taken from the shared pool on the unit's GameObject and kept in
                // _effect so RemovedModifier can return it.
                _effect = EffectPool.Default.GetEffect(EffectConfig, _unit.gameObject);
                _effect.Play();
            }
            // Stun, hero stats, enchantments and the effect do not count toward this check.
            if (!somethingWasAffected) return;
            _unit.gameObject.SendMessage("AttributeModified", this, SendMessageOptions.DontRequireReceiver);
        }

        public override void RemovedModifier(Modifiable modifiable)
        {
            // The target is re-read from the argument, while several branches below still use
            // _unit cached by ApplyModifier.
            var modifyTarget = modifiable.GetComponent<Unit>();
            if (modifyTarget == null)
            {
                throw new Exception(string.Format("UnitModifier cannot modify an entity which is not a Unit. Entity is:{0}", modifiable.GetType().Name));
            }
            bool somethingWasAffected = false;
            // Unstunning waits until HasActiveStunModifiers reports false, so overlapping stuns
            // keep the unit stunned until that check clears.
            if (Stun && !modifiable.HasActiveStunModifiers())
            {
                _unit.GetComponent<Commanded>().UnStun();
            }
            if (_heroic != null)
            {
                if (Constitution.IsNonZero && _heroic.Constitution.GetUnmodifiedValue() > 0)
                {
                    _heroic.Constitution.RemoveModifier(Constitution, _heroic);
                }
                if (Dexterity.IsNonZero && _heroic.Dexterity.GetUnmodifiedValue() > 0)
                {
                    _heroic.Dexterity.RemoveModifier(Dexterity, _heroic);
                }
                if (Stamina.IsNonZero && _heroic.Stamina.GetUnmodifiedValue() > 0)
                {
                    _heroic.Stamina.RemoveModifier(Stamina, _heroic);
                }
                if (Intelligence.IsNonZero && _heroic.Intelligence.GetUnmodifiedValue() > 0)
                {
                    _heroic.Intelligence.RemoveModifier(Intelligence, _heroic);
                }
                if (Rage.IsNonZero && _heroic.Rage.GetUnmodifiedValue() > 0)
                {
                    _heroic.Rage.RemoveModifier(Rage, _heroic);
                }
                if (Cunning.IsNonZero && _heroic.Cunning.GetUnmodifiedValue() > 0)
                {
                    _heroic.Cunning.RemoveModifier(Cunning, _heroic);
                }
            }
            if (Armor.IsNonZero)
            {
                if (modifyTarget.Armor.RemoveModifier(Armor))
                {
                    somethingWasAffected = true;
                    modifyTarget.gameObject.SendMessage("ArmorModified", this, SendMessageOptions.DontRequireReceiver);
                }
            }
            if (Health.IsNonZero)
            {
                if (_unit.GetComponent<Healthy>() != null)
                {
                    // Removing the max-health modifier does not change current hitpoints; any
                    // hitpoint change on removal comes only from HealthOnRemove.
                    if (modifyTarget.GetComponent<Healthy>().HealthAttribute.RemoveModifier(Health))
                    {
                        somethingWasAffected = true;
                        modifyTarget.gameObject.SendMessage("HealthModified", this, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            if (HealthOnRemove.IsNonZero)
            {
                if (_unit.GetComponent<Healthy>() != null)
                {
                    Healthy healthy = _unit.GetComponent<Healthy>();
                    // With MaxHitpoints 120, Absolute -10 and Relative 0.25 the change is 20,
                    // computed after the max-health modifier above was removed.
                    healthy.ChangeHitpoints(Mathf.RoundToInt(HealthOnRemove.Absolute + healthy.MaxHitpoints * HealthOnRemove.Relative), false);
                    somethingWasAffected = true;
                    _unit.gameObject.SendMessage("HealthModified", this, SendMessageOptions.DontRequireReceiver);
                }
            }
            if (NaturalHealthRegenPerMinute.IsNonZero)
            {
                if (_unit.GetComponent<Healthy>() != null)
                {
                    if (_unit.GetComponent<Healthy>().SelfhealPerMinute.RemoveModifier(NaturalHealthRegenPerMinute))
                    {
                        somethingWasAffected = true;
                        _unit.gameObject.SendMessage("HealthModified", this, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            if (Mana.IsNonZero)
            {
                if (modifyTarget.GetComponent<Magical>() != null)
                {
                    if (modifyTarget.GetComponent<Magical>().EnergyAttribute.RemoveModifier(Mana))
                    {
                        somethingWasAffected = true;
                        modifyTarget.gameObject.SendMessage("EnergyModified", this, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            if (ManaOnRemove.IsNonZero)
            {
                if (_unit.GetComponent<Magical>() != null)
                {
                    Magical magical = _unit.GetComponent<Magical>();
                    // Uses MaxEnergy after the Mana modifier above was removed, with Absolute plus
                    // Relative times that value rounded to the nearest integer.
                    magical.ChangeEnergy(Mathf.RoundToInt(ManaOnRemove.Absolute + magical.MaxEnergy * ManaOnRemove.Relative), false);
                    somethingWasAffected = true;
                    _unit.gameObject.SendMessage("EnergyModified", this, SendMessageOptions.DontRequireReceiver);
                }
            }
            if (NaturalManaRegenPerMinute.IsNonZero)
            {
                if (_unit.GetComponent<Magical>() != null)
                {
                    if (_unit.GetComponent<Magical>().ReplenishPerMinute.RemoveModifier(NaturalManaRegenPerMinute))
                    {
                        somethingWasAffected = true;
                        _unit.gameObject.SendMessage("EnergyModified", this, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            if (Sight.IsNonZero)
            {
                if (modifyTarget.GetComponent<FogOfWarUnit>().Sight.RemoveModifier(Sight))
                {
                    somethingWasAffected = true;
                    modifyTarget.gameObject.SendMessage("SightModified", this, SendMessageOptions.DontRequireReceiver);
                }
            }
            if (MovementSpeed.IsNonZero)
            {
                if (_unit.GetComponent<Movable>() != null)
                {
                    if (modifyTarget.GetComponent<Movable>().SpeedAttribute.RemoveModifier(MovementSpeed))
                    {
                        somethingWasAffected = true;
                        modifyTarget.gameObject.SendMessage("SpeedModified", this, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
            // Walks the same attack-type filter as ApplyModifier so each modifier is removed from
            // the methods it was added to.
            Attacker attacker = modifyTarget.GetComponent<Attacker>();
            if (attacker != null)
            {
                foreach (var attackModifier in Attack)
                {
                    if (attackModifier.AttackSpeed.IsNonZero)
                    {

                        foreach (var attackMethod in attacker.GetActiveAndInactiveAttackMethods().Where(x =>
                            x.AttackType == attackModifier.AttackType || attackModifier.AttackType == AttackType.All))
                        {
                            if (attackMethod.AttackSpeed.RemoveModifier(attackModifier.AttackSpeed))
                            {
                                somethingWasAffected = true;
                                modifyTarget.gameObject.SendMessage("AttackSpeedModified", this, SendMessageOptions.DontRequireReceiver);
                            }
                        }
                    }

                    if (attackModifier.Damage.IsNonZero)
                    {
                        foreach (var attackMethod in attacker.GetActiveAndInactiveAttackMethods().Where(x =>
                            x.AttackType == attackModifier.AttackType || attackModifier.AttackType == AttackType.All))
                        {
                            if (attackMethod.Damage.RemoveModifier(attackModifier.Damage))
                            {
                                somethingWasAffected = true;
                                modifyTarget.gameObject.SendMessage("DamageModified", this, SendMessageOptions.DontRequireReceiver);
                            }
                        }
                    }
                    if (attackModifier.Enchantment != null)
                    {
                        foreach (var attackMethod in attacker.GetActiveAndInactiveAttackMethods().Where(x =>
                            x.AttackType == attackModifier.AttackType || attackModifier.AttackType == AttackType.All))
                        {
                            // Disenchant takes no argument, so every matching method is
                            // disenchanted, not just the enchantment this entry added.
                            attackMethod.Disenchant();
                        }
                    }
                }
            }
            // The effect goes back to the pool only when a pool exists; otherwise _effect stays
            // set.
            if (EffectConfig != null && _effect != null)
            {
                if (EffectPool.Default != null)
                {
                    EffectPool.Default.ReturnEffect(_effect);
                    _effect = null;
                }
            }
            // Clearing _unit stops Update from feeding per-second health and energy after removal.
            _unit = null;
            if (!somethingWasAffected) return;
            modifyTarget.gameObject.SendMessage("AttributeModified", this, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>
        /// Runs on each outgoing attack. Instant kill is rolled only while InstantKillChance and
        /// InstantKillMaxCount are positive; with chance 0.25 a roll of 0.1 sets InstantKill and
        /// lowers the count by one. Once the count reaches zero, InstantKill is left as the
        /// AttackData already had it. MissChance is added to whatever other modifiers contributed.
        /// </summary>
        public override void ModifyAttack(AttackData attackData)
        {
            if (InstantKillChance > 0 && InstantKillMaxCount > 0)
            {
                // Random.Range with float bounds includes both ends, so a chance of 1.0 always
                // succeeds.
                attackData.InstantKill = UnityEngine.Random.Range(0, 1.0f) < InstantKillChance;
                InstantKillMaxCount -= attackData.InstantKill ? 1 : 0;
            }
            attackData.MissChance += MissChance;
        }

        /// <summary>
        /// Runs on each incoming attack. The relative part uses the damage before the absolute part
        /// is added: damage 100, Relative 0.2, Absolute 5 gives 100 + 20 + 5 = 125.
        /// </summary>
        public override void ModifyDefense(AttackData attackData)
        {
            if (DamageTakenModifier.IsNonZero)
            {
                // The cast truncates toward zero: damage 7 with Relative 0.5 adds 3, not 4.
                attackData.Damage += (int)(attackData.Damage * DamageTakenModifier.Relative);
                attackData.Damage += (int)(DamageTakenModifier.Absolute);
            }
            // Evasion is added on every incoming attack, even when DamageTakenModifier is zero.
            attackData.EvasionChance += EvasionChance;
        }

        public override void ModifyHp(HPChange change)
        {
        }

        public override void EntityKill(Entity entity)
        {
        }

        /// <summary>
        /// Turns per-second health and energy rates into whole-point changes, carrying the
        /// fractional part between frames.
        /// </summary>
        public override void Update()
        {
            if (_unit == null)
            {
                return;
            }
            // Time accumulates only when the rate is nonzero, and keeps growing across frames
            // until a whole point can be applied.
            if (Math.Abs(HealthPerSecond) > 0)
            {
                _currentHealthTime += Time.deltaTime;
            }
            // With HealthPerSecond 0.4 and one-second frames, the change is 0.4, then 0.8, then
            // 1.2; at 1.2 the floor gives 1 point, the remainder becomes 0.2 and the timer resets.
            float change = _currentHealthTime * HealthPerSecond;
            if (Math.Abs(change + _healthChangeReminder) >= 1)
            {
                var unitHealth = _unit.GetComponent<Healthy>();
                // Without a Healthy component nothing is applied and neither the timer nor the
                // remainder is reset.
                if (unitHealth != null)
                {
                    // FloorToInt rounds toward negative infinity, so a negative total of -1.2
                    // gives -2 and leaves a remainder of 0.8.
                    int ch = Mathf.FloorToInt(change + _healthChangeReminder);
                    _healthChangeReminder = change + _healthChangeReminder - ch;
                    _unit.ChangeHp(ch);
                    _currentHealthTime = 0;
                }
            }

            if (Math.Abs(EnergyPerSecond) > 0)
            {
                _currentEnergyTime += Time.deltaTime;
            }
            // Same accumulate, floor and carry scheme as health, with the energy timer and
            // remainder.
            float changeEnergy = _currentEnergyTime * EnergyPerSecond;
            if (Math.Abs(changeEnergy + _energyChangeReminder) >= 1)
            {
                // Per-second energy goes to the Energized component, while the mana fields above
                // act through Magical.
                var unitMana = _unit.GetComponent<Energized>();
                if (unitMana != null)
                {
                    int ch = Mathf.FloorToInt(changeEnergy + _energyChangeReminder);
                    _energyChangeReminder = changeEnergy + _energyChangeReminder - ch;
                    // The timer resets only after a change has been passed to ChangeEnergy.
                    unitMana.ChangeEnergy(ch, false);
                    _currentEnergyTime = 0;
                }
            }
        }
    }
}
