/*
 * Asset for a missile-firing attack. It makes the base config build a RangedMethod, then copies
 * the missile asset, spawn offset and distance, and the random direction and speed flags. The cast
 * throws when CreateMethod yields a type not derived from RangedMethod.
 */
using Entities.Components.Attack;
using UnityEngine;

namespace Entities.Components.Attack.Configs
{
    [CreateAssetMenu(menuName = "AttackMethods/RangedConfig")]
    public class RangedMethodConfig : AttackMethodConfig
    {
        public MissileConfig MissileConfig;
        public Vector2 MissileOffset;
        public bool RandomDirection;
        public bool RandomSpeedVariance;
        /// <summary>
        /// Distance along the aim direction from the attacker to the missile's spawn point;
        /// MissileOffset is added on top.
        /// </summary>
        public float MissileDistance = 1f;

        protected override Components.Attack.AttackMethod CreateMethod(Attributes.AttackSpeed attackSpeed,
            Attributes.Damage damage, Entity entity)
        {
            return new RangedMethod(attackSpeed, damage, entity);
        }

        public override AttackMethod ConfigureMethod(Entity entity)
        {
            var attackMethod = base.ConfigureMethod(entity) as RangedMethod;
            if (attackMethod == null)
            {
                throw new System.Exception(
                    "RangedMethodConfig - ConfigureMethod base implementation did return null or not the expected method type RangedMethod");
            }

            attackMethod.MissileConfig = MissileConfig;
            attackMethod.MissileOffset = MissileOffset;
            attackMethod.RandomDirection = RandomDirection;
            attackMethod.RandomSpeedVariance = RandomSpeedVariance;
            attackMethod.MissileDistance = MissileDistance;

            return attackMethod;
        }
    }
}
