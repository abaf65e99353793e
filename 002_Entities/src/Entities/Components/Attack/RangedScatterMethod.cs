/*
 * Fires MissileCount missiles per shot instead of one. It reuses RangedMethod's spawning and
 * impact handling, so only the destination differs from missile to missile.
 */
using System;
using Entities.Attributes;
using Missiles;
using UnityEngine;

namespace Entities.Components.Attack
{
    [Serializable]
    public class RangedScatterMethod : RangedMethod, IScatteringAttackMethod
    {
        public SingleAttribute MissileCount;

        public SingleAttribute ScatterRange;

        public RangedScatterMethod(AttackSpeed attackSpeed, Damage damage, Entity entity) : base(attackSpeed, damage, entity)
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

        /// <summary>
        /// Each missile spawns aimed at the target but flies to its own scattered point; the
        /// secondary attack is left to RangedMethod.Attack, which fires it once.
        /// </summary>
        protected override void Fire(Entity target)
        {
            // The count and the target's position are read again on each iteration. Each missile
            // is fired at a position, through the Vector2 form of FireOn, not at the entity.
            for (var i = 0; i < MissileCount.GetModifiedValue(); i++)
            {
                var spawnedMissile = SpawnMissile(target.transform.position);
                spawnedMissile.FireOn(base.Entity.GetComponent<Loyal>().Player, GetScatterPosition(target.transform.position),
                    AttackType, MissileImpact, RandomDirection);
            }
        }

        /// <summary>
        /// Same as the entity form, with a fixed point serving as both the spawn aim and the
        /// scatter center.
        /// </summary>
        protected override void Fire(Vector3 position)
        {
            for (var i = 0; i < MissileCount.GetModifiedValue(); i++)
            {
                var spawnedMissile = SpawnMissile(position);
                spawnedMissile.FireOn(base.Entity.GetComponent<Loyal>().Player, GetScatterPosition(position),
                    AttackType, MissileImpact, RandomDirection);
            }
        }

        /// <summary>
        /// A unit-disc direction times a random length from 0 to ScatterRange, so points lie within
        /// ScatterRange and gather toward the center. For example, (0.5,0) times 2 gives an offset
        /// of (1,0).
        /// </summary>
        private Vector2 GetScatterPosition(Vector2 around)
        {
            return around + UnityEngine.Random.insideUnitCircle *
                UnityEngine.Random.Range(0f, ScatterRange.GetModifiedValue());
        }
    }
}
