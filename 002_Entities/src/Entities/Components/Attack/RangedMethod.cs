/*
 * Ranged attack that launches missiles and resolves damage only when they land. Attack fires any
 * SecondaryAttack first. Fire then spawns a missile in front of the attacker and hands it the
 * owner's player, the target or point, the attack type, and MissileImpact as the callback.
 * MissileImpact runs the shared AttackMethod distribution at the reported hit. OnStart prepares
 * the pool for MissileConfig ahead of use.
 */
using System;
using Entities.Attributes;
using Entities.Components.Attack.Configs;
using JetBrains.Annotations;
using Maps;
using Missiles;
using Services;
using UnityEngine;
using UnityEngine.Serialization;

namespace Entities.Components.Attack
{
    [Serializable]
    public class RangedMethod : AttackMethod
    {
        [SerializeField]
        public MissileConfig MissileConfig;
        [SerializeField]
        public Vector2 MissileOffset;
        [SerializeField]
        public float MissileDistance;
        [SerializeField]
        public bool RandomDirection;
        [SerializeField]
        public bool RandomSpeedVariance;

        public RangedMethod(AttackSpeed attackSpeed, Damage damage, Entity entity) : base(attackSpeed, damage, entity)
        {
        }

        public override void OnStart()
        {
            if (MissilePool.Default != null)
                MissilePool.Default.PoolMissilesForConfig(MissileConfig);
        }

        public override void Attack(Entity target)
        {
            if (SecondaryAttack != null)
                SecondaryAttack.Attack(target);

            Fire(target);
        }

        public override void Attack(Vector3 position)
        {
            if (SecondaryAttack != null)
                SecondaryAttack.Attack(position);

            Debug.Log(SecondaryAttack);

            Fire(position);
        }

        protected Missile GetMissile()
        {
            // An enchantment that carries a missile replaces the configured one; otherwise
            // MissilePool.Default must exist.
            return IsEnchanted() && GetEnchantment().HasMissile()
                ? GetEnchantment().GetMissile()
                : MissilePool.Default.GetMissile(MissileConfig);
        }

        protected Missile SpawnMissile(UnityEngine.Vector2 towards)
        {
            var missile = GetMissile();
            missile.transform.position = Entity.transform.position +
                                     (Vector3)GetDirection(towards) * MissileDistance + (Vector3)MissileOffset;
            
            if (RandomSpeedVariance)
            {
                // 1/AdjustedSpeed is the move speed: 15 plus a roll of 1.3 gives 16.3, which is
                // stored back as 1/16.3. A roll that leaves zero or less keeps the old value.
                var inverseSpeed = 1 / missile.AdjustedSpeed + UnityEngine.Random.Range(-2f, 2f);
                if (inverseSpeed > 0f)
                    missile.AdjustedSpeed = 1f / inverseSpeed;
            }

            return missile;
        }

        /// <summary>
        /// The owner must have a Loyal component, whose Player is handed to the missile.
        /// </summary>
        protected virtual void Fire(Entity target)
        {
            var spawnedMissile = SpawnMissile(target.transform.position);

            spawnedMissile.FireOn(base.Entity.GetComponent<Loyal>().Player, target,
                AttackType, MissileImpact, RandomDirection);
        }

        protected virtual void Fire(Vector3 position)
        {
            var spawnedMissile = SpawnMissile(position);

            spawnedMissile.FireOn(base.Entity.GetComponent<Loyal>().Player, (Vector2)position,
                AttackType, MissileImpact, RandomDirection);
        }

        /// <summary>
        /// Damage is rolled and distributed at impact time, using the target and position the
        /// missile reports.
        /// </summary>
        [UsedImplicitly]
        protected void MissileImpact(MissileImpact impact)
        {
            DistributeDamageToEntities(GetAffectedEntities(impact.Target, impact.Position), impact.Position);
        }
    }
}
