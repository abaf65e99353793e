/*
 * Gathers candidate nodes at widening distances around an anchor and caches them in PlacementNodes
 * between calls. Search picks a random cached candidate. The wood and gold depository searches
 * clear the cache, scan around a forest spot or a mine, and take the candidate nearest that spot.
 */
using System.Collections.Generic;
using System.Linq;
using Configuration.Product;
using Entities.Buildings;
using Entities.Buildings.Neutral;
using Maps;
using Placeables;
using UnityEngine;
using Utils;

namespace AI.Bot.Utils.PlacementSearch
{
    public class SpiralPlacementSearch : APlacementSearch
    {
        /// <summary>
        /// The cache does not record the anchor it was built around, so its entries can be reused
        /// for a different position until Reset.
        /// </summary>
        public List<PlacementNode> PlacementNodes = new List<PlacementNode>();

        public SpiralPlacementSearch(Player player) : base(player)
        {
        }

        public override void Reset()
        {
            PlacementNodes.Clear();
        }

        public override Node Search(Vector2 around, BuildingProduct buildingProduct)
        {
            var candidates = _getCandidates(around, buildingProduct);
            if (candidates != null && candidates.Count > 0)
            {
                // A random pick spreads successive buildings over the candidates instead of
                // stacking them on the first one.
                return candidates[Random.Range(0, candidates.Count)].Node;
            }

            return null;
        }

        public override Node SearchWoodDepository(Vector2 around, BuildingProduct buildingProduct)
        {
            Reset();
            var forestMap = Map.Default.GetComponent<ForestationMap>();
            // If no dense forest is found, this is Vector2.zero and candidates are gathered around
            // the origin.
            var bestPosition = forestMap.BestPositionFrom(around);
            var result = _getCandidates(bestPosition, buildingProduct)
                ?.OrderBy(node => Vector2.Distance(node.Node.Position, bestPosition)).ToList().FirstOrDefault();
            if (result != null) return result.Node;
            return null;
        }

        public override Node SearchGoldDepository(GoldMine goldmine, BuildingProduct buildingProduct)
        {
            Reset();
            // Distances 7, 8 and 9 (start 7, step 1, below 10) keep candidates in a narrow band
            // around the mine.
            var result = _getCandidates(goldmine.transform.position, buildingProduct, 10, 1, 7)
                ?.OrderBy(node => Vector2.Distance(node.Node.Position, goldmine.transform.position)).ToList()
                .FirstOrDefault();
            if (result != null) return result.Node;
            return null;
        }

        /// <summary>
        /// Gives null when the player has no Bot component; every caller checks for that.
        /// </summary>
        private List<PlacementNode> _getCandidates(Vector2 around, BuildingProduct buildingProduct,
            int distance = 30, int step = 3, int startDistance = 4)
        {
            // Elevation of the anchor, or 0 without an elevation map. Candidates at other
            // elevations are rejected.
            var elevation = Map.Default.ElevationMap != null ? Map.Default.ElevationMap.Get(around) : 0;
            var bot = Player.GetComponent<Bot>();
            if (bot == null) return null;

            var building = buildingProduct.Prefab.GetComponent<Building>();
            var size = building.GetComponent<GridConfined>().Size;
            // Drops cached nodes sized for a smaller footprint, compared by vector magnitude (a
            // 2x2 at 2.83 against a 3x3 request at 4.24), and nodes at another elevation.
            PlacementNodes.RemoveAll(placementNode =>
                placementNode.Size.magnitude < size.GetSize().magnitude ||
                placementNode.Elevation != elevation);
            // If more than 5 entries survive, they are returned without scanning the map again.
            if (PlacementNodes.Count > 5)
            {
                return PlacementNodes;
            }

            var map = Map.Default;
            var originNode = map.GetNode(around);
            // The defaults scan distances 4, 7, ..., 28, nine passes in all.
            for (var dist = startDistance; dist < distance; dist += step)
            {
                var bounds = map.BoundNodes(originNode, 1, 1, dist);
                foreach (var node in bounds)
                {
                    if (map.ElevationMap != null && map.ElevationMap.Get(node.Position) != elevation)
                        continue;
                    if (_canBePlaced(node, size, buildingProduct))
                    {
                        PlacementNodes.Add(new PlacementNode
                        {
                            Size = size.GetSize(),
                            Elevation = elevation,
                            Node = node
                        });
                    }

                    // Gathering stops as soon as the cache holds more than 8 entries.
                    if (PlacementNodes.Count > 8)
                    {
                        return PlacementNodes;
                    }
                }
            }

            return PlacementNodes;
        }

        private bool _canBePlaced(Node node, GridConfinedSize size, BuildingProduct buildingProduct)
        {
            // Any ground-blocking collider within the footprint's width of the node rules it out.
            var obstacle = Physics2D.OverlapCircle(node.Position, size.Width, Mask.GroundBlock.GetMask());
            if (obstacle != null) return false;

            // Only the first base map is checked here, whereas CirclePlacementSearch tests all of
            // them.
            var baseMap = buildingProduct.BaseMaps.First();
            if (baseMap.CheckBasemapConflicts(size.Width, node, Map.Default).Count > 0)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Cache entry holding the footprint size and elevation the node was accepted for, plus the
    /// node itself.
    /// </summary>
    public class PlacementNode
    {
        public Vector2 Size;
        public int Elevation;
        public Node Node;
    }
}
