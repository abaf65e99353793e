/*
 * Asset for an instant ranged attack. It makes the base config build a RangedImmediateMethod, then
 * copies the launch and impact effect settings onto it. The cast after base.ConfigureMethod throws
 * when a subclass's CreateMethod returns a type not derived from RangedImmediateMethod.
 */
using Effects;
using UnityEngine;

namespace Entities.Components.Attack.Configs
{
    [CreateAssetMenu(menuName = "AttackMethods/RangedImmediateConfig")]
    public class RangedImmediateMethodConfig : AttackMethodConfig
    {
        public Vector2 InitialEffectOffset;
        /// <summary>
        /// Distance from the attacker, along the aim direction, at which the launch effect appears.
        /// </summary>
        public float InitialEffectDistance = 1f;
        public EffectConfig InitialEffect;
        public EffectConfig ImpactEffect;

        protected override Components.Attack.AttackMethod CreateMethod(Attributes.AttackSpeed attackSpeed,
            Attributes.Damage damage, Entity entity)
        {
            return new RangedImmediateMethod(attackSpeed, damage, entity);
        }

        public override AttackMethod ConfigureMethod(Entity entity)
        {
            // Base fields, Init and any SecondaryAttack are already set up before the effect
            // fields below are copied.
            var attackMethod = base.ConfigureMethod(entity) as Components.Attack.RangedImmediateMethod;
            if (attackMethod == null)
            {
                throw new System.Exception(
                    "RangedMethodConfig - ConfigureMethod base implementation did return null or not the expected method type RangedMethod");
            }

            attackMethod.ImpactEffect = ImpactEffect;
            attackMethod.InitialEffect = InitialEffect;
            attackMethod.InitialEffectOffset = InitialEffectOffset;
            attackMethod.InitialEffectDistance = InitialEffectDistance;

            return attackMethod;
        }
    }
}
