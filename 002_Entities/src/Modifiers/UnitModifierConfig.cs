/*
 * Defines a Unity asset that holds a unit modifier's settings and turns them into runtime
 * UnitModifier objects and player-facing text. Create builds a fresh UnitModifier, and Attach
 * fills it, first through the base class and then from the serialized fields, putting zeroed
 * values in place of most null stat fields. GetDescription writes one line per non-zero setting.
 * It takes mana lines from EnergyModifierFloat and attack lines from each AttackModifierFloat,
 * then ends with the duration. AttackModifierFloat also narrows a unit's attack methods to those
 * one attack entry applies to, by attack type, target layer and attack class.
 */
using System.Collections.Generic;
using System.Linq;
using Assemblies.Common.Enums;
using Effects;
using Entities.Attributes;
using Entities.Components.Attack;
using JetBrains.Annotations;
using Maps;
using UnityEngine;
using UnityEngine.Serialization;

namespace Modifiers
{
    /// <summary>
    /// CreateAssetMenu puts this type in the editor's Create menu under the given path, so
    /// instances are made and saved as assets.
    /// </summary>
    [CreateAssetMenu(menuName = "Modifier/UnitModifierConfig")]
    public class UnitModifierConfig : ModifierConfig
    {
        [SerializeField] private EffectConfig _effectConfig;

        /// <summary>
        /// Copied to the created modifier as IsOverHeadEffect.
        /// </summary>
        [SerializeField] private bool _stackEffectOverHead;

        /// <summary>
        /// Each AbsoluteRelativeFloat carries an Absolute amount and a Relative fraction; the
        /// description prints Absolute as a plain number and Relative as a percentage, so Relative
        /// 0.1 reads as 10 percent.
        /// </summary>
        [SerializeField] private AbsoluteRelativeFloat _constitution;
        [SerializeField] private AbsoluteRelativeFloat _dexterity;
        [SerializeField] private AbsoluteRelativeFloat _stamina;
        [SerializeField] private AbsoluteRelativeFloat _intelligence;
        [SerializeField] private AbsoluteRelativeFloat _rage;
        [SerializeField] private AbsoluteRelativeFloat _cunning;
        [SerializeField] private AbsoluteRelativeFloat _armor;
        [SerializeField] private AbsoluteRelativeFloat _health;
        /// <summary>
        /// The description words this pair as HP added on apply and HP removed on remove.
        /// </summary>
        [SerializeField] private AbsoluteRelativeFloat _healthOnApply;
        [SerializeField] private AbsoluteRelativeFloat _healthOnRemove;
        /// <summary>
        /// FormerlySerializedAs lets assets saved under the older key named in the attribute still
        /// load into this field; removing it would drop those saved values.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_naturalHealthRegenPerMinue")] private AbsoluteRelativeFloat _naturalHealthRegenPerMinute;
        /// <summary>
        /// Groups the four mana settings; Attach unpacks them into Mana, ManaOnApply, ManaOnRemove
        /// and NaturalManaRegenPerMinute.
        /// </summary>
        [SerializeField] private EnergyModifierFloat _mana;
        [SerializeField] private AbsoluteRelativeFloat _sight;
        [SerializeField] private AbsoluteRelativeFloat _movementSpeed;
        [SerializeField] private AbsoluteRelativeFloat _damageTakenModifier;

        /// <summary>
        /// Each entry carries its own changes plus its own filter for which attack methods it
        /// applies to.
        /// </summary>
        [SerializeField] private List<AttackModifierFloat> _attack;

        /// <summary>
        /// Per-second rates; GetHealAmount and GetRestoreEnergyAmount multiply them by Expiration
        /// to get a total.
        /// </summary>
        [SerializeField] private float _healthPerSecond;
        [SerializeField] private float _energyPerSecond;

        [SerializeField] private bool _stun;

        /// <summary>
        /// Range limits the inspector value to 0–1, and the description prints these with P0, so
        /// 0.15 shows as 15 percent.
        /// </summary>
        [SerializeField, Range(0,1f)] private float _evasionChance;
        [SerializeField, Range(0, 1f)] private float _missChance;

        [SerializeField, Range(0, 1f)] private float _instantKillChance;
        /// <summary>
        /// Only copied to the modifier and printed next to the kill chance; nothing in this class
        /// checks it.
        /// </summary>
        [SerializeField] private int _instantKillMaxCount;

