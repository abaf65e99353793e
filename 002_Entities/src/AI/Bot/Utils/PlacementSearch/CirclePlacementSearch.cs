/*
 * Placement strategy that samples random points around an anchor and keeps no state, so Reset does
 * nothing. Its depository searches give null.
 */
using System;
using System.Linq;
using Configuration.Product;
using Entities.Buildings;
using Entities.Buildings.Neutral;
using Maps;
using Placeables;
using UnityEngine;
using Random = UnityEngine.Random;

namespace AI.Bot.Utils.PlacementSearch
{
    public class CirclePlacementSearch : APlacementSearch
    {
        public CirclePlacementSearch(Player player) : base(player)
        {
        }

        public override void Reset()
        {
        }

        public override Node Search(Vector2 around, BuildingProduct buildingProduct)
        {
            var bot = Player.GetComponent<Bot>();
            // If the player has no Bot component, no placement is attempted.
            if (bot == null) return null;

            var building = buildingProduct.Prefab.GetComponent<Building>();
            var size = building.GetComponent<GridConfined>().Size;

            // Makes 20 attempts (i from 5 to 24) and returns the first node that fits.
            for (var i = 5; i < 25; i++)
            {
                // The offset is a random direction of length up to 1, scaled by an integer from 8
                // to 24. Samples therefore fall anywhere within 24 units of around.
                var node = Map.Default.GetConfinedNode(around + Random.insideUnitCircle * Random.Range(8, 25),
                    size.GetSize());
                if (node == null) continue;

                // A node is rejected if any of the product's base maps reports a conflict.
                if (!buildingProduct.BaseMaps.Any(x =>
                    x.CheckBasemapConflicts(size.Width, node, Map.Default).Count > 0))
                {
                    return node;
                }
            }

            return null;
        }

        public override Node SearchWoodDepository(Vector2 around, BuildingProduct buildingProduct)
        {
            return null;
        }

        public override Node SearchGoldDepository(GoldMine goldmine, BuildingProduct buildingProduct)
        {
            return null;
        }
    }
}
