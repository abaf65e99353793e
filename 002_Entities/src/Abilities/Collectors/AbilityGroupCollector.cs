/*
 * Builds the ability groups shown for the current selection. SelectableGroupChanged stores the
 * selected list and the active SelectGroup, then rebuilds. A rebuild clears AbilityGroups and, for
 * each selected entity with an AbilityCollector, merges every showable ability meta into a group
 * keyed by its group key. Single abilities appear only when the active group has exactly one
 * member and contains that selectable; Group abilities require the selectable to be in the active
 * group.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration;
using Control;
using Entities;
using Entities.Buildings.Neutral;
using Entities.Components;
using UnityEngine;

namespace Abilities.Collectors
{
    public class AbilityGroupCollector
    {
        /// <summary>
        /// The last selection passed in; RefreshAbilityGroups rebuilds from this list together with
        /// SelectGroup.
        /// </summary>
        protected readonly List<Selectable> Selectables = new List<Selectable>();
        protected readonly Dictionary<string, AbilityGroup> AbilityGroups = new Dictionary<string, AbilityGroup>();
        protected SelectGroup SelectGroup;

        public Entity GetEntity()
        {
            if (SelectGroup == null) return null;
            // The entity of the active group's first member, or null when there is no group or it
            // is empty.
            return SelectGroup.Get().Any() ? SelectGroup.Get().First().GetEntity() : null;
        }

        public void SelectableGroupChanged(List<Selectable> selectables, SelectGroup selectableGroup)
        {
            Selectables.Clear();
            Selectables.AddRange(selectables);
            SelectGroup = selectableGroup;
            
            RefreshAbilityGroups();
        }

        public void ResetAbilityGroups()
        {
            // Unlike ClearAbilityGroups, this also drops the selection, so Refresh yields nothing
            // until the next SelectableGroupChanged.
            SelectGroup = null;
            Selectables.Clear();
            AbilityGroups.Clear();
        }

        public void RefreshAbilityGroups()
        {
            CreateAbilityGroups(Selectables, SelectGroup);
        }

        public void ClearAbilityGroups()
        {
            AbilityGroups.Clear();
        }

        public AbilityGroup GetDefaultActionGroup()
        {
            // Returns the first group whose IsDefaultSetup is true in dictionary enumeration
            // order; with several defaults, the one returned is not fixed.
            foreach (var keyValuePair in AbilityGroups)
            {
                if (keyValuePair.Value.IsDefaultSetup())
                {
                    return keyValuePair.Value;
                }
            }

            Debug.LogWarning("Could not find default ability");
            return null;
        }

        protected AbilityCollector GetAbilityContainer(Entity entity)
        {
            return entity.GetComponent<AbilityCollector>();
        }

        private void CreateAbilityGroups(List<Selectable> selected, SelectGroup selectGroup)
        {
            ClearAbilityGroups();

            // A null group yields no ability groups, even when selectables are stored.
            if (selectGroup == null) return;
            if (selected.Count > 0)
            {
                for (var index = 0; index < selected.Count; index++)
                {
                    var abilityContainer = GetAbilityContainer(selected[index].GetEntity());
                    if (abilityContainer == null) continue;
                    foreach (var meta in abilityContainer.GetAbilities())
                    {
                        if (meta.GetAbility() == null) continue;
                        if (meta.GetAbility().AbilityGroupable == AbilityGroupable.Single)
                        {
                            // With three members in the group, Single abilities are skipped for
                            // all of them; with one member, they show only if that member is this
                            // selectable.
                            if (selectGroup.Get().Count() != 1) continue;
                            if (!selectGroup.Contains(selected[index])) continue;
                        }

                        // Values other than Single and Group pass without any membership check.
                        if (meta.GetAbility().AbilityGroupable == AbilityGroupable.Group)
                        {
                            if (!selectGroup.Contains(selected[index])) continue;
                        }

                        if (!meta.GetAbility().CanShow(meta)) continue;

                        var key = meta.GetAbilityGroupKey();
                        if (!AbilityGroups.ContainsKey(key))
                        {
                            // CanUse is evaluated only for the first meta under a key; later metas
                            // are only added to the group.
                            AbilityGroups[key] = new AbilityGroup(meta, key, meta.GetAbility().CanUse(meta));
                        }
                        else
                        {
                            AbilityGroups[key].AddMeta(meta);
                        }
                    }
                }
            }
        }

        public Dictionary<string, AbilityGroup> GetAbilityGroups()
        {
            // Returns the live dictionary, which each refresh clears and refills.
            return AbilityGroups;
        }

        public bool ContainsAbilityGroup(AbilityGroup abilityGroup)
        {
            return AbilityGroups.ContainsKey(abilityGroup.Id);
        }
    }
}
