/*
 * Serializable attack add-on set up in the inspector with a target validator, a target modifier,
 * an attack type, an impact effect and an optional missile. Hit applies the modifier to the
 * attack's target only when both the validator and the modifier accept it for the attacker's
 * player. It then overrides the attack's type unless the enchantment's type is All.
 */
using Animations;
using Assemblies.Common.Enums;
using Abilities;
using Effects;
using Entities.Components.Attack.Configs;
using JetBrains.Annotations;
using Modifiers;
using Missiles;
using Services;
using UnityEngine;

namespace Entities.Components.Attack
{
    [System.Serializable]
    public class AttackEnchantment
    {
        [SerializeField] public TargetValidator TargetValidator;
        [SerializeField] public ModifierConfig TargetModifier;
        [SerializeField] public AttackType AttackType = AttackType.All;
        [SerializeField] public EffectConfig ImpactEffect;
        [SerializeField] public MissileConfig MissileConfig;

        public bool HasMissile()
        {
            return MissileConfig != null;
        }

        public Missile GetMissile()
        {
            // Missiles come from the shared MissilePool keyed by MissileConfig; HasMissile reports
            // whether one is configured.
            return MissilePool.Default.GetMissile(MissileConfig);
        }

        public void Enchant(AttackMethod method)
        {
        }

        public void Disenchant(AttackMethod method)
        {
        }

        public bool ValidateAttack(Entity target)
        {
            return true;
        }

        public bool ValidateAttack(Vector2 targetPosition)
        {
            return true;
        }

        public void Hit(Entity entity, AttackData attackData)
        {
            // All four checks must pass; the attacker's player is read from the Loyal component on
            // entity, and the target must carry Modifiable to receive the modifier.
            if (
                TargetValidator != null &&
                TargetValidator.ValidateTarget(
                    entity.GetComponent<Loyal>().Player,
                    attackData.Target,
                    AttackType
                ) &&
                TargetModifier != null &&
                TargetModifier.ValidateTarget(
                    entity.GetComponent<Loyal>().Player,
                    attackData.Target
                )
            )
            {
                attackData.Target.GetComponent<Modifiable>().AddModifier(TargetModifier);
            }

            // All means no override, so the incoming type is kept; this step runs whether or not
            // the modifier was applied.
            if (AttackType != AttackType.All)
            {
                attackData.AttackType = AttackType;
            }
        }
    }
}
