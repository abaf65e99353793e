/*
 * Gathers the AbilityMeta lists of every AbilityComponent on the same GameObject and attaches
 * abilities to the entity. On Awake it attaches those that are not levelable or already above
 * level 0. ActivateAbility raises a level-0 ability to its first level and attaches it. Each
 * attach or detach posts AbilityGroupManager.UpdateAbilitiesNotification carrying this entity.
 * GetAbilities rebuilds the combined list on every call.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Abilities;
using Services;

namespace Entities.Components
{
    public class AbilityCollector : EntityComponent
    {
        public void Awake()
        {
            var abilities = GetAbilities();

            foreach (var abilityMeta in abilities)
            {
                // Levelable abilities at level 0 stay unattached here until ActivateAbility is
                // called for them.
                if (abilityMeta == null || abilityMeta.GetAbility() == null) continue;
                if (!abilityMeta.IsLevelable() || abilityMeta.Level > 0)
                {
                    AbilityAdded(abilityMeta);
                }
            }
        }

        public void ActivateAbility(IAbility ability)
        {
            // Matching is by Identifier rather than by reference, so the first entry in component
            // order wins.
            var abilityMeta = GetAbilities().FirstOrDefault(meta => meta.GetAbility().Identifier == ability.Identifier);

            if (abilityMeta == null)
            {
                return;
            }

            // An already leveled ability keeps its level but is attached again, which also reposts
            // the notification.
            if (abilityMeta.Level <= 0)
            {
                abilityMeta.IncreaseLevel();
            }

            AbilityAdded(abilityMeta);
        }

        public void AbilityAdded(AbilityMeta abilityMeta)
        {
            if (abilityMeta == null || abilityMeta.GetAbility() == null)
            {
                Debug.LogFormat("AbilityCollector - AbilityAdded abilityMeta is null for {0} ", name);
                return;
            }

            abilityMeta.Attach(GetComponent<AbilityCollector>());

            // The sender is null; listeners identify the entity through the parameters object.
            NotificationCenter.Default.PostNotification(
                "AbilityGroupManager.UpdateAbilitiesNotification",
                null,
                new AbilityGroupManager.UpdateAbilitiesParameters(GetEntity())
            );
        }

        public void AbilityRemoved(AbilityMeta abilityMeta)
        {
            if (abilityMeta == null || abilityMeta.GetAbility() == null)
            {
                Debug.LogFormat(
                    "AbilityCollector - AbilityAdded abilityMeta is null for {0} ",
                    name
                );
                return;
            }

            abilityMeta.Detach(GetComponent<AbilityCollector>());

            NotificationCenter.Default.PostNotification(
                "AbilityGroupManager.UpdateAbilitiesNotification",
                null,
                new AbilityGroupManager.UpdateAbilitiesParameters(GetEntity())
            );
        }

        public List<AbilityMeta> GetAbilities()
        {
            var list = new List<AbilityMeta>();

            var abilityComponents = GetComponents<AbilityComponent>();

            foreach (var abilityComponent in abilityComponents)
            {
                list.AddRange(abilityComponent.GetAbilities());
            }

            // Owner is reassigned on every call, so any returned meta points at this collector.
            list.ForEach(meta => meta.Owner = this);
            return list;
        }

        public AbilityMeta GetAbilityMeta(IAbility ability)
        {
            foreach (var meta in GetAbilities())
            {
                // Returns the first Identifier match in component order, or null when nothing
                // matches.
                if (meta.GetAbility().Identifier == ability.Identifier) return meta;
            }

            return null;
        }
    }
}
