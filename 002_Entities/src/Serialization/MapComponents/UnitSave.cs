/*
 * Snapshots one unit's identity, placement, vitals, carried resources, veteran abilities,
 * modifiers, commands, abilities, item content, mount and summons, and recreates the unit from
 * that snapshot. Loading runs in stages. PlaceNewUnit builds and places the unit with its own
 * state. RestoreMount and RestoreSummons then link it to other units once every unit exists,
 * because those links are stored only as Uids. Components the unit lacks are skipped in both
 * directions, so their fields keep their defaults.
 */
using System.Collections.Generic;
using System.Linq;
using Abilities;
using Assemblies.Common.Enums;
using Entities;
using Entities.Components;
using Entities.Components.Bars;
using Entities.Components.Control;
using Entities.Units;
using JetBrains.Annotations;
using Objects;
using Services;
using Supplies;
using UnityEngine;

namespace Serialization.MapComponents
{
    public class UnitSave : IStorable
    {
        [Store]
        [UsedImplicitly]
        public string UniqueIdentifier;

        [Store]
        [UsedImplicitly]
        public bool Enabled;

        [Store]
        [UsedImplicitly]
        public string ProductIdentifier;

        [Store]
        [UsedImplicitly]
        public Vector2 Position;

        [Store]
        [UsedImplicitly]
        public int Direction;

        [Store]
        [UsedImplicitly]
        public int CurrentHitpoints;

        [Store]
        [UsedImplicitly]
        public int CurrentEnergypoints;

        [Store]
        [UsedImplicitly]
        public int CurrentExperiencepoints;

        [Store]
        [UsedImplicitly]
        public int Wood;

        [Store]
        [UsedImplicitly]
        public int Gold;

        /// <summary>
        /// Uid of the entity held by this unit's Mount component, or null when there is none.
        /// </summary>
        [Store]
        [UsedImplicitly]
        public string Mounted;

        [Store]
        [UsedImplicitly]
        public List<string> VeteranAbilities = new List<string>();

        [Store]
        [UsedImplicitly]
        public List<ModifierSave> Modifiers = new List<ModifierSave>();

        [Store]
        [UsedImplicitly]
        public CommandedSave Commanded;

        [Store]
        [UsedImplicitly]    
        public AbilitiesSave Abilities;

        [Store]
        [UsedImplicitly]
        public bool HoldPosition;

        /// <summary>
        /// Names of the prefabs in the unit's item container, resolved back through the asset
        /// provider on load.
        /// </summary>
        [Store]
        [UsedImplicitly]
        public List<string> itemContainerContent = new List<string>();

        /// <summary>
        /// Each entry has the form "uid#seconds"; it is built in the constructor and parsed by
        /// RestoreSummons.
        /// </summary>
        [Store]
        [UsedImplicitly]
        public List<string> Summons = new List<string>();

        public UnitSave()
        {
        }

        public UnitSave(Unit unit)
        {
            UniqueIdentifier = unit.Uid;
            Enabled = unit.gameObject.activeInHierarchy;
            ProductIdentifier = unit.ID;
            Position = unit.transform.position;
            Direction = (int)unit.GetComponent<Animated>().GetDirection();

            var healthy = unit.GetComponent<Healthy>();
            if (healthy != null)
            {
                CurrentHitpoints = healthy.CurrentHitpoints;
            }

            var energized = unit.GetComponent<Energized>();
            if (energized != null)
            {
                CurrentEnergypoints = energized.CurrentEnergy;
            }

            var experienced = unit.GetComponent<Experienced>();
            if (experienced != null)
            {
                CurrentExperiencepoints = experienced.ExperiencePoints;
            }

            var resContainer = unit.GetComponent<ResourceCollector>();
            if (resContainer != null)
            {
                Gold = resContainer.GetResourceCarrying(EResourceType.Gold);
                Wood = resContainer.GetResourceCarrying(EResourceType.Wood);
            }

            var attacker = unit.GetComponent<Attacker>();
            if (attacker != null)
            {
                HoldPosition = attacker.Hold;
            }

            var veteran = unit.GetComponent<Veteran>();
            if (veteran != null)
            {
                // Only the ability identifiers are kept, and SetVeteranAbilities receives them
                // back on load.
                VeteranAbilities.AddRange(from am in veteran.GetVeteranAbilities() select am.GetAbility().Identifier);
            }

            var mountable = unit.GetComponent<Mount>();
            if (mountable != null && mountable.Mounted != null)
            {
                Mounted = mountable.Mounted.Uid;
            }

            var modifiable = unit.GetComponent<Modifiable>();
            if (modifiable != null)
            {
                // Modifiable is enumerated as key/value pairs, each becoming one ModifierSave that
                // OnAwakeRestoreModifier replays on load.
                Modifiers.AddRange(
                    from keyValuePair in modifiable
                    select new ModifierSave(keyValuePair.Key, keyValuePair.Value)
                );
            }

            Commanded = new CommandedSave(unit.GetComponent<Commanded>());

            // Abilities are not applied by PlaceNewUnit; they are set up later through
            // UnitsSave.OnStartSetupAbilities.
            Abilities = new AbilitiesSave(unit);

            var itemC = unit.GetComponent<Objects.ItemContainer>();
            if (itemC != null)
            {
                itemContainerContent.AddRange(from go in itemC.Content where go != null select go.name);
            }

            var summoner = unit.GetComponent<Summoner>();
            if (summoner != null)
            {
                foreach (var summon in summoner.Summons)
                {
                    var summonDeath = summon.GetComponent<Temporary>();
                    // Remaining lifetime is rounded up to whole seconds, so 3.2 s becomes "uid#4".
                    // A summon with no Temporary component is stored with 0.
                    Summons.Add(string.Format("{0}#{1}", summon.Uid, (summonDeath != null ? Mathf.CeilToInt(summonDeath.ReminingTime) : 0)));
                }
            }
        }

