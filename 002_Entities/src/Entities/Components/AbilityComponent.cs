/*
 * Abstract base for components that hold a serialized AbilityMeta list, which AbilityCollector
 * reads through GetAbilities. AddAbilityMeta and RemoveAbilityMeta edit the list and then call the
 * collector so the ability is attached or detached and listeners are notified. The RemoveAbility
 * overloads and RemoveAllAbilities edit only the list.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities;
using UnityEngine;

namespace Entities.Components
{
    [RequireComponent(typeof(AbilityCollector))]
    public abstract class AbilityComponent : EntityComponent
    {
        public List<AbilityMeta> AbilityMeta = new List<AbilityMeta>();

        public virtual List<AbilityMeta> GetAbilities()
        {
            return AbilityMeta;
        }

        public bool HasAbility(IAbility ability)
        {
            return AbilityMeta.Any(meta => meta.GetAbility().Identifier == ability.Identifier);
        }

        public AbilityMeta GetAbilityMeta(string identifier)
        {
            // First throws when no entry has this identifier; HasAbility can be checked
            // beforehand.
            return AbilityMeta.First(meta => meta.GetAbility().Identifier == identifier);
        }

        public virtual void AddAbilityMeta(AbilityMeta meta)
        {
            // Owner is set before AbilityAdded runs, so the meta already points at the collector
            // when it is attached.
            meta.Owner = GetComponent<AbilityCollector>();
            AbilityMeta.Add(meta);

            GetComponent<AbilityCollector>().AbilityAdded(meta);
        }

        public virtual void RemoveAbilityMeta(AbilityMeta meta)
        {
            meta.Owner = GetComponent<AbilityCollector>();
            AbilityMeta.Remove(meta);

            GetComponent<AbilityCollector>().AbilityRemoved(meta);
        }

        public void RemoveAbility(AbilityMeta meta)
        {
            // Unlike RemoveAbilityMeta, this does not call the collector, so nothing is detached
            // or notified.
            AbilityMeta.Remove(meta);
        }

        public void RemoveAbility(IAbility ability)
        {
            var meta = AbilityMeta.FirstOrDefault(
                abilityMeta => abilityMeta.GetAbility().Identifier == ability.Identifier
            );

            if (meta != null) AbilityMeta.Remove(meta);
        }

        public void RemoveAbility(int position)
        {
            // Removes only the first entry at that Position, if any.
            var meta = AbilityMeta.FirstOrDefault(abilityMeta => abilityMeta.Position == position);

            if (meta != null) AbilityMeta.Remove(meta);
        }

        public void RemoveAllAbilities()
        {
            AbilityMeta.Clear();
        }
    }
}
