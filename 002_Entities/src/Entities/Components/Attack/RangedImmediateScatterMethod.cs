/*
 * Instant ranged attack that lands several hits per shot, each at its own random point near the
 * aim point. Every hit plays the launch effect toward its point, deals damage there and plays the
 * impact effect.
 */
using System;
using Entities.Attributes;
using Missiles;
using UnityEngine;

namespace Entities.Components.Attack
{
    [Serializable]
    public class RangedImmediateScatterMethod : RangedImmediateMethod, IScatteringAttackMethod
    {
        public SingleAttribute MissileCount;
        public SingleAttribute ScatterRange;

        public RangedImmediateScatterMethod(AttackSpeed attackSpeed, Damage damage, Entity entity) : base(attackSpeed, damage, entity)
        {
        }

        public SingleAttribute GetMissileCount()
        {
            return MissileCount;
        }

        public SingleAttribute GetScatterRange()
        {
            return ScatterRange;
        }

        protected override void Fire(Entity target)
        {
            // The count is read again on each iteration. Under Target distribution the target is
            // hit every time, whatever the scattered point; under Splash and Raycast the point
            // decides who is hit.
            for (var i = 0; i < MissileCount.GetModifiedValue(); i++)
            {
                var impactPosition = GetScatterPosition(target.transform.position);
                PlayInitialEffect(impactPosition);
                DistributeDamageToEntities(GetAffectedEntities(target, impactPosition), impactPosition);
                PlayImpactEffect(impactPosition);
            }
        }

        protected override void Fire(Vector3 position)
        {
            for (var i = 0; i < MissileCount.GetModifiedValue(); i++)
            {
                var impactPosition = GetScatterPosition(position);
                PlayInitialEffect(impactPosition);
                DistributeDamageToEntities(GetAffectedEntities(null, impactPosition), impactPosition);
                PlayImpactEffect(impactPosition);
            }
        }

        /// <summary>
        /// A random unit-disc point times a random length from 0 to ScatterRange, so points stay
        /// within ScatterRange and cluster toward the center.
        /// </summary>
        private Vector2 GetScatterPosition(Vector2 around)
        {
            return around + UnityEngine.Random.insideUnitCircle *
                UnityEngine.Random.Range(0f, ScatterRange.GetModifiedValue());
        }
    }
}
