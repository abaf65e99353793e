/*
 * Stores one ability's identifier and its cooldown as a percentage read through the ability
 * itself, and on load reapplies that percentage to a matching active ability meta.
 */
using Abilities;
using Entities.Components;

namespace Serialization.MapComponents
{
    public class AbilityMetaSave : IStorable
    {
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public string Identifier;

        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public float CooldownPercentage;

        public AbilityMetaSave() { }

        public AbilityMetaSave(AbilityMeta abilityMeta)
        {
            IAbility ability = abilityMeta.GetAbility();
            Identifier = ability.Identifier;
            CooldownPercentage = ability.GetCooldownPercentage(abilityMeta);
        }

        public void OnAwakeSetupMeta(AbilityMeta abilityMeta)
        {
            // A meta whose ability has a different identifier, or that is inactive, is left
            // untouched.
            if (abilityMeta.GetAbility().Identifier != Identifier || !abilityMeta.Active)
            {
                return;
            }
            abilityMeta.GetAbility().SetCooldownPercentage(abilityMeta, CooldownPercentage);
        }
    }
}
