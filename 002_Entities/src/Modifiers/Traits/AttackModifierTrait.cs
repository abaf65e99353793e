/*
 * Holds one attack modifier and applies it to the attack methods of whatever it modifies.
 * ValidateMethod combines three filters: attack type, target layer and melee or ranged class.
 * ApplyModifier and RemovedModifier both run each active method of the Attacker component through
 * that filter before adding or removing speed, damage and enchantment. ModifyAttack runs per
 * attack and, when AttackArea is set, sweeps a circle near the target and deals derived damage to
 * each valid entity it hits. Description builds tooltip text from the non-zero values.
 */
using System;
using System.Linq;
using Assemblies.Common.Enums;
using Entities;
using Entities.Attributes;
using Entities.Components;
using Entities.Components.Attack;
using Entities.Components.Audio;
using JetBrains.Annotations;
using Maps;
using UnityEngine;
using Utils;

namespace Modifiers.Traits
{
    [System.Serializable]
    [UsedImplicitly]
    public class AttackModifierTrait : ModifierTrait
    {
        [SerializeField] public AudioClipTrigger AudioTrigger;
        [SerializeField] public AttackType AttackType;
        [SerializeField] public AttackLayer AttackLayer;
        [SerializeField] public AttackClass AttackClass;
        [SerializeField] public AbsoluteRelativeFloat AttackSpeed;
        [SerializeField] public AbsoluteRelativeFloat Range;
        [SerializeField] public AbsoluteRelativeFloat Damage;
        [SerializeField] public AbsoluteRelativeFloat MissileCount;
        [SerializeField] public AbsoluteRelativeFloat ScatterRadius;
        [SerializeField] public AttackEnchantment Enchantment;
        public bool AttackArea;
        public AttackAreaType AttackAreaType;
        public float AttackAreaSize = 1;
        public AbsoluteRelativeFloat AttackAreaDamage;
        public Effects.EffectSetup AttackAreaEffect;
        public float Probability = 1;
        public ModifierConfig Modifier;

        public AttackModifierTrait(AttackType attackType, AbsoluteRelativeFloat attackSpeed, AbsoluteRelativeFloat damage)
            : base()
        {
            this.AttackType = attackType;
            this.AttackSpeed = attackSpeed;
            this.Damage = damage;
        }

        /// <summary>
        /// Shared by every instance and reused on each area sweep. CircleCastNonAlloc writes at
        /// most 16 hits into it, so further colliders in the area are not struck.
        /// </summary>
        private static RaycastHit2D[] _colliderHits = new RaycastHit2D[16];

        /// <summary>
        /// A method must pass all three filters; any filter left at All (the type) or Any (the
        /// layer and class) accepts every method.
        /// </summary>
        public bool ValidateMethod(AttackMethod method)
        {
            return ValidateAttackType(method) && ValidateAttackLayer(method) && ValidateAttackClass(method);
        }

        private bool ValidateAttackType(AttackMethod method)
        {
            if (this.AttackType == AttackType.All)
            {
                return true;
            }

            return this.AttackType == method.AttackType;
        }

        private bool ValidateAttackLayer(AttackMethod method)
        {
            if (this.AttackLayer == AttackLayer.Any)
            {
                return true;
            }

            // A layer value other than Any, Air or Ground falls through to the default and accepts
            // the method.
            switch (this.AttackLayer)
            {
                case AttackLayer.Air:
                    // Passes when the method's AttackOn collection includes the air layer, so a
                    // method attacking both layers passes either filter.
                    return method.AttackOn.Contains(Layer.Air);
                case AttackLayer.Ground:
                    return method.AttackOn.Contains(Layer.Ground);
                default:
                    return true;
            }
        }

