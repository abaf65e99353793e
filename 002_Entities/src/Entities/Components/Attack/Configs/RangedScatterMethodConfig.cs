/*
 * Asset for a ranged attack that fires several missiles per shot at scattered points. It adds the
 * missile count and the scatter radius to a RangedScatterMethod built by RangedMethodConfig.
 */
using UnityEngine;

namespace Entities.Components.Attack.Configs
{
    [CreateAssetMenu(menuName = "AttackMethods/RangedScatterConfig")]
    public class RangedScatterMethodConfig : RangedMethodConfig
    {
        public Attributes.SingleAttribute MissileCount;
        public Attributes.SingleAttribute ScatterRange;

        protected override Components.Attack.AttackMethod CreateMethod(Attributes.AttackSpeed attackSpeed,
            Attributes.Damage damage, Entity entity)
        {
            return new RangedScatterMethod(attackSpeed, damage, entity);
        }

        public override AttackMethod ConfigureMethod(Entity entity)
        {
            var attackMethod = base.ConfigureMethod(entity) as RangedScatterMethod;
            if (attackMethod == null)
            {
                throw new System.Exception(
                    "RangedScatterMethodConfig - ConfigureMethod base implementation did return null or not the expected method type RangedScatterMethod");
            }

            // Fresh attributes are built from the asset's current modified values, so each built
            // method can be modified on its own.
            attackMethod.MissileCount = new Attributes.SingleAttribute(MissileCount.GetModifiedValue());
            attackMethod.ScatterRange = new Attributes.SingleAttribute(ScatterRange.GetModifiedValue());

            return attackMethod;
        }
    }
}
