/*
 * Answers circle queries and overlap tests against entities held in the spatial grid. Each circle
 * query turns the world position into a cell and collects the cells in range through GetBounds. It
 * then filters each cell's entries by exact distance while holding that cell's Positions lock. Fit
 * instead returns the first entity whose radius overlaps the given circle, searching only the cell
 * and its neighbours.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Pathfinding
{
    public class EntitySpatialGrid : ASpatialGrid<GridEntity> {
        public EntitySpatialGrid(int columns, int rows, int gridSize = 3) : base(columns, rows, gridSize) {
        }

        public void OnDrawGizmos() {
            if (GridCells == null || GridCells.Count == 0) return;
            foreach (var grids in GridCells) {
                var size = new Vector3(GridSize, GridSize, 0);
                Gizmos.color = new Color(1, 0, 0, 0.5f);
                if (grids.Value.Positions.Count > 0) {
                    Gizmos.color = new Color(0, 1, 0, 0.5f);
                }

                // Occupied cells are drawn green and empty ones red; each cube is shifted by half
                // a cell so it is centred on the cell, and scaled to 0.95 so neighbouring cubes
                // stay apart.
                Gizmos.DrawWireCube(SpatialToWorld(grids.Key) + (Vector2) size / 2, size * 0.95f);
            }
        }

        /// <summary>
        /// Entities within radius of position, each with its distance. A mask of 0 matches any
        /// layer. The number of cells searched around position is CeilToInt(radius / GridSize).
        /// </summary>
        public List<EntityCollision> OverlapCircleAll(Vector2 position, float radius, int mask = 0) {
            var entities = new List<EntityCollision>();
            // With radius 7 and GridSize 5, CeilToInt(1.4) = 2, so a 5x5 block of cells is read; a
            // new list is returned on every call.
            var bounds = GetBounds(WorldToSpatial(position), Mathf.CeilToInt(radius / GridSize));
            foreach (var bound in bounds) {
                GetEntities(bound, entities, position, radius, mask);
            }

            return entities;
        }

        public int OverlapCircleAllCount(Vector2 position, float radius, int mask = 0) {
            // Only the count is returned, so the inherited scratch list is reused instead of a new
            // one.
            CollisionsCount.Clear();
            OverlapCircleAllNonAlloc(CollisionsCount, position, radius, mask);
            return CollisionsCount.Count;
        }
        
        public void OverlapCircleAllNonAlloc(List<EntityCollision> collisions, Vector2 position, float radius, int mask = 0) {
            // The caller's list is emptied first, so it holds only this query's hits.
            collisions.Clear();
            var bounds = GetBounds(WorldToSpatial(position), Mathf.CeilToInt(radius / GridSize));
            foreach (var bound in bounds) {
                GetEntities(bound, collisions, position, radius, mask);
            }
        }

        private void GetEntities(SpatialGridCell<GridEntity> cell, List<EntityCollision> populate, Vector2 position, float radius, int mask) {
            lock (cell.Positions) {
	            foreach (var pos in cell.Positions) {
                    // Layer is treated as bit flags: an entry is kept when it shares at least one
                    // bit with mask.
                    if (mask != 0 && (pos.Value.Layer & mask) == 0) continue;

		             // Distance is measured to the entity's centre and its Radius is ignored here;
		             // an entity exactly on the circle is included.
		             var distance = Vector2.Distance(pos.Value.Position, position);
		            if (distance <= radius) {
			            populate.Add(new EntityCollision{ Distance = distance, Entity = pos.Value.Entity });
		            }
		            
	            }
            }
        }

        public GridEntity Fit(int id, Vector2 position, float radius) {
            // Pads the query circle by 0.05 world units, so circles that nearly touch count as
            // overlapping.
            radius += 0.05f; // tmp
            // position must fall in an existing cell, because cell.SurroundingGridItems is read
            // below.
            var cell = GetGridCell(WorldToSpatial(position));
            var res = CheckCell(cell, id, position, radius);
            if (res != null) return res;
            
            // Only the cell and its direct neighbours are checked, so an overlap is found only
            // when the other entity is stored in one of these cells.
            foreach (var surrounding in cell.SurroundingGridItems) {
                res = CheckCell(surrounding, id, position, radius);
                if (res != null) {
                    return res;
                }
            }
       
            return null;
        }

        private GridEntity CheckCell(SpatialGridCell<GridEntity> cell, int id, Vector2 position, float radius) {
            lock (cell.Positions) {
                foreach (var pos in cell.Positions) {
					// Skips the caller's own entry.
					if (pos.Key == id) continue;
					
		            // Overlap means the centre distance is below the sum of the radii: radii 0.55
		            // (after padding) and 0.5 at distance 1.0 give 1.0 - 1.05 < 0.
		            if (Vector2.Distance(pos.Value.Position, position) - (radius + pos.Value.Radius) < 0) {
			            return pos.Value;
		            }
                }

                return null;
            }
        }
    }
}
