/*
 * Captures the map's scene state into lists of per-object save records, and rebuilds that state
 * from them on load. The constructor walks the live map, object pools and selection manager and
 * fills one list per object kind. OnAwakeSetupMap replays those lists in a fixed order. It gathers
 * every recreated unit and building into one entity list, which later steps use to resolve
 * references by Uid. The order matters: buildings, rally points, formation anchors, commanders and
 * shortcut groups can only find their targets once the entities they point to are in that list.
 */
using System.Collections.Generic;
using System.Linq;
using Control;
using Entities;
using Entities.Buildings;
using Entities.Buildings.Neutral;
using Entities.Components;
using Entities.Components.Control;
using Entities.Units;
using Fow;
using JetBrains.Annotations;
using Maps;
using Objects;
using Pathfinding.Formation;
using Placeables.Components;
using Serialization.MapComponents;
using Services;
using UnityEngine;

namespace Serialization.MainComponents
{
    public class MapSave : IStorable
    {
        [UsedImplicitly, Store] public readonly List<TreeSave> Trees = new List<TreeSave>();
        [UsedImplicitly, Store] public readonly List<BuildingsSave> Buildings = new List<BuildingsSave>();
        [UsedImplicitly, Store] public readonly List<UnitsSave> Units = new List<UnitsSave>();
        [UsedImplicitly, Store] public readonly List<CorpseSave> Corpses = new List<CorpseSave>();
        [UsedImplicitly, Store] public readonly List<InteractiveSave> Interactives = new List<InteractiveSave>();
        [UsedImplicitly, Store] public readonly List<OpenableSave> Openables = new List<OpenableSave>();
        [UsedImplicitly, Store] public readonly List<PickableSave> Pickables = new List<PickableSave>();
        [UsedImplicitly, Store] public readonly List<ItemContainerSave> ItemContainers = new List<ItemContainerSave>();
        [UsedImplicitly, Store] public readonly List<FormationAnchorSave> FormationAnchors = new List<FormationAnchorSave>();
        [UsedImplicitly, Store] public readonly List<ShortcutGroupSave> ShortcutGroups = new List<ShortcutGroupSave>();
        /// <summary>
        /// Stays null when the map has no FogOfWar component or it is not active and enabled at
        /// save time.
        /// </summary>
        [UsedImplicitly, Store] public readonly byte[] FogOfWar;

        public MapSave()
        {
        }

        /// <summary>
        /// Fills every list from the current scene; the players list decides how units and
        /// buildings are grouped.
        /// </summary>
        public MapSave(Map map, List<Player> players)
        {
            // Trees
            foreach (ResourceTree rt in map.TreeParentTransform.GetComponentsInChildren<ResourceTree>(true))
            {
                Trees.Add(new TreeSave(rt));
            }

            // Units
            List<Unit> allUnits = ZallaraGameAssetProvider.Default.FindAllInActiveScene<Unit>();
            foreach (Player player in players)
            {
                // One UnitsSave per player, holding only that player's living units. A unit that
                // no player in the list owns is not stored.
                Units.Add(new UnitsSave(player, allUnits.Where(u => u.IsAlive && player.IsOwned(u.GetComponent<Loyal>()))));
            }

            // Corpses
            IEnumerable<Corpse> corpses = CorpsePool.Default.transform.GetComponentsInChildren<Corpse>()
                .Where(c => c.gameObject.activeInHierarchy);
            foreach (Corpse corpse in corpses)
            {
                Corpses.Add(new CorpseSave(corpse));
            }

            // Buildings
            List<Building> allBuildings = ZallaraGameAssetProvider.Default.FindAllInActiveScene<Building>();
            foreach (Player player in players)
            {
                Buildings.Add(new BuildingsSave(player, allBuildings.Where(b => b.IsAlive && player.IsOwned(b.GetComponent<Loyal>()))));
            }
            // Buildings -- the unowned section: gold mines and shops (the buildings that have no Loyal)
            Buildings.Add(new BuildingsSave(null, allBuildings.Where(b => b.IsAlive && (b is GoldMine || b is Shop))));

            // Pickables
            foreach (Pickable pickable in map.transform.GetComponentsInChildren<Pickable>(true))
            {
                Pickables.Add(new PickableSave(pickable));
            }

            // Interactives
            foreach (Interactive interactive in map.transform.GetComponentsInChildren<Interactive>(true))
            {
                Interactives.Add(new InteractiveSave(interactive));
            }

            // Openables
            foreach (Openable openable in map.transform.GetComponentsInChildren<Openable>(true))
            {
                Openables.Add(new OpenableSave(openable));
            }

            // ItemContainers (that are not entities)
            IEnumerable<ItemContainer> itemContainers = map.transform.GetComponentsInChildren<ItemContainer>(true)
                .Where(ic => ic.GetComponent<Entity>() == null);
            foreach (ItemContainer itemContainer in itemContainers)
            {
                // Containers on an Entity are skipped here, and the same filter is applied on
                // load, so the two container lists are built the same way.
                ItemContainers.Add(new ItemContainerSave(itemContainer));
            }

            // ActiveFormationAnchors
            IEnumerable<FormationAnchor> formationAnchors = FormationAnchorPool.Default.transform.GetComponentsInChildren<FormationAnchor>()
                .Where(c => c.gameObject.activeInHierarchy);
            foreach (FormationAnchor formationAnchor in formationAnchors)
            {
                FormationAnchors.Add(new FormationAnchorSave(formationAnchor));
            }

            // Fog of war
            FogOfWar fow = map.GetComponent<FogOfWar>();
            if (fow != null && fow.isActiveAndEnabled)
            {
                // Stores a reference to the array the fog component exposes.
                FogOfWar = fow.ActivePlayerFogValues;
            }

            // Shortcut groups
            foreach (var shortcutGroup in SelectionManager.Default.GetValidShorcutGroups())
            {
                ShortcutGroups.Add(new ShortcutGroupSave(shortcutGroup.Key, shortcutGroup.Value));
            }
        }

