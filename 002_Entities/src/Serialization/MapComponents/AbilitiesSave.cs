/*
 * Captures the cooldown state of an entity's active abilities and later writes it back onto a
 * restored entity. The constructor walks every AbilityComponent on the entity and records one
 * AbilityMetaSave for each active ability. OnStartetupAbilities walks the same components on the
 * restored entity and hands each ability meta to the saved entry with the same identifier, which
 * then applies the stored cooldown itself.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Entities;
using Entities.Components;

namespace Serialization.MapComponents
{
    public class AbilitiesSave : IStorable
    {
        [Store, JetBrains.Annotations.UsedImplicitly]
        public List<AbilityMetaSave> Abilities = new List<AbilityMetaSave>();

        public AbilitiesSave() { }

        public AbilitiesSave(Entity entity)
        {
            // An entity whose game object is inactive in the hierarchy yields an empty list, so
            // nothing will be restored for it.
            if (!entity.gameObject.activeInHierarchy)
            {
                return;
            }

            AbilityComponent[] abilityComponents = entity.GetComponents<AbilityComponent>();
            foreach (AbilityComponent abilityComponent in abilityComponents)
            {
                IEnumerable<AbilityMeta> abilities = abilityComponent.GetAbilities();
                foreach (AbilityMeta abilityMeta in abilities)
                {
                    // Inactive abilities are skipped, so only active ones get an entry.
                    if (!abilityMeta.Active)
                    {
                        continue;
                    }
                    Abilities.Add(new AbilityMetaSave(abilityMeta));
                }
            }
        }

        public void OnStartetupAbilities(Entity entity)
        {
            AbilityComponent[] abilityComponents = entity.GetComponents<AbilityComponent>();
            foreach (AbilityComponent abilityComponent in abilityComponents)
            {
                IEnumerable<AbilityMeta> abilities = abilityComponent.GetAbilities();
                foreach (AbilityMeta abilityMeta in abilities)
                {
                    // Matching is by identifier, and if two saved entries share one, the first
                    // wins; abilities with no saved entry keep their current state.
                    AbilityMetaSave abilityMetaSave = Abilities.FirstOrDefault(abilityMetaSave =>
                        abilityMetaSave.Identifier == abilityMeta.GetAbility().Identifier);

                    if (abilityMetaSave == null)
                    {
                        continue;
                    }
                    abilityMetaSave.OnAwakeSetupMeta(abilityMeta);
                }
            }
        }
    }
}
