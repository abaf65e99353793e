/*
 * Converts the active player's starting army to the race chosen before the map loads, then gives
 * that player a tech tree. InitializeMap runs SetupPlayer and then destroys this component's
 * GameObject. SetupPlayer finds the first active Player, applies the chosen color, and walks the
 * listed building and unit types of the opposite race. Each instance it finds is removed and
 * rebuilt as its counterpart, keeping its owner, facing and position. Counterparts are looked up
 * by the instance's Name, except towers and monoliths, which are matched by type.
 */
using System.Linq;
using Assemblies.Common.Enums;
using Dependencies;
using Entities.Buildings;
using Entities.Units;
using UnityEngine;
using Utils;

namespace Maps
{
    public class MapStartContext : MonoBehaviour
    {
        [SerializeField]
        public string PlayerColorName;

        [SerializeField]
        public Race PlayerRace;

        /// <summary>
        /// Given to the player when its own Race is Order; ChaosTechTreeConfig is given for any
        /// other race.
        /// </summary>
        [SerializeField]
        public TechTreeConfig OrderTechTreeConfig;

        [SerializeField]
        public TechTreeConfig ChaosTechTreeConfig;

        /// <summary>
        /// Order building types whose loyal instances are swapped out when the chosen race is
        /// Chaos; ChaosBuildings is the reverse list, used when Order is chosen. Only types listed
        /// in these four arrays are ever searched for.
        /// </summary>
        static readonly System.Type[] OrderBuildings =
        {
            typeof(Entities.Buildings.Order.Townhall),
            typeof(Entities.Buildings.Order.LumberMill),
            typeof(Entities.Buildings.Order.Farm),
            typeof(Entities.Buildings.Order.Blacksmith),
            typeof(Entities.Buildings.Order.Barracks),
            typeof(Entities.Buildings.Order.Tower)
        };

        static readonly System.Type[] OrderUnits =
        {
            typeof(Entities.Units.Order.Peasant), typeof(Entities.Units.Order.Swordsman),
            typeof(Entities.Units.Order.Ranger), typeof(Entities.Units.Order.Ballista)
        };

        static readonly System.Type[] ChaosBuildings =
        {
            typeof(Entities.Buildings.Chaos.Citadel), typeof(Entities.Buildings.Chaos.SawMill),
            typeof(Entities.Buildings.Chaos.Butcher), typeof(Entities.Buildings.Chaos.Forge),
            typeof(Entities.Buildings.Chaos.CombatPit), typeof(Entities.Buildings.Chaos.Monolith)
        };

        static readonly System.Type[] ChaosUnits =
        {
            typeof(Entities.Units.Chaos.Goblin), typeof(Entities.Units.Chaos.Minotaur),
            typeof(Entities.Units.Chaos.Huntress), typeof(Entities.Units.Chaos.Cannon)
        };

        /// <summary>
        /// The component destroys its own GameObject after setup, even when no active player was
        /// found.
        /// </summary>
        public void InitializeMap(Map map)
        {
            Debug.Log($"Initializing Map. Player color:{PlayerColorName}, Player race: {PlayerRace}");
            SetupPlayer(map);
            Destroy(gameObject);
        }

        void SetupPlayer(Map map)
        {
            // Only the first Player with Active set is set up; if there is none, color, army and
            // tech tree are all left unchanged.
            var player = FindObjectsOfType<Player>().FirstOrDefault(x => x.Active);
            if (player == null) return;
            
            player.SetColor(PlayerColorName);
            // When Chaos is chosen, the Order-owned pieces are converted. A race value other than
            // Chaos or Order converts nothing but still assigns a tech tree below.
            if (PlayerRace == Race.Chaos)
            {
                foreach (var type in OrderBuildings)
                {
                    player.GetLoyals(type).ForEach(x => { ReplaceBuilding(x as Building, map, player); });
                }

                foreach (var type in OrderUnits)
                {
                    player.GetLoyals(type).ForEach(x => { ReplaceUnit(x as Unit, map, player); });
                }
            }

            if (PlayerRace == Race.Order)
            {
                foreach (var type in ChaosBuildings)
                {
                    player.GetLoyals(type).ForEach(x => { ReplaceBuilding(x as Building, map, player); });
                }

                foreach (var type in ChaosUnits)
                {
                    player.GetLoyals(type).ForEach(x => { ReplaceUnit(x as Unit, map, player); });
                }
            }

            // The config is chosen from the Player's own Race property, not from the PlayerRace
            // field. For example, a player whose Race is Chaos gets ChaosTechTreeConfig.
            var techTreeConfig = player.Race == Race.Order ? OrderTechTreeConfig : ChaosTechTreeConfig;
            player.SetTechTreeConfigs(new []{techTreeConfig});
        }