        private bool ValidateAttackClass(AttackMethod method)
        {
            if (this.AttackClass == AttackClass.Any)
            {
                return true;
            }

            // The class checks are type tests on the method object. A method matching the chosen
            // class falls through to the true at the end, and RangedScatter accepts any method
            // implementing IScatteringAttackMethod.
            if (this.AttackClass == AttackClass.Melee && !(method is MeleeMethod))
            {
                return false;
            }

            if (this.AttackClass == AttackClass.Ranged && !(method is RangedMethod))
            {
                return false;
            }

            if (this.AttackClass == AttackClass.RangedScatter && !(method is IScatteringAttackMethod))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only methods active at this moment are changed, so a method that becomes active later
        /// does not receive this trait's speed, damage or enchantment. Values with IsNonZero false
        /// are skipped rather than added.
        /// </summary>
        public override void ApplyModifier(Modifiable modifiable)
        {
            var attacker = modifiable.GetComponent<Attacker>();
            if (attacker == null) return;

            foreach (var method in attacker.GetActiveAttackMethods().Where(ValidateMethod))
            {
                if (this.AttackSpeed.IsNonZero)
                {
                    method.AttackSpeed.AddModifier(this.AttackSpeed);
                }

                if (this.Damage.IsNonZero)
                {
                    method.Damage.AddModifier(this.Damage);
                }

                if (this.Enchantment != null)
                {
                    method.Enchant(this.Enchantment);
                }
            }
        }

        /// <summary>
        /// Mirrors ApplyModifier step by step and re-runs the same filter and checks. The trait's
        /// values and the attacker's active methods must match those at apply time for each added
        /// modifier to be handed back to RemoveModifier.
        /// </summary>
        public override void RemovedModifier(Modifiable modifiable)
        {
            var attacker = modifiable.GetComponent<Attacker>();
            if (attacker == null) return;

            foreach (var method in attacker.GetActiveAttackMethods().Where(ValidateMethod))
            {
                if (this.AttackSpeed.IsNonZero)
                {
                    method.AttackSpeed.RemoveModifier(this.AttackSpeed);
                }

                if (this.Damage.IsNonZero)
                {
                    method.Damage.RemoveModifier(this.Damage);
                }

                if (this.Enchantment != null)
                {
                    method.Disenchant();
                }
            }
        }

        public override void ModifyAttack(AttackData attackData)
        {
            if (this.AttackArea)
            {
                var targetPos = attackData.Target.transform.position;
                var attackerPos = attackData.Attacker.transform.position;

                // The area effect plays once per attack, before the sweep, with the attacker as
                // source and the primary target as target, whether or not anything is hit.
                if (this.AttackAreaEffect != null)
                {
                    var effectData = new Effects.EffectInput(this.AttackAreaEffect)
                    {
                        SourceEntity = attackData.Attacker.gameObject,
                        TargetEntity = attackData.Target.gameObject
                    };
                    Effects.EffectPool.Default.GetEffect(effectData).Play();
                }

                var delta = targetPos - attackerPos;

                // Vector2.Perpendicular turns the attack line a quarter turn counter-clockwise,
                // and normalising it makes the sideways offset exactly AttackAreaSize. Example: an
                // attacker at (0,0), a target at (4,0) and size 1 give direction (0,1) and centre
                // (4,1).
                var direction = Vector2.Perpendicular(delta).normalized;
                var areaCenter = (Vector2) targetPos + (direction * this.AttackAreaSize);
                int hits = 0;
                // Cleave sweeps across the attack line over twice the size, so the circle passes
                // through the target. Column sweeps along the attack direction from the offset
                // centre.
                if (this.AttackAreaType == AttackAreaType.Cleave)
                {
                    // With the example above, the circle of radius 1 starts at (4,1) and moves 2
                    // units along (0,-1), ending at (4,-1). It covers a band across the attack
                    // line centred on the target.
                    hits = Physics2D.CircleCastNonAlloc(areaCenter, this.AttackAreaSize,
                        -direction, _colliderHits, this.AttackAreaSize * 2, Mask.GroundUnitBuilding.GetMask());
                }

                if (this.AttackAreaType == AttackAreaType.Column)
                {
                    // The column starts from the same sideways-offset centre and moves 2 *
                    // AttackAreaSize along the attacker-to-target line, reaching past the target.
                    hits = Physics2D.CircleCastNonAlloc(areaCenter, this.AttackAreaSize, delta,
                        _colliderHits, this.AttackAreaSize * 2, Mask.GroundUnitBuilding.GetMask());
                }

                for (int i = 0; i < hits; i++)
                {
                    var entity = _colliderHits[i].collider.GetComponent<Entity>();
                    // Each hit is filtered by the attack method's own Validate, so only entities
                    // it could attack directly take area damage.
                    if (attackData.AttackMethod.Validate(entity) != Error.None)
                    {
                        continue;
                    }

                    var derivedAttackData = attackData.AttackMethod.CreateAttackData(entity);

                    // Relative scales the derived damage and Absolute then replaces it, each
                    // truncated to int, and values of 0.01 or less are ignored. Example: derived
                    // damage 30 with Relative 0.5 gives 15, and adding Absolute 10 gives 10
                    // instead.
                    if (this.AttackAreaDamage.Relative > 0.01)
                    {
                        derivedAttackData.Damage = (int) (this.AttackAreaDamage.Relative * derivedAttackData.Damage);
                    }

                    if (this.AttackAreaDamage.Absolute > 0.01)
                    {
                        derivedAttackData.Damage = (int) this.AttackAreaDamage.Absolute;
                    }

                    attackData.AttackMethod.InflictDamage(derivedAttackData);
                }
            }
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

        public override string Description()
        {
            // Each non-zero absolute part prints as a plain number and each relative part in P0
            // percent format, so 0.25 shows as a whole percentage. Probability defaults to 1, so a
            // chance-to-trigger line appears unless it is set to 0.
            string description = base.Description();
            if (Mathf.Abs(this.AttackSpeed.Absolute) > 0)
                description += $"{this.AttackSpeed.Absolute} attack speed\n";
            if (Mathf.Abs(this.AttackSpeed.Relative) > 0)
                description += $"{this.AttackSpeed.Relative:P0} attack speed\n";

            if (Mathf.Abs(this.Range.Absolute) > 0)
                description += $"{this.Range.Absolute} attack range\n";
            if (Mathf.Abs(this.Range.Relative) > 0)
                description += $"{this.Range.Relative:P0} attack range\n";

            if (Mathf.Abs(this.Damage.Absolute) > 0)
                description += $"{this.Damage.Absolute} damage\n";
            if (Mathf.Abs(this.Damage.Relative) > 0)
                description += $"{this.Damage.Relative:P0} damage\n";
            if (Mathf.Abs(this.Probability) > 0)
                description += $"{this.Probability:P0} chance to trigger\n";

            if (this.Modifier != null)
            {
                description += "Causes: \n";
                description += this.Modifier.GetDescription();
            }

            // Strips carriage returns and line feeds from both ends, which removes the newline
            // after the last line.
            description = description.Trim(new char[]{'\r', '\n'});
            

            return description;
        }
    }
}