        public Unit PlaceNewUnit(Maps.Map map, Player player)
        {
            var unitProduct = ZallaraGameAssetProvider.Default.GetUnitProductWithIdentifier(ProductIdentifier);

            unitProduct = unitProduct ? unitProduct : ZallaraGameAssetProvider.Default.GetHeroProductWithIdentifier(ProductIdentifier);

            // A missing product returns null; UnitsSave leaves such units out of everything that
            // follows.
            if (unitProduct == null)
            {
                Debug.LogErrorFormat("UnitSave - unit product with ID '{0}' not found, will not restore this unit.", ProductIdentifier);
                return null;
            }

            var unit = unitProduct.Create(null);
            // A null player, as from an unmatched name in UnitsSave, leaves ownership as Create
            // set it.
            if (player != null)
            {
                unit.GetComponent<Loyal>().SetPlayerBeforeStart(player);
            }
            unit.gameObject.SetActive(Enabled);
            unit.GetComponent<Animated>().SetDirection((Direction)Direction);

            var healthy = unit.GetComponent<Healthy>();
            if (healthy != null)
            {
                healthy.ChangeHitpoints(CurrentHitpoints, true);
            }

            var energized = unit.GetComponent<Energized>();
            if (energized != null)
            {
                energized.ChangeEnergy(CurrentEnergypoints, true);
            }

            var experienced = unit.GetComponent<Experienced>();
            if (experienced != null)
            {
                experienced.ExperiencePoints = CurrentExperiencepoints;
            }

            var resContainer = unit.GetComponent<ResourceCollector>();
            if (resContainer != null)
            {
                // Amounts are added to whatever the newly created unit already carries, not
                // assigned.
                resContainer.AddResourceCarrying(EResourceType.Gold, Gold);
                resContainer.AddResourceCarrying(EResourceType.Wood, Wood);
            }

            var attacker = unit.GetComponent<Attacker>();
            if (attacker != null)
            {
                attacker.Hold = HoldPosition;
            }

            var veteran = unit.GetComponent<Veteran>();
            if (veteran != null)
            {
                veteran.SetVeteranAbilities(VeteranAbilities);
            }

            var modifiable = unit.GetComponent<Modifiable>();
            if (modifiable != null)
            {
                foreach (var modifier in Modifiers)
                {
                    modifier.OnAwakeRestoreModifier(modifiable);
                }
            }

            // An ItemContainer is added when the unit lacks one but the save has content.
            // Unresolved prefab names are dropped.
            if (itemContainerContent != null && itemContainerContent.Count > 0)
            {
                var container = unit.GetComponent<Objects.ItemContainer>();
                if (container == null)
                {
                    container = unit.gameObject.AddComponent<Objects.ItemContainer>();
                }

                var prefabs = from p in itemContainerContent
                              select ZallaraGameAssetProvider.Default.GetPlaceablePrefabNamed(p);

                container.SetContent((from pp in prefabs
                                      where pp != null
                                      select pp.gameObject));
            }

            // The saved Uid replaces the new unit's own, and RestoreMount, RestoreSummons and
            // UnitsSave match units to their saves by it.
            unit.Uid = UniqueIdentifier;

            map.Place(unit, Position, false);

            return unit;
        }

        public void RestoreMount(Entity unit, IEnumerable<Entity> placedUnits)
        {
            if (unit == null) return;

            var mountable = unit.GetComponent<Mount>();
            if (mountable != null && !string.IsNullOrEmpty(Mounted))
            {
                // The mounted entity is searched only among placedUnits, which is why this runs
                // after every unit has been placed.
                mountable.MountEntity(placedUnits.FirstOrDefault(pu => pu.Uid == Mounted));
            }
        }

        public void RestoreSummons(Entity unit, IEnumerable<Entity> placedUnits)
        {
            // Returns early when the unit was not placed or had no summons.
            if (unit == null || Summons.Count == 0) return;

            var summoner = unit.GetComponent<Summoner>();
            if (summoner != null)
            {
                foreach (var summon in Summons)
                {
                    var splitted = summon.Split('#');
                    // Entries that do not split into exactly two parts are skipped, as are summons
                    // whose Uid is not among placedUnits. int.Parse throws when the second part is
                    // not an integer.
                    if (splitted.Length != 2) continue;

                    var summonEntity = placedUnits.FirstOrDefault(pu => pu.Uid == splitted[0]);
                    if (summonEntity == null) continue;

                    var timerCount = int.Parse(splitted[1]);

                    // CeilToInt on an int leaves the value unchanged, so the stored seconds pass
                    // through as saved.
                    summoner.AddSummon(summonEntity, Mathf.CeilToInt(timerCount));
                }
            }
        }
    }
}