        /// <summary>
        /// Swaps one building for its counterpart on the same grid node, with the same owner and
        /// facing. The building is removed through the map rather than destroyed directly.
        /// </summary>
        static void ReplaceBuilding(Building sourceBuilding, Map map, Player player)
        {
            var destinationBuildingType = GetBuildingReplacementType(sourceBuilding);

            if (destinationBuildingType == null) return;
            // The node and the facing are read from the source building first, because the source
            // is deleted from the map on the next steps.
            var node = map.GetConfinedNode(sourceBuilding.GetComponent<Placeables.GridConfined>());
            var direction = sourceBuilding.GetComponent<Entities.Components.Animated>().GetDirection();
            map.Delete(sourceBuilding.GetComponent<Placeables.GridConfined>());
            var building = BuildingFactory.InstantinateBuilding(destinationBuildingType);
            building.GetComponent<Entities.Components.Loyal>().SetPlayer(player);
            building.GetComponent<Entities.Components.Animated>().SetDirection(direction);
            // The new building goes at the position of the node that the old building occupied, so
            // a building keeps its place across the swap.
            map.Place(building, node.Position, true);
        }

        /// <summary>
        /// Swaps one unit for its counterpart at the same world position, with the same owner and
        /// facing. Unlike buildings, units are not placed through Map; they are only parented under
        /// the map's transform.
        /// </summary>
        static void ReplaceUnit(Unit sourceUnit, Map map, Player player)
        {
            var destinationUnitType = GetUnitReplacementType(sourceUnit);
            if (destinationUnitType == null) return;
            var position = sourceUnit.transform.position;
            var direction = sourceUnit.GetComponent<Entities.Components.Animated>().GetDirection();
            // Unity's Destroy takes effect at the end of the frame, so the old unit still exists
            // while the new one is being set up.
            Destroy(sourceUnit.gameObject);

            var unit = UnitFactory.InstantinateUnit(destinationUnitType);
            unit.GetComponent<Entities.Components.Loyal>().SetPlayer(player);
            unit.GetComponent<Entities.Components.Animated>().SetDirection(direction);
            unit.transform.SetParent(map.transform);
            unit.transform.position = position;
        }

        /// <summary>
        /// Maps a building to its counterpart in the other faction, a tower or monolith by its type
        /// and any other by its Name; an unlisted name throws, so the null check in the caller
        /// never triggers.
        /// </summary>
        static System.Type GetBuildingReplacementType(Building sourceBuilding)
        {
            if (sourceBuilding is Entities.Buildings.Order.Tower) return typeof(Entities.Buildings.Chaos.Monolith);
            if (sourceBuilding is Entities.Buildings.Chaos.Monolith) return typeof(Entities.Buildings.Order.Tower);
            switch (sourceBuilding.Name)
            {
                case "Townhall":
                    return typeof(Entities.Buildings.Chaos.Citadel);
                case "LumberMill":
                    return typeof(Entities.Buildings.Chaos.SawMill);
                case "Farm":
                    return typeof(Entities.Buildings.Chaos.Butcher);
                case "Blacksmith":
                    return typeof(Entities.Buildings.Chaos.Forge);
                case "Barracks":
                    return typeof(Entities.Buildings.Chaos.CombatPit);

                case "Altar":
                    return typeof(Entities.Buildings.Order.Altar);
                case "Citadel":
                    return typeof(Entities.Buildings.Order.Townhall);
                case "ChaosMill":
                    return typeof(Entities.Buildings.Order.LumberMill);
                case "Butcher":
                    return typeof(Entities.Buildings.Order.Farm);
                case "Forge":
                    return typeof(Entities.Buildings.Order.Blacksmith);
                case "CombatPit":
                    return typeof(Entities.Buildings.Order.Barracks);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Picks the other race's unit type from the unit's Name. For example, a unit named
        /// "Minotaur" becomes an Order Swordsman, and "Peasant" becomes a Chaos Goblin. An unlisted
        /// name throws ArgumentOutOfRangeException, so ReplaceUnit's null check does not stop it.
        /// </summary>
        static System.Type GetUnitReplacementType(Unit sourceUnit)
        {
            switch (sourceUnit.Name)
            {
                case "Peasant":
                    return typeof(Entities.Units.Chaos.Goblin);
                case "Swordsman":
                    return typeof(Entities.Units.Chaos.Minotaur);
                case "Ranger":
                    return typeof(Entities.Units.Chaos.Huntress);
                case "Ballista":
                    return typeof(Entities.Units.Chaos.Cannon);

                case "GoblinWorker":
                    return typeof(Entities.Units.Order.Peasant);
                case "Minotaur":
                    return typeof(Entities.Units.Order.Swordsman);
                case "Huntress":
                    return typeof(Entities.Units.Order.Ranger);
                case "Cannon":
                    return typeof(Entities.Units.Order.Ballista);
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
