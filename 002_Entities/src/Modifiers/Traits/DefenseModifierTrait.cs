/*
 * Acts on incoming attacks. ModifyDefense cuts the damage by a relative and an absolute amount,
 * drawn from a pool of absorb points while any remain, and may add a further modifier to the
 * defender. IsValid turns false once the pool drops below 1.
 */
using System;
using Entities;
using Entities.Attributes;
using Entities.Components;
using Entities.Components.Attack;
using UnityEngine;

namespace Modifiers.Traits
{
    [Serializable]
    public class DefenseModifierTrait : ModifierTrait
    {
        public int AbsorbDamage;
        public AbsoluteRelativeFloat DamageModifier;
        public float ModifierTriggerProbability = 1;
        public AttackType ModifierTriggerAttack = AttackType.All;
        public ModifierConfig Modifier;

        public DefenseModifierTrait() : base()
        {
        }

        public override void ApplyModifier(Modifiable modifiable)
        {
        }

        public override void RemovedModifier(Modifiable modifiable)
        {
        }

        public override void ModifyAttack(AttackData attackData)
        {
        }

        public override void ModifyDefense(AttackData attackData)
        {
            int modifiedDamage = 0;
            if (this.DamageModifier.IsNonZero)
            {
                // Example: damage 40, Relative 0.25 and Absolute 3 give 10 + 3 = 13, with each
                // part truncated separately. With a zero DamageModifier the reduction stays 0.
                modifiedDamage = (int) (attackData.Damage * this.DamageModifier.Relative) +
                                 (int) this.DamageModifier.Absolute;
            }

            if (this.AbsorbDamage > 0)
            {
                // A pool of 8 caps the 13 at 8, leaving the pool at 0 and the damage at 32. When
                // the pool is already 0 or below, no cap applies and the subtraction takes it
                // further down.
                modifiedDamage = Mathf.Min(this.AbsorbDamage, modifiedDamage);
            }

            this.AbsorbDamage -= modifiedDamage;
            attackData.Damage = Math.Max(attackData.Damage - modifiedDamage, 0);

            if (this.Modifier != null && this.ModifierTriggerProbability > UnityEngine.Random.Range(0f, 1f))
            {
                attackData.Target.GetComponent<Modifiable>().AddModifier(this.Modifier);
            }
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

        public override bool IsValid()
        {
            return this.AbsorbDamage >= 1;
        }
    }
}
