/*
 * Groups one player's buildings under that player's name and restores them in two passes.
 * OnAwakePlaceBuildings recreates and places every building and returns only those that succeeded.
 * OnAwakeSetupRallyPoints later finds each building again by Uid in otherEntities and restores its
 * rally points, so the list passed in must already contain the placed buildings.
 */
using System.Collections.Generic;
using System.Linq;
using Entities;
using Entities.Buildings;
using Maps;
using UnityEngine;

namespace Serialization.MapComponents
{
    public class BuildingsSave : IStorable
    {
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public string PlayerName;
        [Store, JetBrains.Annotations.UsedImplicitlyAttribute]
        public List<BuildingSave> Buildings = new List<BuildingSave>();

        public BuildingsSave() { }

        public BuildingsSave(Player player, IEnumerable<Building> buildings)
        {
            // A null player is stored as an empty name.
            PlayerName = player != null ? player.PlayerName : string.Empty;
            Buildings.Clear();
            Buildings.AddRange(buildings.Select(b => new BuildingSave(b)));
        }

        public List<Entity> OnAwakePlaceBuildings(Map map, List<Player> players, List<Entity> otherEntities)
        {
            List<Entity> buildings = new List<Entity>();
            // If no player has the saved name, player is null and buildings are placed without an
            // owner being set; if several players share the name, the first one is used.
            Player player = players.FirstOrDefault(p => p.PlayerName == PlayerName);

            foreach (BuildingSave buildingSave in Buildings)
            {
                Building building = buildingSave.PlaceNewBuilding(map, player, otherEntities);
                if (building != null)
                {
                    buildings.Add(building);
                }
            }
            return buildings;
        }

        public void OnAwakeSetupRallyPoints(List<Entity> otherEntities)
        {
            foreach (BuildingSave buildingSave in Buildings)
            {
                // Entries whose Uid isn't found, or whose entity isn't a Building, are skipped.
                Building building = otherEntities.FirstOrDefault(e => e.Uid == buildingSave.UniqueIdentifier) as Building;
                if (building != null)
                {
                    buildingSave.SetupProductionRallyPoint(building, otherEntities);
                }
            }
        }

        public void OnDeserialized() { }
    }
}