        /// <summary>
        /// Rebuilds the map and returns every unit and building it recreated. Trees, units,
        /// buildings and pickables are cleared and recreated. Interactives, openables and item
        /// containers are matched against objects already in the scene and updated.
        /// </summary>
        public List<Entity> OnAwakeSetupMap(Map map, List<Player> players)
        {
            // Trees
            map.RemoveAllTrees();
            foreach (TreeSave treeSave in Trees)
            {
                treeSave.OnAwakePlaceTree(map);
            }

            // Corpses
            for (int i = 0; i < Corpses.Count; i++)
            {
                // The list index is passed along, so the corpses must stay in their saved order.
                Corpses[i].OnAwakeRecreateCorpse(i);
            }

            List<Entity> allEntities = new List<Entity>();

            // Units
            map.RemoveAllUnits();
            foreach (UnitsSave unitsSave in Units)
            {
                // Units are placed before buildings, so allEntities already holds every unit when
                // buildings are placed.
                allEntities.AddRange(unitsSave.OnAwakePlaceUnits(map, players));
            }

            // Buildings
            map.RemoveAllBuildings();
            foreach (BuildingsSave buildingsSave in Buildings)
            {
                // Receives allEntities as it grows, so each building section can see all units and
                // the buildings placed by earlier sections.
                allEntities.AddRange(buildingsSave.OnAwakePlaceBuildings(map, players, allEntities));
            }

            // Rally points are set in a second pass, after every building exists, so a rally point
            // can refer to a building from a later section.
            foreach (BuildingsSave buildingsSave in Buildings)
            {
                buildingsSave.OnAwakeSetupRallyPoints(allEntities);
            }

            // Pickables
            map.RemoveAllPickables();
            foreach (PickableSave pickableSave in Pickables)
            {
                pickableSave.OnAwakePlacePickable(map);
            }

            // Interactives
            Interactive[] mapInteractives = map.transform.GetComponentsInChildren<Interactive>(true);
            foreach (InteractiveSave interactiveSave in Interactives)
            {
                interactiveSave.OnAwakeSetupInteractive(mapInteractives);
            }

            // Openables
            Openable[] mapOpenables = map.transform.GetComponentsInChildren<Openable>(true);
            foreach (OpenableSave openableSave in Openables)
            {
                openableSave.OnAwakeSetupOpenable(mapOpenables);
            }

            // ItemContainers
            List<ItemContainer> mapItemContainers = map.transform.GetComponentsInChildren<ItemContainer>(true)
                .Where(ic => ic.GetComponent<Entity>() == null)
                .ToList();
            foreach (ItemContainerSave itemContainerSave in ItemContainers)
            {
                itemContainerSave.OnAwakeSetupItemContainer(mapItemContainers);
            }

            // ActiveFormationAnchors
            foreach (FormationAnchorSave formationAnchorSave in FormationAnchors)
            {
                // Each saved anchor takes a fresh anchor from the pool and resolves its members
                // from allEntities.
                formationAnchorSave.OnAwakeSetupFormationAnchor(FormationAnchorPool.Default.GetAnchor(), allEntities);
            }

            // Fog of war
            FogOfWar fow = map.GetComponent<FogOfWar>();
            if (fow != null)
            {
                // Runs whenever the component exists, even if FogOfWar was never saved and is
                // still null.
                fow.PresetFowData(FogOfWar, players.Count);
            }

            // Commanders must be set after all units have been setup
            foreach (UnitsSave unitsSave in Units)
            {
                foreach (UnitSave unitSave in unitsSave.Units)
                {
                    // Matches by Uid. A saved unit that was not recreated is skipped, so its
                    // commander data is dropped.
                    Entity e = allEntities.FirstOrDefault(u => u.Uid == unitSave.UniqueIdentifier);
                    if (e == null) continue;

                    Commanded commanded = e.GetComponent<Commanded>();
                    // Commands may point at any unit or building, so this step waits until all
                    // entities are placed.
                    unitSave.Commanded.OnAwakeSetupCommanded(commanded, map, allEntities);
                }
            }

            // Shortcut groups
            Dictionary<KeyCode, List<Selectable>> shortcutGroups = new Dictionary<KeyCode, List<Selectable>>();
            foreach (ShortcutGroupSave shortcutGroup in ShortcutGroups)
            {
                shortcutGroup.OnAwakeAddToDictionary(shortcutGroups, allEntities);
            }
            // With no restored groups, the selection manager's existing shortcut groups are left
            // as they are.
            if (shortcutGroups.Any())
            {
                SelectionManager.Default.SetShortcutGroups(shortcutGroups);
            }

            return allEntities;
        }

        public void OnDeserialized()
        {
        }
    }
}
