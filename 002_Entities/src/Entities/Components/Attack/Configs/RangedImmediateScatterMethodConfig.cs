/*
 * Asset for an instant attack that hits several scattered points per shot. It builds a
 * RangedImmediateScatterMethod through the inherited configuration and adds the shot count and the
 * scatter radius.
 */
using Effects;
using UnityEngine;

namespace Entities.Components.Attack.Configs
{
    [CreateAssetMenu(menuName = "AttackMethods/RangedImmediateScatterConfig")]
    public class RangedImmediateScatterMethodConfig : RangedImmediateMethodConfig
    {
        public Attributes.SingleAttribute MissileCount;
        public Attributes.SingleAttribute ScatterRange;

        protected override Components.Attack.AttackMethod CreateMethod(Attributes.AttackSpeed attackSpeed,
            Attributes.Damage damage, Entity entity)
        {
            return new RangedImmediateScatterMethod(attackSpeed, damage, entity);
        }

        public override AttackMethod ConfigureMethod(Entity entity)
        {
            // The parent's cast to RangedImmediateMethod succeeds because the scatter method
            // derives from it.
            var attackMethod = base.ConfigureMethod(entity) as RangedImmediateScatterMethod;
            if (attackMethod == null)
            {
                throw new System.Exception(
                    "RangedScatterMethodConfig - ConfigureMethod base implementation did return null or not the expected method type RangedScatterMethod");
            }

            // Each method gets a new attribute that holds the asset attribute's current modified
            // value, so modifiers applied later to either one leave the other alone.
            attackMethod.MissileCount = new Attributes.SingleAttribute(MissileCount.GetModifiedValue());
            attackMethod.ScatterRange = new Attributes.SingleAttribute(ScatterRange.GetModifiedValue());

            return attackMethod;
        }
    }
}
