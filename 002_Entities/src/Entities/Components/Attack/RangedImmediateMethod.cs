/*
 * Ranged attack without a projectile. Each shot plays a launch effect near the attacker, turned
 * toward the aim point, applies damage at that point at once, then plays an impact effect there.
 * Both Attack overrides go straight to Fire, so the base path, including SecondaryAttack, is not
 * run from here.
 */
using Entities.Attributes;
using Effects;
using UnityEngine;

namespace Entities.Components.Attack
{
    public class RangedImmediateMethod : AttackMethod
    {
        public Vector2 InitialEffectOffset;
        public float InitialEffectDistance;
        public EffectConfig InitialEffect;
        public EffectConfig ImpactEffect;

        public RangedImmediateMethod(AttackSpeed attackSpeed, Damage damage, Entity entity) : base(attackSpeed, damage,
            entity)
        {
        }

        public override void OnStart()
        {
        }

        public override void Attack(Entity target)
        {
            Fire(target);
        }

        public override void Attack(Vector3 position)
        {
            Fire(position);
        }

        /// <summary>
        /// The effect sits InitialEffectDistance along the aim direction plus InitialEffectOffset:
        /// attacker at (0,0), aim (3,4), distance 1 and offset (0,0.5) give (0.6,1.3). SignedAngle
        /// from up, -36.87 degrees here, turns the effect's up axis toward the aim point.
        /// </summary>
        protected void PlayInitialEffect(Vector2 towards)
        {
            if (InitialEffect != null)
            {
                var effect = EffectPool.Default.GetEffect(InitialEffect,
                    (Vector2)(Entity.transform.position + GetDirection(towards) * InitialEffectDistance + (Vector3)InitialEffectOffset), false);
                var angle = UnityEngine.Vector2.SignedAngle(UnityEngine.Vector2.up,
                    towards - (Vector2)Entity.transform.position);
                effect.transform.eulerAngles = new Vector3(0, 0, angle);
                effect.Play();
            }
        }

        protected void PlayImpactEffect(Vector2 position)
        {
            if (ImpactEffect != null)
            {
                var effect = EffectPool.Default.GetEffect(ImpactEffect, position, false);
                effect.Play();
            }
        }

        /// <summary>
        /// The target must be non-null; its position serves as both the aim point and the impact
        /// point.
        /// </summary>
        protected virtual void Fire(Entity target)
        {
            PlayInitialEffect(target.transform.position);

            DistributeDamageToEntities(GetAffectedEntities(target, target.transform.position), target.transform.position);
            PlayImpactEffect(target.transform.position);
        }

        protected virtual void Fire(Vector3 position)
        {
            PlayInitialEffect(position);

            DistributeDamageToEntities(GetAffectedEntities(null, position), position);
            PlayImpactEffect(position);
        }
    }
}
