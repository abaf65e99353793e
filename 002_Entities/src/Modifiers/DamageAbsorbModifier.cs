/*
 * A shield modifier that plays an optional pooled effect while it is applied. On defense it takes
 * a share of incoming damage out of a limited AbsorbDamage pool. IsValid turns false once the pool
 * falls below 1.
 */
using Effects;
using Entities;
using Entities.Components;
using Entities.Components.Attack;
using JetBrains.Annotations;
using UnityEngine;

namespace Modifiers
{
    [UsedImplicitly]
    public class DamageAbsorbModifier : Modifier
    {
        /// <summary>
        /// The remaining absorb pool, which ModifyDefense spends down.
        /// </summary>
        public int AbsorbDamage;

        public float ReductionRate;

        private Effect _effect;
        public EffectConfig EffectConfig;

        public override Effect Effect
        {
            get { return _effect; }
        }

        public override void ApplyModifier(Modifiable modifiable)
        {
            if (EffectConfig != null)
            {
                _effect = EffectPool.Default.GetEffect(EffectConfig, modifiable.gameObject);
                _effect.Play();
            }
        }

        public override void RemovedModifier(Modifiable modifiable)
        {
            EffectPool.Default.ReturnEffect(_effect);
        }

        public override void ModifyAttack(AttackData attackData)
        {
        }

        /// <summary>
        /// The absorbed amount is floor(damage × ReductionRate), capped by the pool. With damage
        /// 50, rate 0.4 and pool 15: floor(20) = 20, capped to 15, so the pool becomes 0 and the
        /// damage 35.
        /// </summary>
        public override void ModifyDefense(AttackData attackData)
        {
            var value = Mathf.FloorToInt(attackData.Damage * ReductionRate);
            value = Mathf.Min(AbsorbDamage, value);
            AbsorbDamage -= value;

            attackData.Damage = System.Math.Max(attackData.Damage - value, 0);
        }

        public override bool IsValid()
        {
            return AbsorbDamage >= 1;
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
    }
}