        /// <summary>
        /// Each call returns a new modifier filled from this asset's current field values.
        /// </summary>
        public UnitModifier Create()
        {
            var modifier = new UnitModifier();
            // Without this call, nothing from this asset would be set on the returned modifier.
            Attach(modifier);
            return modifier;
        }

        /// <summary>
        /// Every assignment casts to UnitModifier, so any other Modifier subtype throws
        /// InvalidCastException at the first cast after base.Attach.
        /// </summary>
        protected override void Attach(Modifier modifier)
        {
            // Lets the base class fill its part first. The assignments below then replace most
            // null stat fields with a zeroed AbsoluteRelativeFloat and read the mana values from
            // inside _mana. A null attack list becomes an empty list. The effect, damage-taken
            // modifier, flags, rates and chances are copied as they are.
            base.Attach(modifier);

            ((UnitModifier) modifier).Armor = _armor ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).Constitution = _constitution ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).Dexterity = _dexterity ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).Stamina = _stamina ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).Intelligence = _intelligence ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).Rage = _rage ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).Cunning = _cunning ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).Health = _health ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).HealthOnApply = _healthOnApply ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).HealthOnRemove = _healthOnRemove ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).NaturalHealthRegenPerMinute = _naturalHealthRegenPerMinute ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).Mana = _mana.Energy ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).ManaOnApply = _mana.EnergyOnApply ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).ManaOnRemove = _mana.EnergyOnRemove ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).NaturalManaRegenPerMinute = _mana.NaturalEnergyRegenPerMinute ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).Sight = _sight ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).MovementSpeed = _movementSpeed ?? new AbsoluteRelativeFloat(0f, 0f);
            ((UnitModifier) modifier).Attack = _attack ?? new List<AttackModifierFloat>();
            ((UnitModifier) modifier).EffectConfig = _effectConfig;
            ((UnitModifier) modifier).IsOverHeadEffect = _stackEffectOverHead;
            ((UnitModifier) modifier).DamageTakenModifier = _damageTakenModifier;
            ((UnitModifier) modifier).HealthPerSecond = _healthPerSecond;
            ((UnitModifier) modifier).EnergyPerSecond = _energyPerSecond;
            ((UnitModifier) modifier).EvasionChance = _evasionChance;
            ((UnitModifier) modifier).MissChance = _missChance;
            ((UnitModifier) modifier).InstantKillChance = _instantKillChance;
            ((UnitModifier) modifier).InstantKillMaxCount = _instantKillMaxCount;
            ((UnitModifier) modifier).Stun = _stun;
        }
        /// <summary>
        /// Meets the base class's GetModifier by calling Create, so code that holds only a
        /// ModifierConfig still gets a filled UnitModifier.
        /// </summary>
        public override Modifier GetModifier()
        {
            return Create();
        }

        /// <summary>
        /// Appends one newline-terminated line per non-zero value in a fixed order. The order is
        /// stun, the six attributes, armor, health, mana, sight, movement speed, attacks, damage
        /// taken, per-second rates, chances, then duration.
        /// </summary>
        public override string GetDescription()
        {
            // If every value is zero and no duration line is added, the result is an empty string.
            var description = string.Empty;

            if (_stun)
            {
                description += "Stuns target \n";
            }

            // stats
            if (Mathf.Abs(_constitution.Absolute) > 0f)
            {
                // Mathf.Abs lets negative values through too, so Absolute -5 prints as "-5
                // constitution"; only exact zero is skipped.
                description += $"{_constitution.Absolute} constitution\n";
            }

            if (Mathf.Abs(_constitution.Relative) > 0f)
            {
                // P0 formats the fraction as a whole percentage in the current culture, so
                // Relative 0.25 prints as 25 percent.
                description += $"{_constitution.Relative:P0} constitution\n";
            }

            if (Mathf.Abs(_stamina.Absolute) > 0f)
            {
                description += $"{_stamina.Absolute} stamina\n";
            }

            if (Mathf.Abs(_stamina.Relative) > 0f)
            {
                description += $"{_stamina.Relative:P0} stamina\n";
            }

            if (Mathf.Abs(_dexterity.Absolute) > 0f)
            {
                description += $"{_dexterity.Absolute} dexterity\n";
            }

            if (Mathf.Abs(_dexterity.Relative) > 0f)
            {
                description += $"{_dexterity.Relative:P0} dexterity\n";
            }

            if (Mathf.Abs(_rage.Absolute) > 0f)
            {
                description += $"{_rage.Absolute} rage\n";
            }

            if (Mathf.Abs(_rage.Relative) > 0f)
            {
                description += $"{_rage.Relative:P0} rage\n";
            }

            if (Mathf.Abs(_cunning.Absolute) > 0f)
            {
                description += $"{_cunning.Absolute} cunning\n";
            }

            if (Mathf.Abs(_cunning.Relative) > 0f)
            {
                description += $"{_cunning.Relative:P0} cunning\n";
            }

            if (Mathf.Abs(_intelligence.Absolute) > 0f)
            {
                description += $"{_intelligence.Absolute} intelligence\n";
            }

            if (Mathf.Abs(_intelligence.Relative) > 0f)
            {
                description += $"{_intelligence.Relative:P0} intelligence\n";
            }

            if (Mathf.Abs(_armor.Absolute) > 0f)
            {
                description += $"{_armor.Absolute} armor\n";
            }

            if (Mathf.Abs(_armor.Relative) > 0f)
            {
                description += $"{_armor.Relative:P0} armor\n";
            }

            if (Mathf.Abs(_health.Absolute) > 0f)
            {
                description += $"{_health.Absolute} health\n";
            }

            if (Mathf.Abs(_health.Relative) > 0f)
            {
                description += $"{_health.Relative:P0} health\n";
            }

            if (Mathf.Abs(_healthOnApply.Absolute) > 0f)
            {
                description += $"Adds {_healthOnApply.Absolute} HP\n";
            }

            if (Mathf.Abs(_healthOnApply.Relative) > 0f)
            {
                description += $"Adds {_healthOnApply.Relative:P0} HP\n";
            }

            if (Mathf.Abs(_healthOnRemove.Absolute) > 0f)
            {
                description += $"Removes {_healthOnRemove.Absolute} HP\n";
            }

            if (Mathf.Abs(_healthOnRemove.Relative) > 0f)
            {
                description += $"Removes {_healthOnRemove.Relative:P0} HP\n";
            }

            if (Mathf.Abs(_naturalHealthRegenPerMinute.Absolute) > 0f)
            {
                description += $"{_naturalHealthRegenPerMinute.Absolute} HP regen per minute\n";
            }

            if (Mathf.Abs(_naturalHealthRegenPerMinute.Relative) > 0f)
            {
                description += $"{_naturalHealthRegenPerMinute.Relative:P0} HP regen\n";
            }

            // Mana lines come from EnergyModifierFloat under the label "mana", in its own order:
            // total, on apply, on remove, regen.
            description += _mana.GetDescription("mana");

            if (Mathf.Abs(_sight.Absolute) > 0f)
            {
                description += $"{_sight.Absolute} sight\n";
            }

            if (Mathf.Abs(_sight.Relative) > 0f)
            {
                description += $"{_sight.Relative:P0} sight\n";
            }

            if (Mathf.Abs(_movementSpeed.Absolute) > 0f)
            {
                description += $"{_movementSpeed.Absolute} movement speed\n";
            }

            if (Mathf.Abs(_movementSpeed.Relative) > 0f)
            {
                description += $"{_movementSpeed.Relative:P0} movement speed\n";
            }

            foreach (var attack in _attack)
            {
                // Each attack entry adds only its attack speed, range and damage lines.
                description += attack.GetDescription();
            }

            // Here Relative is listed before Absolute, the reverse of the stat blocks above.
            if (Mathf.Abs(_damageTakenModifier.Relative) > 0f)
            {
                description += $"{_damageTakenModifier.Relative:P0} damage taken\n";
            }

            if (Mathf.Abs(_damageTakenModifier.Absolute) > 0f)
            {
                description += $"{_damageTakenModifier.Absolute} damage taken\n";
            }

            if (Mathf.Abs(_healthPerSecond) > 0f)
            {
                // The sign picks the verb, and the number is printed as stored, so 4 reads "Heals
                // 4 HP per second" and -4 reads "Deals -4 HP per second".
                description += $"{(_healthPerSecond > 0f ? "Heals" : "Deals" )} {_healthPerSecond} HP per second\n";
            }

            if (Mathf.Abs(_energyPerSecond) > 0f)
            {
                description += $"Regenerates {_energyPerSecond} energy per second\n";
            }

            if (Mathf.Abs(_evasionChance) > 0f)
            {
                description += $"{_evasionChance:P0} chance to evade attacks\n";
            }

            if (Mathf.Abs(_missChance) > 0f)
            {
                description += $"{_missChance:P0} chance to miss targets\n";
            }

            if (Mathf.Abs(_instantKillChance) > 0f)
            {
                description += $"{_instantKillChance:P0} chance instantly kill up to {_instantKillMaxCount} targets\n";
            }
            
            // Durations of 0.1 or less, or any with HideExpiration set, add no duration line.
            // Values up to 1 use "second", so 1 gives "for 1 second" and 2.5 gives "for 2.5
            // seconds".
            if (Expiration > 0.1f && !HideExpiration)
            {
                description += $"for {Expiration} {(Expiration > 1f ? "seconds" : "second")} \n";
            }

            // Strips only leading and trailing carriage returns and newlines, which removes the
            // final line break; the space before the duration line's newline stays.
            description = description.Trim(new[] {'\r', '\n'});
            return description;
        }

        /// <summary>
        /// Total healing over the modifier's lifetime is _healthPerSecond × Expiration, rounded by
        /// Mathf.RoundToInt with halves going to even. For example, 1.5 per second for 5 seconds
        /// gives 7.5, returned as 8, and a negative rate gives a negative total.
        /// </summary>
        public int GetHealAmount()
        {
            return Mathf.RoundToInt(_healthPerSecond * Expiration);
        }

        /// <summary>
        /// Same calculation for energy: 2 per second for 3.25 seconds gives 6.5, returned as 6
        /// because the half goes to the even number.
        /// </summary>
        public int GetRestoreEnergyAmount()
        {
            return Mathf.RoundToInt(_energyPerSecond * Expiration);
        }
    }

    /// <summary>
    /// Serializable lets Unity show and save a list of these inside the modifier asset;
    /// UsedImplicitly marks the type as used for JetBrains code analysis.
    /// </summary>
    [System.Serializable]
    [UsedImplicitly]
    public class AttackModifierFloat
    {
        [SerializeField, UsedImplicitly] public AttackType AttackType;
        [SerializeField, UsedImplicitly] public AttackLayer AttackLayer;
        [SerializeField, UsedImplicitly] public AttackClass AttackClass;
        [SerializeField, UsedImplicitly] public AbsoluteRelativeFloat AttackSpeed;
        [SerializeField, UsedImplicitly] public AbsoluteRelativeFloat Range;
        [SerializeField, UsedImplicitly] public AbsoluteRelativeFloat Damage;
        [SerializeField, UsedImplicitly] public AbsoluteRelativeFloat MissileCount;
        [SerializeField, UsedImplicitly] public AbsoluteRelativeFloat ScatterRadius;
        [SerializeField, UsedImplicitly] public AttackEnchantment Enchantment;

        /// <summary>
        /// Sets only type, attack speed and damage; AttackLayer, AttackClass and the other fields
        /// keep their default values, null for the AbsoluteRelativeFloat ones.
        /// </summary>
        public AttackModifierFloat(AttackType attackType, AbsoluteRelativeFloat attackSpeed, AbsoluteRelativeFloat damage)
        {
            AttackType = attackType;
            AttackSpeed = attackSpeed;
            Damage = damage;
        }

        /// <summary>
        /// Returns a new list of the methods that pass all three checks and leaves the input list
        /// unchanged; &amp;&amp; stops at the first check that fails.
        /// </summary>
        public List<AttackMethod> FilterMethods(List<AttackMethod> methods)
        {
            return methods.Where(x => ValidateAttackType(x) && ValidateAttackLayer(x) && ValidateAttackClass(x)).ToList();
        }

        private bool ValidateAttackType(AttackMethod method)
        {
            // AttackType.All matches every method; any other value needs an exact match with the
            // method's AttackType.
            if (AttackType == AttackType.All)
            {
                return true;
            }
            
            return AttackType == method.AttackType;
        }

        private bool ValidateAttackLayer(AttackMethod method)
        {
            if (AttackLayer == AttackLayer.Any)
            {
                return true;
            }

            // Air or Ground keep a method only if its AttackOn contains that layer; any other
            // AttackLayer value accepts every method.
            switch (AttackLayer)
            {
                case AttackLayer.Air:
                    return method.AttackOn.Contains(Layer.Air);
                case AttackLayer.Ground:
                    return method.AttackOn.Contains(Layer.Ground);
                default:
                return true;
            }
        }

        /// <summary>
        /// Melee, Ranged and RangedScatter each require the method to be a MeleeMethod,
        /// RangedMethod or IScatteringAttackMethod in turn; any other AttackClass value lets every
        /// method through.
        /// </summary>
        private bool ValidateAttackClass(AttackMethod method)
        {
            if (AttackClass == AttackClass.Any)
            {
                return true;
            }
            
            if (AttackClass == AttackClass.Melee && !(method is MeleeMethod))
            {
                return false;
            }

            if (AttackClass == AttackClass.Ranged && !(method is RangedMethod))
            {
                return false;
            }

            if (AttackClass == AttackClass.RangedScatter && !(method is IScatteringAttackMethod))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Describes only attack speed, range and damage, each as an Absolute and a Relative line
        /// when non-zero; missile count, scatter radius, enchantment and the filters do not appear
        /// in the text.
        /// </summary>
        public string GetDescription()
        {
            var description = string.Empty;
            if (Mathf.Abs(AttackSpeed.Absolute) > 0f)
            {
                description += $"{AttackSpeed.Absolute} attack speed\n";
            }

            if (Mathf.Abs(AttackSpeed.Relative) > 0f)
            {
                description += $"{AttackSpeed.Relative:P0} attack speed\n";
            }

            if (Mathf.Abs(Range.Absolute) > 0f)
            {
                description += $"{Range.Absolute} attack range\n";
            }

            if (Mathf.Abs(Range.Relative) > 0f)
            {
                description += $"{Range.Relative:P0} attack range\n";
            }
            
            if (Mathf.Abs(Damage.Absolute) > 0f)
            {
                description += $"{Damage.Absolute} damage\n";
            }

            if (Mathf.Abs(Damage.Relative) > 0f)
            {
                description += $"{Damage.Relative:P0} damage\n";
            }

            return description;
        }
    }

    /// <summary>
    /// Groups the four parts of an energy stat so the same description code can run under any
    /// label; UnitModifierConfig uses it for mana.
    /// </summary>
    [System.Serializable]
    public class EnergyModifierFloat
    {
        [SerializeField] public AbsoluteRelativeFloat Energy;
        [SerializeField] public AbsoluteRelativeFloat EnergyOnApply;
        [SerializeField] public AbsoluteRelativeFloat EnergyOnRemove;
        [SerializeField] public AbsoluteRelativeFloat NaturalEnergyRegenPerMinute;

        /// <summary>
        /// energyName goes into every line, so "mana" with EnergyOnApply.Absolute 20 gives "Adds 20
        /// mana". Each line ends in a newline that is left for the caller to trim.
        /// </summary>
        public string GetDescription(string energyName)
        {
            var description = string.Empty;
            if (Mathf.Abs(Energy.Absolute) > 0f)
            {
                description += $"{Energy.Absolute} {energyName}\n";
            }

            if (Mathf.Abs(Energy.Relative) > 0f)
            {
                description += $"{Energy.Relative:P0} {energyName}\n";
            }

            if (Mathf.Abs(EnergyOnApply.Absolute) > 0f)
            {
                description += $"Adds {EnergyOnApply.Absolute} {energyName}\n";
            }

            if (Mathf.Abs(EnergyOnApply.Relative) > 0f)
            {
                description += $"Adds {EnergyOnApply.Relative:P0} {energyName}\n";
            }

            if (Mathf.Abs(EnergyOnRemove.Absolute) > 0f)
            {
                description += $"Removes {EnergyOnRemove.Absolute} {energyName}\n";
            }

            if (Mathf.Abs(EnergyOnRemove.Relative) > 0f)
            {
                description += $"Removes {EnergyOnRemove.Relative:P0} {energyName}\n";
            }

            if (Mathf.Abs(NaturalEnergyRegenPerMinute.Absolute) > 0f)
            {
                description += $"{NaturalEnergyRegenPerMinute.Absolute} {energyName} regen per minute\n";
            }

            if (Mathf.Abs(NaturalEnergyRegenPerMinute.Relative) > 0f)
            {
                description += $"{NaturalEnergyRegenPerMinute.Relative:P0} {energyName} regen\n";
            }
            
            return description;
        }
    }
}
