/*
 * Serializable entry describing a building a bot should keep up: which placeholder and product,
 * its priority, and how many (Count, default 1). The static helper maps a building's concrete type
 * to the dependency tags its placeholder gets by default.
 */
using System;
using System.Collections.Generic;
using AI.Bot.Utils.PlacementSearch;
using AI.Commands;
using Configuration.Product;
using Placeables;
using Entities.Buildings;
using Dependencies;
using Entities.Buildings.Chaos;
using Entities.Buildings.Order;
using Entities.Components;
using JetBrains.Annotations;
using Maps;
using Maps.Components;
using UnityEngine;
using Random = UnityEngine.Random;

namespace AI.Bot
{
    [Serializable]
    public class BuildingUpKeepItem
    {
        [SerializeField]
        public BuildingPlaceholder Placeholder;
        [SerializeField]
        public BuildingProduct Product;
        [SerializeField]
        [UsedImplicitly]
        public int Priority;
        [SerializeField]
        public int Count = 1;

        public BuildingUpKeepItem()
        {
        }

        /// <summary>
        /// Tests run top to bottom and the first matching group wins. For example, a MainBuilding
        /// yields the three tags MainBuilding, TierBuilding and GoldDepository.
        /// </summary>
        public static IEnumerable<DependencyTag> DefaultBuildingPlaceholderTags(Building building)
        {
            if (building is MainBuilding) return new []
            {
                DependencyTag.MainBuilding, DependencyTag.TierBuilding, DependencyTag.GoldDepository
            };
            if (building is Farm || building is Butcher) return new[]
            {
                DependencyTag.PopulationBuilding
            };
            if (building is Tower || building is TowerMagic || building is TowerSiege
                || building is Monolith || building is MonolithMagic || building is MonolithSiege)
                return new[]
            {
                DependencyTag.DefensiveBuilding
            };
            if(building is LumberMill || building is SawMill) return new[] {DependencyTag.WoodDepository};
            if(building is Blacksmith || building is Forge) return new[] {DependencyTag.Upgrade};
            if (building is Barracks ||
                building is MagicHallow ||
                building is ConstructionYard ||
                building is Altar ||
                building is Aviary ||
                building is CombatPit ||
                building is HallsOfDeath ||
                building is MechanicTemple ||
                building is SummoningShrine ||
                building is Nest) return new[]{DependencyTag.ProductionBuilding};
            
            // Unlisted building types get an empty array rather than null, so callers can
            // enumerate the result without a null check.
            return new DependencyTag[0];
        }
    }
}
