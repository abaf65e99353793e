/*
 * Finds resource trees within a circle around a world position, using the same cell lookup as the
 * entity grid but with no layer mask. The returned list is the instance's TmpTrees, which is
 * cleared and refilled on every call, so a caller that keeps results past the next query must copy
 * them.
 */
using System.Collections.Generic;
using Objects;
using UnityEngine;

namespace Pathfinding
{
    public class ForestSpatialGrid : ASpatialGrid<GridResourceTree> {
        private readonly List<ResourceTreeCollision> TmpTrees = new List<ResourceTreeCollision>();
        public ForestSpatialGrid(int columns, int rows, int gridSize = 3) : base(columns, rows, gridSize) {
        }

        public List<ResourceTreeCollision> OverlapCircleAll(Vector2 position, float radius) {
            TmpTrees.Clear();
            var bounds = GetBounds(WorldToSpatial(position), Mathf.CeilToInt(radius / GridSize));
            foreach (var bound in bounds) {
                GetTrees(bound, TmpTrees, position, radius);
            }

            return TmpTrees;
        }

        private void GetTrees(SpatialGridCell<GridResourceTree> cell, ICollection<ResourceTreeCollision> populate, Vector2 position, float radius) {
            lock (cell.Positions) {
                foreach (var pos in cell.Positions) {
                    var distance = Vector2.Distance(pos.Value.Position, position);
                    // Distance is measured to the tree's stored position; a tree exactly on the
                    // circle is included.
                    if (distance <= radius) {
                        populate.Add(new ResourceTreeCollision{Tree = pos.Value.Tree, Distance = distance });
                    }

                }
            }
        }
    }
}
